using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/**
 * Contains the required logic for exposing all objective's UI components.
 * This is responsible for the creation, update and destruction of all displayed objectives.
 */
public class ObjectivesUI : MonoBehaviour
{
    [SerializeField] public GameObject objUIPrefab;
    [SerializeField] public RectTransform contentRoot;

    private LevelObjectives lvlObj;

    private List<TMP_Text> objectiveTexts = new List<TMP_Text>();

    /**
     * Initializer to set values when player has been spawned in.
     * This calls the creation of the objective UI elements,
     * as well as sets what GameObject is containing the objectives.
     */
    public void Initialize(GameObject levelObjectives)
    {
        this.objectiveTexts = new List<TMP_Text>();
        this.lvlObj = levelObjectives.GetComponentInChildren<LevelObjectives>();
        
        PopulateContent();
        // The font pass runs one frame later so TextMeshPro auto-sizing has settled before the
        // smallest size is read.
        RescaleText();
    }

    private void RescaleText() {
        // Coroutines cannot start on an inactive object, so this returns early; OnEnable calls it
        // again once the panel is shown.
        if (!isActiveAndEnabled)
        {
            return;
        }
        StartCoroutine(ApplyUniformFontSize());
    }

    private void OnEnable()
    {
        RescaleText();
    }

    /// <summary>
    /// Every text is capped at the smallest auto-sized font among them, so all objectives read at
    /// one size. With sizes 24, 18 and 30, all three get a maximum of 18.
    /// </summary>
    private void ApplyUniformFontSizeWithoutDelay() {
        float smallestFontSize = System.Single.MaxValue;
        foreach (var text in objectiveTexts){
            // Forcing a mesh update makes fontSize hold the size auto-sizing picked for the
            // current text.
            text.ForceMeshUpdate(false, false);
            smallestFontSize = Mathf.Min(smallestFontSize, text.fontSize);
        }
        
        foreach (var text in objectiveTexts) 
            text.fontSizeMax = smallestFontSize;
    }
    private IEnumerator ApplyUniformFontSize()
    {
        // Wait one frame to ensure auto-sizing has completed
        yield return null;
        ApplyUniformFontSizeWithoutDelay();
    }

    
    /**
     * Creates text elements depending on what info is displayed from objectives.
     */
    private void PopulateContent()
    {
        // destroy all displayed objects
        foreach (Transform child in contentRoot)
            Destroy(child.gameObject);
        
        // Each row subscribes to its objective's events, and its changes trigger the font pass
        // again without waiting a frame.
        foreach (var obj in lvlObj.GetLoadedObjectives())
        {
            GameObject tempObj = Instantiate(objUIPrefab, contentRoot);
            ObjectiveUI temp = tempObj.GetComponentInChildren<ObjectiveUI>();
            temp.InitializeText(obj.GetDisplayText());
            obj.OnObjectiveUpdated += temp.OnObjectiveUpdated;
            obj.OnObjectiveUnComplete += temp.OnObjectiveUnComplete;
            obj.OnObjectiveComplete += temp.OnObjectiveCompleted;
            obj.OnObjectiveFailed += temp.OnObjectiveFailed;
            temp.OnObjectiveUIChanged += ApplyUniformFontSizeWithoutDelay;
            // The TMP_Text is taken from the row object so it lines up with the ObjectiveUI wired
            // above.
            objectiveTexts.Add(tempObj.GetComponentInChildren<TMP_Text>());
        }
    }
}
