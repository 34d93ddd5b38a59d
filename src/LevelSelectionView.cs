using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

/// <summary>
/// View for the level selection menu.
/// </summary>
public class LevelSelectionView : AView
{
    private int selectedLevelIndex = -1;
    
    public LevelDetailsView selectedLevelUI;
    public RectTransform levelButtonsContentRoot;
    public GameObject levelButtonUIPrefab;
    public Button backButton;

    private List<LevelButtonUI> levelUIs;
    
    protected override Button CancelButton => backButton;

    /**
     * select level, return false if already selected and level can be started (level displayed twice).
     * Otherwise, return true;
     */
    public bool SelectLevel(int index, bool startable)
    {
        // A second activation of the already-selected level starts it when the input allows it,
        // and returns false so no extra click sound plays.
        if (index == selectedLevelIndex)
        {
            if(startable)
                levelUIs[selectedLevelIndex].StartLevel(this);
            return false;
        }

        selectedLevelUI.Initialize(levelUIs[index].level);
        selectedLevelIndex = index;
        return true;
    }

    public void UpdateLevelPB(string levelName, float newTime, bool changeMedal)
    {
        // The button is found by its displayed name text, so two levels with the same name would
        // match the first one.
        LevelButtonUI levelUI = levelUIs.Find(x => x.levelName.text == levelName);
        if(levelUI is not null)
            levelUI.UpdatePB(newTime, changeMedal);
    }

    /// <summary>
    /// <para>This is a help function to explicitly set the state for this view.</para>
    /// <para>Some states will hide or turn off a section of the UI. This will be
    /// the general default state, call this at the Start or Awake function of this
    /// class.</para>
    /// </summary>
    public override void Initialize()
    {
        backButton.onClick.AddListener(() =>
        {
            UIManager.ButtonClickNoise();
            DoHide();
            UIManager.GetView<MainMenuView>().DoShow();
        });
        levelUIs = new List<LevelButtonUI>();
        
        int i = 0;
        foreach (LevelData level in LevelManager.Instance.levelData) {
            LevelButtonUI temp = Instantiate(levelButtonUIPrefab, levelButtonsContentRoot).GetComponent<LevelButtonUI>();
            // The index must be set before Initialize, because the listeners read it on every
            // click.
            temp.index = i;
            temp.Initialize(level, this);
            levelUIs.Add(temp);
            i++;
        }

        // Indexes levelUIs[0], so Initialize needs at least one level in the level data.
        backButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = levelUIs[0].levelSelectButton //set default of last level/ the first level when starting screen
        };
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
        // Resets the selection so the first activation after opening selects the level and does
        // not start it.
        selectedLevelIndex = -1;
        base.DoShow(args);
    }

    /**
     * Unique override for updating selected gameobject to current button hover
     * Bug where the last selected button for another UI element causing this UI's last level to overlap.
     */
    protected override void UpdateSelectedGameObjectOnMouseMovement()
    {
        // When the mouse moves, selection stays on the chosen level button so another view's last
        // selected button does not take focus.
        if (selectedLevelIndex >= 0)
        {
            EventSystem.current.SetSelectedGameObject(levelUIs[selectedLevelIndex].gameObject);
            return;
        }
        EventSystem.current.SetSelectedGameObject(null);
    }
}
