/*
 * Lists the damage kinds; IsBlockable returns true for all except Unblockable and
 * UnblockableDodgeable.
 */
using UnityEngine;

public enum DamageType
{
    Normal,
    Unblockable,
    UnblockableDodgeable,
    Pure,
    Divine
}

public static class DamageTypeExtensions
{
    public static bool IsBlockable(this DamageType damageType) => damageType != DamageType.Unblockable && damageType != DamageType.UnblockableDodgeable;
}
