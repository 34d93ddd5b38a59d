/// <summary>
/// Kinds of damage a hit can deal.
/// </summary>
public enum DamageType {
    Normal,
    UnblockableDodgeable,
    Unblockable,
    Pure,
    Divine,
}
