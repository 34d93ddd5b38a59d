using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// View for the main menu.
/// </summary>
public class MainMenuView : AView
{
    [SerializeField] Button startButton;
    [SerializeField] Button settingsButton;
    [SerializeField] Button creditsButton;
    [SerializeField] Button exitButton;

    protected override Button CancelButton => null;

    /// <summary>
    /// <para>This is a help function to explicitly set the state for this view.</para>
    /// <para>Some states will hide or turn off a section of the UI. This will be
    /// the general default state, call this at the Start or Awake function of this
    /// class.</para>
    /// </summary>
    public override void Initialize()
    {
        SetListeners();
    }

    private void SetListeners() {
        startButton.onClick.AddListener(() => {
            DoHide();
            UIManager.GetView<LevelSelectionView>().DoShow();
        });

        settingsButton.onClick.AddListener(() => {
            UIManager.Show<SettingsMenuView>();
        });

        creditsButton.onClick.AddListener(() => {
            UIManager.Show<CreditsMenuView>();
        });

        exitButton.onClick.AddListener(() => {
            Application.Quit();
        });

        // The click sound plays only when there are no levels.
        startButton.onClick.AddListener(() =>
        {
            if(LevelManager.Instance.levelData.Count == 0)
                UIManager.ButtonClickNoise();
        });

        settingsButton.onClick.AddListener(() => {
            UIManager.ButtonClickNoise();
        });

        creditsButton.onClick.AddListener(() => {
            UIManager.ButtonClickNoise();
        });

        exitButton.onClick.AddListener(() => {
            UIManager.ButtonClickNoise();
        });
    }
}
