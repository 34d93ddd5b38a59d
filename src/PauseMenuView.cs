/*
 * Shows the pause menu with the current level's best time and medal, pausing the game when shown
 * and resuming it when hidden. DoShow reads an optional ShowArgs, fills the text and medal, then
 * marks this view as UIManager's active level view, and DoHide clears that mark. Each button's
 * action listener is added before its click-noise listener, so the noise plays after the action
 * has run.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

/// <summary>
/// Bring up a view to display the pause menu. This will display the 
/// best time and the options for the player to take.
/// </summary>
public class PauseMenuView : AView
{
    [SerializeField] Button restartButton;
    [SerializeField] Button mainMenuButton;
    [SerializeField] Button resumeButton;
    [SerializeField] TMP_Text bestTimeText;
    [SerializeField] public Image medalImage;

    protected override Button CancelButton => resumeButton;

    public override void Initialize()
    {
        restartButton.onClick.AddListener(() => {
            DoHide();
            // Reloading by the active scene's build index restarts whichever level scene is
            // current.
            GameManager.Instance.LoadScene(SceneManager.GetActiveScene().buildIndex);
        });

        mainMenuButton.onClick.AddListener(() => {
            DoHide();
            UIManager.HideLevelContents();
            GameManager.Instance.LoadScene(0);
            UIManager.Show<MainMenuView>(false);
        });
        
        resumeButton.onClick.AddListener(() => {
            DoHide();
        });
        
        restartButton.onClick.AddListener(() => {
            UIManager.ButtonClickNoise(); 
        });

        mainMenuButton.onClick.AddListener(() => {
            UIManager.ButtonClickNoise();
        });

        resumeButton.onClick.AddListener(() => {
            UIManager.ButtonClickNoise();
        });
    }

    public override void DoHide()
    {
        base.DoHide();
        GameManager.Instance.ResumeGame();
        UIManager.Instance.activeLevelView = null;
    }

    public override void DoShow(object args = null)
    {
        string levelName = "";
        // Without args the medal image keeps whatever sprite it last showed.
        if (args != null)
        {
            // Unboxing throws if args is anything other than a PauseMenuView.ShowArgs, including
            // the LevelBeatView struct of the same name.
            ShowArgs cast = (ShowArgs)args;
            levelName = cast.levelName;
            medalImage.sprite = cast.medal.sprite;
        }

        bestTimeText.text = "Best time:\n" +
                            Utils.FormatTime(GameManager.Instance.GetLevelPB(levelName));
        base.DoShow(args);
        GameManager.Instance.PauseGame();
        UIManager.Instance.activeLevelView = this;
    }

    public struct ShowArgs
    {
        public string levelName;
        public Medal medal;
        
        public ShowArgs(string levelName, Medal medal)
        {
            this.levelName = levelName;
            this.medal = medal;
        }
    }
}
