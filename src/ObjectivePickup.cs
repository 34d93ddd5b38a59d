/// <summary>
/// Pickup type that steal objectives find and count when taken.
/// </summary>
public class ObjectivePickup : PickupBase
{
}
