/*
 * Medal asset holding a display name and a sprite, made from the Game menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Medal")]
public class Medal : ScriptableObject
{
    public string medalName;
    public Sprite sprite;
}
