/*
 * Credits screen whose back button also serves as the cancel button: it hides this view, reopens
 * the previous view through UIManager.ShowLast and plays a click sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsMenuView : AView
{
    [SerializeField] private Button backButton;

    protected override Button CancelButton => backButton;

    public override void Initialize()
    {
        backButton.onClick.AddListener(
            () =>
            {
                DoHide();
                UIManager.ShowLast();
            }
        );
        
        backButton.onClick.AddListener(
            () =>
            {
                UIManager.ButtonClickNoise();
            }
        );
    }
}
