/*
 * Objective tied to one trigger zone. Any collider entering the zone marks it complete, and any
 * collider leaving marks it incomplete again, so the state follows the latest enter or exit.
 */
using UnityEngine;

public class ObjectiveReachTheDestination : BaseObjective
{
    [SerializeField] protected string objectiveName = "Reach the end destination";
    [SerializeField] protected TriggerZone destination;

    public override string GetObjectiveName() =>
        objectiveName;

    public TriggerZone Destination => destination;

    public void Awake()
    {
        // The destination must be assigned in the inspector before Awake runs.
        Destination.OnEnter += PlayerEnteredZone;
        Destination.OnExit += PlayerExitedZone;
    }

    private void PlayerEnteredZone(Collider2D collision)
    {
        ObjectiveState = ObjectiveState.Complete;
    }

    private void PlayerExitedZone(Collider2D collision)
    {
        ObjectiveState = ObjectiveState.Incomplete;
    }

    public override void CollectiveGizmosDraw(LevelObjectives levelObjectives)
    {
        // Lets gizmos draw before a zone is assigned.
        if (destination == null) return;
        
        Gizmos.color = Color.blue;
        Gizmos.DrawLine(levelObjectives.transform.position, destination.transform.position);
    }
}
