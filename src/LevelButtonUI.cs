using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Main component for a level button in the level selection menu
/// </summary>
public class LevelButtonUI : MonoBehaviour, ISelectHandler
{
    public event System.Action OnSelectEvent;

    public Button levelSelectButton;
    public TMP_Text levelName;
    public TMP_Text levelPB;
    public Image levelMedal;
    public Button levelStartButton;
    
    public int index;
    public LevelData level;

    public void UpdatePB( float? pbTime, bool changeMedal )
    {
        levelPB.text = Utils.FormatTime( pbTime );
        // The medal changes only when there is a recorded time and the caller asks for it.
        if (pbTime != null && changeMedal)
        {
            levelMedal.sprite = level.GetPBMedal((float)(pbTime)).sprite;
        }
    }

    public void StartLevel( LevelSelectionView parent)
    {
        UIManager.ButtonClickNoise();
        GameManager.Instance.LoadScene( level.sceneName );
        parent.DoHide();
    }

    
    public void Initialize(LevelData level, LevelSelectionView parent)
    {
        this.level = level;
        
        levelName.text = level.levelName;
        UpdatePB(level.BestTime, true);
        
        levelStartButton.onClick.AddListener(
            () =>
            {
                StartLevel(parent);
            });

        levelSelectButton.onClick.AddListener(() =>
        {
            if(parent.SelectLevel(index, true))
                UIManager.ButtonClickNoise();
        });
        
        // This path only selects the level and never starts it, so a keyboard selection cannot
        // launch a level.
        OnSelectEvent += () =>
        {
            // noise issue where mouse can then use scrolling to start noise.
            if(parent.SelectLevel(index, false))
                UIManager.ButtonClickNoise();
        };
    }

    /**
     * Override for ISelectHandler.OnSelect (event fired when gameobject is selected by
     * Event system).
     * Will only call OnSelec when navigated through keyboard.
     */
    public void OnSelect(BaseEventData eventData)
    {
        // Pointer-driven selection is ignored because the click listener already handles mouse
        // input.
        bool usingKeyboard = eventData is not PointerEventData;
        if (!usingKeyboard)
            return;
        
        OnSelectEvent?.Invoke();
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
