/*
 * Scene-level component that finds its MedalSystem and LevelObjectives among its children in Awake
 * and takes the level name from its LevelData.
 */
using UnityEngine;

public class Level : MonoBehaviour
{
    public LevelData levelData;
    [DisplayOnly] public MedalSystem medalSystem;
    [DisplayOnly] public LevelObjectives levelObjectives;

    public string LevelName => levelData.levelName;

    public void SaveLevelInfo(float newBestTime, bool changeMedal)
    {
        // Stores the time in GameManager's dictionary, which GameManager writes to disk when it is
        // destroyed, and updates the level selection view.
        GameManager.Instance.levelPBs[LevelName] = newBestTime;
        UIManager.GetView<LevelSelectionView>().UpdateLevelPB(LevelName, newBestTime, changeMedal);
    }

    void Awake()
    {
        medalSystem = GetComponentInChildren<MedalSystem>();
        levelObjectives = GetComponentInChildren<LevelObjectives>();
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
