using System;
using TMPro;
using UnityEngine;

/**
 * Contains the required logic for exposing all Objective UI.
 * This contains an exposed TMP text, which will recieve data from an
 * IObjective to display and is set by Objectives UI.
 */
public class ObjectiveUI : MonoBehaviour
{
    public event System.Action OnObjectiveUIChanged;
    
    public TMP_Text text;
    public Color defaultColor;
    public Color failColor;
    public Color completeColor;
    public FontStyles defaultStyle;
    
    /**
     * Setter for default text and style of the TMP text element. Used for reverting
     * from IObjective complete style, and set by Objectives UI's initializer.
     */
    public void InitializeText(string txt)
    {
        this.text.text = txt;
        // Saves the prefab's starting colour and style so OnObjectiveUnComplete can restore them.
        this.defaultColor = text.color;
        this.defaultStyle = text.fontStyle;
    }

    /**
     * Redefinition of IObjective OnDisplayTextUpdated Action.
     * Sets the text element of ObjectiveUI to newText.
     */
    public void OnObjectiveUpdated(string newText)
    {
        text.text = newText;
        // Tells ObjectivesUI to run the shared font size pass again.
        OnObjectiveUIChanged?.Invoke();
    }

    /**
     * Action to revert back to IObjective's default, non-complete UI.
     * Happens when an IObjective has tick >= tickRate, and if the failure state > tick.
     */
    public void OnObjectiveUnComplete(IObjective objective)
    {
        text.fontStyle = defaultStyle;
        text.color = defaultColor;
        OnObjectiveUIChanged?.Invoke();
    }

    /**
     * Action to turn the ObjectiveUI into a complete state, when an IObjective has tick >= tickRate, 
     * and if the failure state <= tick.
     */
    public void OnObjectiveCompleted(IObjective objective)
    {
        text.fontStyle = FontStyles.Strikethrough;
        text.color = completeColor;
        OnObjectiveUIChanged?.Invoke();
    }

    /**
     * Action to turn the ObjectiveUI into a failure state, when an IObjective has tick >= max tick,
     * and failure state <= tick;
     */
    public void OnObjectiveFailed(IObjective objective)
    {
        // Each failure adds another "X " prefix, because the text is not reset here.
        text.text = "X " + text.text;
        text.color = failColor;
        OnObjectiveUIChanged?.Invoke();
    }
}
