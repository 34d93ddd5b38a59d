/*
 * Counts every ObjectivePickup in the scene, adding progress from each one's pickup event; the
 * collider argument is ignored.
 */
using UnityEngine;

public class ObjectiveStealAllItems : ObjectiveDestroyItemsBase<ObjectivePickup>
{
        protected override void Reset()
    {
        objectiveName = "Steal all items";
    }
        
    protected void OnPickup(Collider2D _) => OnObjectDestroyed();

    protected override void RegisterObject(ObjectivePickup pickup)
    {
        pickup.OnPickupEvent += OnPickup;
    }
}
