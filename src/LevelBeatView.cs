using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

/// <summary>
/// Bring up a view to display the level beaten screen. This will display the 
/// time and the options for the player to take.
/// </summary>
public class LevelBeatView : AView
{
    [SerializeField] public TMP_Text timeText;
    [SerializeField] public Button nextLevelButton;
    [SerializeField] public Button restartButton;
    [SerializeField] public Button mainMenuButton;
    [SerializeField] public TMP_Text bestTimeText;
    [SerializeField] public Image medalImage;

    protected override Button CancelButton => null;

    /// <summary>
    /// <para>This is a help function to explicitly set the state for this view.</para>
    /// <para>Some states will hide or turn off a section of the UI. This will be
    /// the general default state, call this at the Start or Awake function of this
    /// class.</para>
    /// </summary>
    public override void Initialize()
    {
        // Each button gets two listeners, one for navigation and one for the click sound;
        // AddListener keeps them both.
        restartButton.onClick.AddListener(() => {
            DoHide();
            GameManager.Instance.LoadScene(SceneManager.GetActiveScene().buildIndex);
        });

        mainMenuButton.onClick.AddListener(() => {
            DoHide();
            UIManager.HideLevelContents();
            GameManager.Instance.LoadScene(0);
            // The main menu is shown after the scene load is requested, so the menu appears on the
            // new scene.
            UIManager.Show<MainMenuView>(false);
        });
        
        restartButton.onClick.AddListener(() => {
            UIManager.ButtonClickNoise(); 
        });

        mainMenuButton.onClick.AddListener(() => {
            UIManager.ButtonClickNoise();
        });
    }

    public override void DoHide()
    {
        // Clears the next-level listener, since SetNextLevelButtonContext adds a new one on every
        // show.
        nextLevelButton.onClick.RemoveAllListeners();
        GameManager.Instance.ResumeGame();
        base.DoHide();
        UIManager.Instance.activeLevelView = null;
    }

    /// <summary>
    /// when is the next level interactable and what scene will it connect to
    /// </summary>
    private void SetNextLevelButtonContext(int levelIndex)
    {
        // When no valid level index is given, for example -1 with no args, the next-level button
        // is disabled.
        if (!LevelManager.Instance.ValidLevelIndex(levelIndex))
        {
            nextLevelButton.interactable = false;
            return;
        }
        nextLevelButton.interactable = true;
        nextLevelButton.onClick.AddListener(
            () => { 
                UIManager.ButtonClickNoise();
            DoHide();
                LevelManager.Instance.LoadNextLevelScene(levelIndex);
            }
        );
    }

    /// <summary>
    /// <para>This is a help function to activate any required resources for 
    /// the active state of this view and properly display it.</para>
    /// <para>You can optionally add an argument to send data into this view
    /// before it repositions itself onto the screen.</para>
    /// <para>Call this function at any start state of the view like in the 
    /// scene as default or in the beginning of a windowing system.</para>
    /// </summary>
    /// <param name="args">optional argument data
    /// </param>
    public override void DoShow(object args = null)
    {
        bool outcome = true; 
        float finalTime = 0f;
        string levelName = "";
        int levelIndex = -1;
        // With no args the view shows a win with time 0, an empty level name and a disabled next
        // button.
        if (args != null)
        {
            ShowArgs cast = (ShowArgs)args;
            outcome = cast.outcome;
            finalTime = cast.finalTime;
            levelName = cast.level.LevelName;
            medalImage.sprite = cast.level.medalSystem.currentMedal.medal.sprite;
            levelIndex = cast.level.levelData.GetLevelIndex();
        }
        SetNextLevelButtonContext(levelIndex);
        bestTimeText.text = "Best time:\n" +
                            Utils.FormatTime(GameManager.Instance.GetLevelPB(levelName));
        if (!outcome)
        {
            timeText.text = "YOU LOST!";
        }
        else {
            timeText.text = "Final time:\n" + 
                            Utils.FormatTime(finalTime);
        }
        
        // The game is paused before the view is shown, and DoHide resumes it.
        GameManager.Instance.PauseGame();
        base.DoShow(args);
        // Stored in UIManager as the active level view and cleared again in DoHide.
        UIManager.Instance.activeLevelView = this;
    }

    public struct ShowArgs
    {
        public bool outcome;
        public float finalTime;
        public Level level;

        public ShowArgs( bool outcome, float finalTime, Level level )
        {
            this.outcome = outcome;
            this.finalTime = finalTime;
            this.level = level;
        }
    }
}
