using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

/// <summary>
/// Single persistent owner of the views. It initializes the views among its children, switches
/// between them with a history for going back, and plays the button click sound.
/// </summary>
public class UIManager : MonoBehaviour
{
    public InputActionReference UICancelAction;
    public InputActionReference UINavigateAction;
    [SerializeField] private AudioClip _clickSound;
    [SerializeField] private AudioMixerGroup _sfxMixerGroup;

    public static UIManager Instance { get; private set; }

    /// <summary>
    /// The pause, death or level end view while one is shown; a restart hides it.
    /// </summary>
    public AView activeLevelView { get; set; }

    private List<AView> _views = new();
    private AView _currentView;
    private readonly List<AView> _history = new();

    /// <summary>
    /// The first instance keeps itself and its views across scenes; any later copy destroys
    /// itself.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            _views = GetComponentsInChildren<AView>().ToList();
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        if (Instance != this) return;
        foreach (var view in _views)
        {
            view.Initialize();
            view.DoHide();
        }
        Show<MainMenuView>(false);
    }

    public static T GetView<T>() where T : AView => Instance._views.OfType<T>().First();

    /// <summary>
    /// Hides the current view, remembers it when asked so ShowLast can return to it, forgets all
    /// remembered views when asked, and shows T as the current view.
    /// </summary>
    public static void Show<T>(bool remember = true, bool clearHistory = false) where T : AView
    {
        var ui = Instance;
        if (ui._currentView != null)
        {
            ui._currentView.DoHide();
            if (remember)
                ui._history.Add(ui._currentView);
        }
        if (clearHistory)
            ui._history.Clear();
        ui._currentView = GetView<T>();
        ui._currentView.DoShow();
    }

    /// <summary>
    /// Shows the last remembered view and drops it from the history.
    /// </summary>
    public static void ShowLast()
    {
        var ui = Instance;
        if (ui._history.Count == 0) return;
        ui._currentView = ui._history[^1];
        ui._history.RemoveAt(ui._history.Count - 1);
        ui._currentView.DoShow();
    }

    public static void ButtonClickNoise()
    {
        AudioExtension.PlaySoundAtPoint(Instance._clickSound, Instance._sfxMixerGroup, Instance.transform.position, 1f, 40f, 0f);
    }

    public static void ShowLevelContents()
    {
        GetView<HUDView>().DoShow(null);
    }

    public static void HideLevelContents()
    {
        GetView<HUDView>().DoHide();
    }
}
