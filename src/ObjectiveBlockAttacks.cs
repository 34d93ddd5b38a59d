/*
 * Counts parried hits. Each PlayerHealthSystem's hit-blocked event adds progress, and the target
 * is _blockCount rather than the number of health systems found.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectiveBlockAttacks : ObjectiveDestroyItemsBase<PlayerHealthSystem>
{
    [SerializeField] private int _blockCount;

    protected override void Reset()
    {
        objectiveName = "Parry attacks";
    }

    protected override void RegisterObject(PlayerHealthSystem healthSystem)
    {
        healthSystem.OnHitBlocked += OnObjectDestroyed;
    }

    protected override int GetCount(ICollection<PlayerHealthSystem> objects) =>
        _blockCount;
}
