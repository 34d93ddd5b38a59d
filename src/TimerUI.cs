using TMPro;
using UnityEngine;

/**
 * Contains the required logic for exposing Timer UI.
 * Consists of the exposed text elements for displaying the time of the current level.
 */
public class TimerUI : MonoBehaviour
{
    [SerializeField] public TMP_Text timeText;
    [SerializeField] public TMP_Text timeMili1;
    [SerializeField] public TMP_Text timeMili2;
    [SerializeField] public TMP_Text timeMili3;
    private LevelObjectives lvlObj;

    /**
     * Initializes text element references. References are set here, as the player is spawned in after
     * this GameObject.
     */
    public void Initialize( GameObject levelObjectives )
    {
        lvlObj = levelObjectives.GetComponentInChildren<LevelObjectives>();
    }

    /**
     * Updates timer exposed text elements every frame once the level objectives are set.
     */
    void Update()
    {
        // Nothing is drawn until Initialize has supplied the level objectives.
        if (lvlObj is not null) {
            // Utils.FormatTime must produce one '.' followed by at least three digits, or the
            // indexing below fails.
            string[] timeParts = Utils.FormatTime(lvlObj.LevelTime).Split('.');
            timeText.text = timeParts[0] + ".";
            timeMili1.text = timeParts[1].Substring(0, 1);
            timeMili2.text = timeParts[1].Substring(1, 1);
            timeMili3.text = timeParts[1].Substring(2, 1);
        }
    }
}
