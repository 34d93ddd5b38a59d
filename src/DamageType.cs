using UnityEngine;

public enum DamageType
{
    Normal,
    Unblockable,
    UnblockableDodgeable
}

public static class DamageTypeExtensions
{
    /// <summary>
    /// Only Normal can be blocked; both unblockable kinds return false.
    /// </summary>
    public static bool IsBlockable(this DamageType damageType) => damageType != DamageType.Unblockable && damageType != DamageType.UnblockableDodgeable;
}
