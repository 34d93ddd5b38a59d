/*
 * Counts dodged hits. Each PlayerHealthSystem's hit-dodged event adds progress, and the target is
 * _dodgeCount rather than the number of health systems found.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectiveDodgeAttacks : ObjectiveDestroyItemsBase<PlayerHealthSystem>
{
    [SerializeField] private int _dodgeCount;

    protected override void Reset()
    {
        objectiveName = "Dash through musket shots";
    }

    protected override void RegisterObject(PlayerHealthSystem healthSystem)
    {
        healthSystem.OnHitDodged += OnObjectDestroyed;
    }

    protected override int GetCount(ICollection<PlayerHealthSystem> objects) =>
        _dodgeCount;
}
