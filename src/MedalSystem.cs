using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks a level's best time and the medal it earns, moving up the time-sorted list only as times
/// improve.
/// </summary>
public class MedalSystem : MonoBehaviour
{
    // ensure that list is in ascending time order, ending with the no medal entry
    public List<LevelMedal> levelMedals;
    [DisplayOnly]
    public LevelMedal currentMedal;
    [DisplayOnly]
    public float currentBestTime;
    public Medal noMedal;
    private Level level;
    private int currentMedalIndex;


    public void UpdateBestTime(float newTime, bool loading)
    {
        // Only a strictly better time is accepted. The starting best is infinity, so the first
        // finish always counts.
        if (newTime >= currentBestTime) return;

        bool changedMedal = false;
        currentBestTime = newTime;

        // Moves toward faster medals while the next one's limit is met. For example, with limits
        // of [30, 45, 60], starting at index 2, a time of 40 moves to index 1.
        while (currentMedalIndex > 0 && currentBestTime <= levelMedals[currentMedalIndex - 1].time)
        {
            currentMedalIndex--;
            changedMedal = true;
        }

        currentMedal = levelMedals[currentMedalIndex];
        // Loading a stored best neither re-saves it nor updates the UI.
        if (!loading)
        {
            level.SaveLevelInfo(currentBestTime, changedMedal);
            Debug.Log(string.Format("Best time improved to: {0}, medal recieved: {1}", currentBestTime, currentMedal));
        }
    }

    void Start()
    {
        currentMedal = new LevelMedal
        {
            medal = noMedal,
            time = float.PositiveInfinity
        };
        currentBestTime = float.PositiveInfinity;
        level = GetComponentInParent<Level>();
        // The scene's list overrides the level data's only when it is non-empty.
        if (levelMedals == null || levelMedals.Count == 0) levelMedals = level.levelData.levelMedals;
        // Starts at the last entry, the slowest (no medal). The climb toward index 0 meets limits
        // that get faster with each step.
        currentMedalIndex = levelMedals.Count - 1;
        if (GameManager.Instance.levelPBs.ContainsKey(level.LevelName))
            UpdateBestTime(GameManager.Instance.levelPBs[level.LevelName], true);
    }

    void Update()
    {
    }
}
