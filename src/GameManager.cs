/*
 * Persistent singleton that loads best level times from a JSON file under the persistent data path
 * when it becomes the instance, and writes them back when that instance is destroyed. A prefab
 * from Resources is instantiated before the first scene, and later copies destroy themselves in
 * Awake. After each scene load other than build index 0, which counts as the menu, it finds the
 * level objectives and player controllers again. PauseGame, ResumeGame and PlayingLevel rely on
 * those references. Each frame it handles pause and restart input and shows or hides the cursor
 * according to the device last used.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.SceneManagement;


public class GameManager : MonoBehaviour
{
    public InputActionReference pauseAction;
    public InputActionReference restartAction;
    public LevelObjectives lvlObjs;

    private string levelSavePath => Application.persistentDataPath + "/levelTimes.json";
    /// <summary>
    /// Best time per level name; filled by LoadLevelTimes and written to by Level.SaveLevelInfo.
    /// </summary>
    public Dictionary<string, float> levelPBs = new();

    public Texture2D cursor;
    public float cursorOffset = 0.5f;
    public bool cursorEnabled = true;
    /// <summary>
    /// Set by LoadScene and cleared by ResetUnloading on the next sceneLoaded callback.
    /// </summary>
    public bool unloadingScene;
    public static GameManager Instance { get; private set; }

    // Track current game state
    public bool gamePaused = false;      // pause screen?
    private PlayerMovementController pmc;
    private PlayerCombatController pcc;
    public bool UseFlickStickForThrow = false;

    /// <summary>
    /// JsonUtility does not serialize dictionaries, so levelPBs is written as this list of entries.
    /// </summary>
    [System.Serializable]
    public class BestTimeEntry
    {
        public string levelName;
        public float time;
    }
    [System.Serializable]
    public class SaveData
    {
        public List<BestTimeEntry> bestTimes = new();
    }

    void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }
    void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public void LoadScene(int sceneIndex)
    {
        unloadingScene = true;
        SceneManager.LoadScene(sceneIndex);
    }

    public void LoadScene(string sceneName)
    {
        unloadingScene = true;
        SceneManager.LoadScene(sceneName);
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Build index 0 is the menu, which has no level objectives or player to look up.
        if (scene.buildIndex != 0) {
            lvlObjs = FindFirstObjectByType<LevelObjectives>();
            pmc = FindFirstObjectByType<PlayerMovementController>();
            pcc = FindFirstObjectByType<PlayerCombatController>();
            UIManager.ShowLevelContents();
        }
    }
    void ResetUnloading(Scene scene, LoadSceneMode mode)
    {
        unloadingScene = false;
    }

    public void OnEscape(bool paused, string levelName, Medal currentMedal)
    {
        var pauseView = UIManager.GetView<PauseMenuView>();
        // paused is the current state, so a running game opens the pause view and a paused one
        // hides it.
        if (!paused)
        {
            pauseView.DoShow(new PauseMenuView.ShowArgs(levelName, currentMedal));
        }
        else
        {
            pauseView.DoHide();
        }
    }

    public void PauseGame()
    {
        // timeScale 0 halts scaled time, and the player's input actions are switched off as well.
        Time.timeScale = 0f;
        pmc.DisableAllActions();
        pcc.DisableAllActions();
        gamePaused = true;
    }

    public void ResumeGame()
    {
        // In the menu the call is ignored, leaving timeScale and gamePaused as they are.
        if (InMenu()) return;
        Time.timeScale = 1f;
        pmc.EnableAllActions();
        pcc.EnableAllActions();
        gamePaused = false;
    }

    public void SaveLevelTimes()
    {
        string json = JsonUtility.ToJson(ToSaveData(), prettyPrint: true);
        File.WriteAllText(levelSavePath, json);
    }

    public void LoadLevelTimes()
    {
        if (!File.Exists(levelSavePath))
        {
            // With no file there are no stored times; the existing dictionary is kept, or created
            // if it is null.
            levelPBs ??= new();
            return;
        }
        string json = File.ReadAllText(levelSavePath);
        var data = JsonUtility.FromJson<SaveData>(json);
        // Replaces the in-memory times rather than merging with them.
        FromSaveData(data);
    }

    public float? GetLevelPB(string levelName)
    {
        // Null marks a level with no stored time, as distinct from a time of 0.
        return levelPBs.TryGetValue(levelName, out float pb) ? pb : null;
    }

    void Awake()
    {
        // The first instance keeps itself across scenes and loads times once; any later copy is
        // destroyed.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            LoadLevelTimes();
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }
    void Start()
    {
        // ResetUnloading clears unloadingScene after each load started by LoadScene.
        SceneManager.sceneLoaded += ResetUnloading;
        lvlObjs = FindFirstObjectByType<LevelObjectives>();
        pmc = FindFirstObjectByType<PlayerMovementController>();
        pcc = FindFirstObjectByType<PlayerCombatController>();
        // The hotspot sits cursorOffset pixels from the texture's top-left corner on both axes.
        Cursor.SetCursor(cursor, new Vector2(cursorOffset, cursorOffset), CursorMode.ForceSoftware);
        if (UnityEngine.InputSystem.Gamepad.current != null || UnityEngine.InputSystem.Joystick.current != null)
            Cursor.visible = false;


        // The last button press decides the device: a gamepad or joystick hides and locks the
        // cursor, and a mouse shows it.
        InputSystem.onAnyButtonPress.Call(control =>
        {
            if (control.device is UnityEngine.InputSystem.Gamepad || control.device is UnityEngine.InputSystem.Joystick)
                SetMouseEnabled(false);

            if (control.device is UnityEngine.InputSystem.Mouse)
                SetMouseEnabled(true);
        });
    }

    private void SetMouseEnabled(bool enabled)
    {
        if (enabled)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }

    public bool InMenu()
    {
        // Build index 0 is treated as the menu throughout this class.
        return SceneManager.GetActiveScene().buildIndex == 0;
    }

    public bool PlayingLevel()
    {
        // A level counts as playing while it runs, or before its timer has started at time 0.
        return !InMenu() && (lvlObjs.IsLevelActive || lvlObjs.LevelTime == 0f);
    }

    void Update()
    {

        // Passes the current paused flag so OnEscape can toggle the view.
        if (pauseAction.action.WasPressedThisFrame() && PlayingLevel())
            OnEscape(gamePaused, lvlObjs.level.LevelName, lvlObjs.level.medalSystem.currentMedal.medal);
        if (restartAction.action.WasPressedThisFrame() && !InMenu())
        {
            // Restart reloads the active scene by its build index and hides any open level view.
            LoadScene(SceneManager.GetActiveScene().buildIndex);
            if (UIManager.Instance.activeLevelView != null)
                UIManager.Instance.activeLevelView.DoHide();
            

        }

        // Mouse movement or a click shows the cursor, and any non-zero stick input below hides it
        // again; because that check runs later, it wins in the same frame.
        if (Mouse.current != null && (
            Mouse.current.delta.ReadValue() != Vector2.zero ||
            Mouse.current.leftButton.wasPressedThisFrame
        ))
        {
            SetMouseEnabled(true);
        }
        bool usingGamepad = Gamepad.current != null && (
            Gamepad.current.leftStick.ReadValue() != Vector2.zero ||
            Gamepad.current.rightStick.ReadValue() != Vector2.zero
        );
        bool usingJoystick = Joystick.current != null &&
                             Joystick.current.stick.ReadValue() != Vector2.zero;

        if (usingGamepad || usingJoystick)
        {
            SetMouseEnabled(false);
        }

    }

    void OnDestroy()
    {
        // Only the live singleton saves, so destroyed duplicates never overwrite the file.
        if (Instance == this)
            SaveLevelTimes();
    }

    // Automatically called at the very start of the game
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void AutoCreateManager()
    {
        // Runs before the first scene loads; if Resources holds no prefab named GameManager, no
        // manager is created.
        if (Instance != null)
            return;

        // Load the prefab from Resources
        GameObject prefab = Resources.Load("GameManager") as GameObject;

        if (prefab == null)
        {
            return;
        }

        // Instantiate the prefab (DontDestroyOnLoad handles persistence in Awake)
        Instantiate(prefab);
    }

    private SaveData ToSaveData()
    {
        var data = new SaveData();
        foreach (var kvp in levelPBs)
        {
            data.bestTimes.Add(new BestTimeEntry
            {
                levelName = kvp.Key,
                time = kvp.Value
            });
        }
        return data;
    }

    private void FromSaveData(SaveData data)
    {
        // If the file holds duplicate level names, the last entry's time wins.
        levelPBs.Clear();
        foreach (var b in data.bestTimes)
        {
            levelPBs[b.levelName] = b.time;
        }
    }
}
