/*
 * Defines the objective contract and a MonoBehaviour base that stores the objective's state,
 * raises an event on each state change and logs it. Setting ObjectiveState to a different value
 * fires the matching incomplete, complete or failed event. LevelObjectives subscribes to the
 * complete and failed events to end the level. Progress is reported on a separate path:
 * ObjectiveUpdated sends GetDisplayText to OnObjectiveUpdated listeners. Subclasses supply the
 * name and decide when to change the state.
 */
using System;
using UnityEngine;

public interface IObjective
{
    /// <summary>
    /// If all mandatory objectives aren't completed, but one of them fails, then the level is failed.
    /// </summary>
    bool IsMandatory { get; }

    ObjectiveState ObjectiveState { get; set; }
    bool IsIncomplete { get; }
    bool IsComplete { get; }
    bool IsFailed { get; }

    public event Action<string> OnObjectiveUpdated;
    public event Action<IObjective> OnObjectiveUnComplete;
    public event Action<IObjective> OnObjectiveComplete;
    public event Action<IObjective> OnObjectiveFailed;

    void ObjectiveUpdated();

    /// <returns>The name without incremental stuff</returns>
    public abstract string GetObjectiveName();
    /// <summary>
    /// Property form of GetObjectiveName, used in LevelObjectives' failure message.
    /// </summary>
    public string ObjectiveName => GetObjectiveName();
    
    
    public string GetDisplayText();

    /// <summary>
    /// <para>Will be called by <see cref="LevelObjectives"/> for every <see cref="IObjective"/> to prevent drawing gizmos multiple times</para>
    /// </summary>
    public void CollectiveGizmosDraw(LevelObjectives levelObjectives);
}

public abstract class BaseObjective : MonoBehaviour, IObjective
{
    [SerializeField] private bool _mandatory = true;

    /// <summary>
    /// Shown read-only in the inspector; assign through ObjectiveState so that the events and the
    /// log run.
    /// </summary>
    [SerializeField] [DisplayOnly]
    protected ObjectiveState objectiveState;


    public abstract string GetObjectiveName();

    public bool IsMandatory => _mandatory;

    public ObjectiveState ObjectiveState
    {
        get => objectiveState;
        set
        {
            // Repeated assignments do nothing. For example, a counting objective that reaches 4/3
            // after already being complete sets Complete again, but no second event or log line
            // follows.
            if (objectiveState == value) return;
            objectiveState = value;

            // Magenta stays as the log color only if the new state matches none of the cases
            // below.
            Color color = Color.magenta;
            switch (objectiveState)
            {
                case ObjectiveState.Incomplete:
                    OnObjectiveUnComplete?.Invoke(this);
                    color = Color.yellow;
                    break;
                case ObjectiveState.Complete:
                    // Listeners run before the log line, so LevelObjectives may already have ended
                    // the level when this is printed.
                    OnObjectiveComplete?.Invoke(this);
                    color = Color.green;
                    break;
                case ObjectiveState.Failed:
                    OnObjectiveFailed?.Invoke(this);
                    color = Color.red;
                    break;
            }

            var typeStr = IsMandatory
                ? DebugTools.Color(DebugTools.Bold("(Mandatory)"), Color.red)
                : DebugTools.Color(DebugTools.Italic("(Optional)"), Color.gray2);

            Debug.Log($"{typeStr} Objective {DebugTools.Bold(DebugTools.Color(GetObjectiveName(), Color.white))} changed state to: {DebugTools.Color(objectiveState.ToString(), color)}");
        }
    }

    public bool IsIncomplete => objectiveState == ObjectiveState.Incomplete;
    public bool IsComplete => objectiveState == ObjectiveState.Complete;
    public bool IsFailed => objectiveState == ObjectiveState.Failed;

    public event Action<string> OnObjectiveUpdated;
    public event Action<IObjective> OnObjectiveUnComplete;
    public event Action<IObjective> OnObjectiveComplete;
    public event Action<IObjective> OnObjectiveFailed;

    /// <summary>
    /// Counting objectives call this after each progress step. The payload is the current display
    /// text, for example "Kill enemies: 2/5".
    /// </summary>
    public void ObjectiveUpdated() =>
        OnObjectiveUpdated?.Invoke(GetDisplayText());

    /// <summary>
    /// By default the display text is only the name; counting objectives override it to append
    /// progress.
    /// </summary>
    public virtual string GetDisplayText() =>
        GetObjectiveName();

    /// <summary>
    /// Empty by default, so objectives with nothing to point at draw no gizmos.
    /// </summary>
    public virtual void CollectiveGizmosDraw(LevelObjectives levelObjectives)
    {
    }
}
