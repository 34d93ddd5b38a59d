using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Level Data")]
public class LevelData : ScriptableObject
{
    public string levelName;
    public Sprite levelPreview;
    /// <summary>
    /// The index is -1 until LevelManager assigns one from the position in its list.
    /// </summary>
    private int _levelIndex = -1;
    /// <summary>
    /// List should be sorted in ascending times, fastest medal first, ending with the no medal
    /// entry of infinite time
    /// </summary>
    public List<LevelMedal> levelMedals;
    public string sceneName;
    /// <summary>
    /// Null when no personal best is stored for levelName.
    /// </summary>
    public float? BestTime
    {
        get
        {
            return GameManager.Instance.GetLevelPB(levelName);
        }
    }

    public int GetLevelIndex() => _levelIndex;
    public void SetLevelIndex(int idx) => _levelIndex = idx;

    public LevelData(string levelName, Sprite levelPreview, List<LevelMedal> levelMedals, string sceneName)
    {
        this.levelName = levelName;
        this.levelPreview = levelPreview;
        this.levelMedals = levelMedals;
        this.sceneName = sceneName;
    }

    /// <returns>Returns medal which pbTime beats, null if no medal was won</returns>
    public Medal GetPBMedal(float pbTime)
    {
        // The list is sorted by time, fastest first, so the first medal whose limit the time meets
        // is the best medal earned. For example, with limits of 30 and 60, a time of 25 returns
        // the 30 medal.
        foreach (var medal in levelMedals)
        {
            if (pbTime <= medal.time)
            {
                return medal.medal;
            }
        }
        return null;
    }


    /// <returns>Returns medal which pbTime beats, null if no medal was won</returns>
    public Medal GetPBMedal(float pbTime, out int idx)
    {
        for (int i = 0; i < levelMedals.Count; i++)
        {
            var medal = levelMedals[i];
            if (pbTime <= medal.time)
            {
                idx = i;
                return medal.medal;
            }
        }
        idx = -1;
        return null;
    }

}
