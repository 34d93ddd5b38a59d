/*
 * An empty MonoBehaviour component with no fields and no behaviour.
 */
using UnityEngine;

namespace UI
{
    public class AddCheatText : MonoBehaviour
    {
    }
}
