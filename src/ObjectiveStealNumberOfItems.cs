/*
 * Steal objective whose target is _itemCount rather than the number of pickups in the scene.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectiveStealNumberOfItems : ObjectiveStealAllItems
{
    [SerializeField] private int _itemCount;

    protected override void Reset()
    {
        objectiveName = "Steal items";
    }

    protected override int GetCount(ICollection<ObjectivePickup> items) => 
        _itemCount;
}
