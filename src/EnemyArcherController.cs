/*
 * Ranged enemy that spawns an arrow at the inherited aim point, aimed along the aim direction, and
 * drives Spine track 0. The aim or idle loop follows aiming changes, while a shot plays the shoot
 * animation followed by the queued reload. Aiming changes are ignored until the reload completes,
 * and then the current aiming state is reapplied.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

internal class EnemyArcherController : EnemyRangedBase
{
    [Header("Arrow specific")]
    [SerializeField] private GameObject _arrowPrefab;

    [Header("Animations")]
    [SerializeField, SpineAnimation] private string aimAnimationName;
    [SerializeField, SpineAnimation] private string shootAnimationName;
    [SerializeField, SpineAnimation] private string reloadAnimationName;
    private bool _canChangeAimingAnimation = true;

    protected override void Start()
    {
        base.Start();

        _animationState.Complete += HandleAnimationComplete;

        OnAimingChanged += AimingChanged;
    }

    private void HandleAnimationComplete(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == reloadAnimationName)
        {
            _canChangeAimingAnimation = true;
            // Reapplies the aiming state so a change that arrived during the reload is not lost.
            AimingChanged(isAiming);
        }
    }

    protected override void Attack()
    {
        GameObject arrow = Instantiate(_arrowPrefab, _aimSourcePoint.position, Quaternion.identity);
        ArrowController arrowController = arrow.GetComponent<ArrowController>();
        // Without an ArrowController the arrow keeps the identity rotation and gets no direction.
        if (arrowController != null)
        {
            arrowController.SetDirection(_aimDirection);
        }

        PlayAttackAudio();
        ShootAnimation();
    }

    private void AimingChanged(bool aiming)
    {
        if (_canChangeAimingAnimation)
        {
            _animationState.SetAnimation(0, aiming ? aimAnimationName : idleAnimationName, true);
        }
    }

    private void ShootAnimation()
    {
        _canChangeAimingAnimation = false;

        _animationState.SetAnimation(0, shootAnimationName, false);
        // Queued after the shoot animation; its completion event re-enables aiming animations.
        _animationState.AddAnimation(0, reloadAnimationName, false, 0f);
    }
}
