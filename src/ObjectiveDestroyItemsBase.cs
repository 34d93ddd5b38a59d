/*
 * Base class for objectives that count events from scene objects of type T. Awake finds the
 * objects, takes the target from GetCount (by default, how many were found) and lets the subclass
 * route an event from each object to OnObjectDestroyed. Each call adds one to progress, completes
 * the objective once progress reaches the target, then broadcasts the new display text.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ObjectiveDestroyItemsBase<T> : BaseObjective where T : MonoBehaviour
{
    [SerializeField] protected string objectiveName;
    [SerializeField] [DisplayOnly] protected int objectsCount;
    [SerializeField] [DisplayOnly] protected int objectsRemoved;

    protected abstract void RegisterObject(T obj);
    // Set the text name in inspector when this object is created
    protected abstract void Reset();

    public override string GetObjectiveName() =>
        objectiveName;

    public virtual void Awake()
    {
        ICollection<T> objectsToRegister = FindAllObjectsToRegister();
        objectsCount = GetCount(objectsToRegister);

        foreach (var obj in objectsToRegister)
        {
            RegisterObject(obj);
        }
    }

    protected virtual ICollection<T> FindAllObjectsToRegister() =>
        FindObjectsByType<T>(FindObjectsSortMode.None);

    protected virtual int GetCount(ICollection<T> objects) =>
        objects.Count;

    public void OnObjectDestroyed()
    {
        objectsRemoved++;

        CheckCompletionCondition();

        ObjectiveUpdated();
    }

    public void CheckCompletionCondition()
    {
        // Using >= keeps later events harmless after completion; a target of 0 completes on the
        // first event, shown as 1/0.
        if (objectsRemoved >= objectsCount)
        {
            ObjectiveState = ObjectiveState.Complete;
        }
    }

    public override void CollectiveGizmosDraw(LevelObjectives levelObjectives)
    {
        Gizmos.color = Color.red;
        foreach (var obj in FindAllObjectsToRegister())
        {
            Gizmos.DrawLine(levelObjectives.transform.position, obj.transform.position);
            Gizmos.DrawWireSphere(obj.transform.position, 0.5f);
        }
    }

    /// <summary>
    /// For example "Steal items: 2/5".
    /// </summary>
    public override string GetDisplayText() =>
        $"{GetObjectiveName()}: {objectsRemoved}/{objectsCount}";
}
