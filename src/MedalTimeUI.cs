using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Main component for a medal time entry in the level details
/// </summary>
public class MedalTimeUI : MonoBehaviour
{
    /// <summary>
    /// Holds the references that LevelDetailsView fills for each medal time row.
    /// </summary>
    public Image medal;
    public TMP_Text time;
    public Image bg;
    public Color defaultColor;
    public Color achievedColor;
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
