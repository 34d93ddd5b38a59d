/*
 * Player health that adds blocking and dodging on top of HealthSystem. A blockable hit while
 * blocking is stopped with a sound and OnHitBlocked. An UnblockableDodgeable hit during a
 * DashingState is stopped with OnHitDodged. Any other hit takes health.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class PlayerHealthSystem : HealthSystem, IBlock
{
    [Header("Block")]
    [SerializeField] [DisplayOnly] private bool _blocking;
    [SerializeField] private AudioClip[] _blockImpactSounds;

    public bool IsBlocking => _blocking;
    public void SetBlocking(bool blocking)
    {
        _blocking = blocking;
    }

    /// <summary>
    /// Looked up on each call rather than cached.
    /// </summary>
    private PlayerMovementController GetPlayerMoveController() => GetComponent<PlayerMovementController>();
    public event System.Action OnHitBlocked;
    public event System.Action OnHitDodged;

    /// <summary>
    /// HealthSystem.DealDamage calls this only for types other than Divine and Pure, and only when
    /// the component is not invincible.
    /// </summary>
    protected override bool DealDamage_Implementation(int damage, DamageType damageType)
    {
        if (damageType.IsBlockable() && _blocking)
        {
            AudioExtension.PlaySoundAtPointRandomized(_blockImpactSounds, sfxMixerGroup, transform.position);
            OnHitBlocked?.Invoke();
            return false;
        }
        else if (damageType == DamageType.UnblockableDodgeable && GetPlayerMoveController().currentMoveState is DashingState)
        {
            OnHitDodged?.Invoke();
            return false;
        }

        if (!damageType.IsBlockable() || !IsBlocking)
        {
            Health -= damage;
            return true;
        }
        return false;
    }
}
