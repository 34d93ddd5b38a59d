using UnityEngine;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// Main component for the details of the selected level
/// </summary>
public class LevelDetailsView : MonoBehaviour
{
    public TMP_Text levelName;
    public TMP_Text levelPB;
    public Image levelMedal;
    public Image levelPreview;
    public RectTransform medalTimeContentRoot;
    public GameObject levelMedalTimeUI;

    public void Initialize(LevelData level)
    {
        levelName.text = level.levelName;
        levelPB.text = "Best time: " + Utils.FormatTime(level.BestTime);
        // Starts on the last medal in the list, which is used when there is no best time.
        levelMedal.sprite = level.levelMedals[^1].medal.sprite;
        // find current medal index
        int medalIndex = level.levelMedals.Count - 1;
        if (level.BestTime != null)
            levelMedal.sprite = 
                level.GetPBMedal((float)level.BestTime, out medalIndex).sprite;
        
        levelPreview.sprite = level.levelPreview is null ? LevelManager.Instance.noLevelPreviewSprite : level.levelPreview;

        // destroy all displayed objects
        foreach (Transform child in medalTimeContentRoot)
            Destroy(child.gameObject);

        // The last medal is left out of the time list because it has no target time shown.
        for (int i = 0; i < level.levelMedals.Count - 1; i++) {
            LevelMedal medal = level.levelMedals[i];
            MedalTimeUI temp = Instantiate(levelMedalTimeUI, medalTimeContentRoot).GetComponent<MedalTimeUI>();
            temp.time.text = Utils.FormatTime(medal.time);
            temp.medal.sprite = medal.medal.sprite;
            temp.bg.color = temp.defaultColor;
            // Only the row for the medal the best time has reached is highlighted.
            if(i == medalIndex)
                temp.bg.color = temp.achievedColor;
        }
    }
    
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
