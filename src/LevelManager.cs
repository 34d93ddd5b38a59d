/*
 * Persistent singleton holding the ordered list of LevelData assets, created from a Resources
 * prefab before the first scene. It stamps each asset with its list position so a level can find
 * the next one to load.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    public Sprite noLevelPreviewSprite;
    public List<LevelData> levelData;

    public static LevelManager Instance { get; private set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // The indices are stored on the shared assets themselves, so they match this list's
            // order.
            SetLevelIndices();
        }
        else if (Instance != this)
        {
            Destroy(gameObject); // avoid duplicates
        }
    }

    void SetLevelIndices()
    {
        for (int i = 0; i < levelData.Count; i++)
        {
            levelData[i].SetLevelIndex(i);
        }
    }

    public void LoadNextLevelScene(int currentLevelIndex)
    {
        GameManager.Instance.LoadScene(levelData[currentLevelIndex + 1].sceneName);
    }

    public bool ValidLevelIndex(int index)
    {
        // True only when a following level exists: with 3 levels, only indices 0 and 1 qualify, so
        // LoadNextLevelScene on them stays in range.
        return index >= 0 && index < levelData.Count - 1;
    }

    void Start()
    {

    }

    void Update()
    {

    }
    // Static method called automatically before the first scene is loaded
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void AutoCreateManager()
    {
        if (Instance != null)
            return;

        // Load the prefab from Resources
        GameObject prefab = Resources.Load("LevelManager") as GameObject;

        if (prefab == null)
        {

            return;
        }

        // Instantiate the prefab (DontDestroyOnLoad handles persistence in Awake)
        Instantiate(prefab);
    }
}
