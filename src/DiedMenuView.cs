/*
 * Death screen that pauses the game while shown, resumes it when hidden, and registers itself as
 * UIManager's active level view while visible. Restart reloads the active scene. Menu hides the
 * level UI, loads scene 0 and shows MainMenuView. Both buttons also play a click sound. The
 * player's death event is hooked at Initialize and again after every scene load, so a newly loaded
 * player can open this view.
 */
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DiedMenuView : AView
{
    [SerializeField] private Button restartButton;
    [SerializeField] private Button menuButton;

    protected override Button CancelButton => null;

    public override void Initialize()
    {
        restartButton.onClick.AddListener(
            () =>
            {
                DoHide();
                GameManager.Instance.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
        );

        menuButton.onClick.AddListener(
            () =>
            {
                DoHide();
                UIManager.HideLevelContents();

                GameManager.Instance.LoadScene(0);
                UIManager.Show<MainMenuView>(false, true);
            }
        );
        
        restartButton.onClick.AddListener(
            () =>
            {
                UIManager.ButtonClickNoise();
            }
        );

        menuButton.onClick.AddListener(
            () =>
            {
                UIManager.ButtonClickNoise();
            }
        );

        SceneManager.sceneLoaded += (_, _) => SetDeathEvent();
        SetDeathEvent();
    }

    public void SetDeathEvent()
    {
        // Player may not be loaded yet.
        var player = GameObject.Find("Player");
        if (player != null)
        {
            var healthSystem = player.GetComponentInChildren<HealthSystem>();
            healthSystem.OnDeathEvent += () => DoShow(null);
            // An animator on unscaled time ignores Time.timeScale, so the player's animation is
            // not held by a time-scale pause.
            healthSystem.OnDeathEvent += () => player.GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
        }
    }

    public override void DoHide()
    {
        // Resuming first, then hiding and clearing the active view, reverses DoShow's
        // pause-then-register order.
        GameManager.Instance.ResumeGame();
        base.DoHide();
        
        UIManager.Instance.activeLevelView = null;
    }

    public override void DoShow(object args)
    {
        GameManager.Instance.PauseGame();
        base.DoShow(args);
        
        UIManager.Instance.activeLevelView = this;
    }
}
