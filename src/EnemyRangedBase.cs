/*
 * Base for ranged enemies that turn an aim direction toward the detected player, drive an IK
 * target from it and fire when raycasts show a clear shot. Each update either tracks the player's
 * direction or, when there is no player and no attack is running, drifts back toward the body's
 * facing. The aim rotates by only a speed-limited step each frame, and FlipAim keeps it on the
 * side the body faces. Subclasses supply Attack and can call PlayAttackAudio.
 */
using UnityEngine;

public abstract class EnemyRangedBase : EnemyBase
{
    [Header("Attack")]
    [SerializeField] protected Transform _aimSourcePoint;
    /// <summary>
    /// The current, rate-limited aim; _desiredAimDirection below is the goal it turns toward.
    /// </summary>
    protected Vector2 _aimDirection { get; private set; } = Vector2.right;
    private Vector2 _desiredAimDirection = Vector2.right;
    [SerializeField] protected float _aimMaxAngle;
    [SerializeField] protected Transform _aimTargetIK;
    [SerializeField] protected float _aimAngleSpeed;
    /// <summary>
    /// Turn speed used in place of _aimAngleSpeed while _isAttacking is true.
    /// </summary>
    protected float _attackingAimAngleSpeedInternal;
    public event System.Action<bool> OnAimingChanged;
    protected bool isAiming;
    protected bool _isAttacking = false;
    [Header("Audio")]
    [SerializeField] private AudioClip[] _shootingSounds;
    [SerializeField] protected UnityEngine.Audio.AudioMixerGroup _sfxMixerGroup;
    [SerializeField] protected Transform _aimTargetIKOriginPoint;
    protected abstract void Attack();
    protected override void Start()
    {
        base.Start();
        ResetAimDirection();
    }

    protected void SetAimingMode(bool aiming)
    {
        // Raises OnAimingChanged only when the mode actually changes, not every frame.
        if (aiming == isAiming) return;
        isAiming = aiming;
        OnAimingChanged?.Invoke(isAiming);
    }
    protected override void OnPlayerDetectedChange(bool newValue)
    {
        if (newValue)
        {
            ResetAttack(true);
            // On first sight, mirrors the aim if it points horizontally away from the player.
            if (Mathf.Sign(_aimDirection.x) != Mathf.Sign(_playerDetector.DistanceVector.x))
                FlipAim(false);
        }
        else
        {
            ResetAimDirection();
        }
    }
    protected override void EnemyUpdate()
    {
        base.EnemyUpdate();

        if (!DetectPlayer())
        {
            // During an attack, neither the aiming mode nor the aim is touched here.
            if (!_isAttacking)
            {
                SetAimingMode(false);
                UpdateAim();
            }
            return;
        }
        SetAimingMode(true);

        _desiredAimDirection = _playerDetector.Direction;
        UpdateAim();

        if (IsAttackReady() && CheckAim())                                // if probably has clear shot & all attack conditions are met
        {
            ResetAttack();
            Attack();
        }
    }
    private void FlipAim(bool maxAngle)
    {
        // Example: with _aimMaxAngle 60, aim x positive and the player above, this gives (-0.5,
        // 0.866), the steepest allowed angle on the opposite side.
        if (maxAngle)
        {
            var angle = _aimMaxAngle * Mathf.Deg2Rad;
            _aimDirection = new Vector2(-Mathf.Sign(_aimDirection.x) * Mathf.Cos(angle), Mathf.Sign(_playerDetector.DistanceVector.y) * Mathf.Sin(angle));
        }
        else
        {
            _aimDirection = new Vector2(-_aimDirection.x, _aimDirection.y);
        }
        // Keeps the goal on the same side as the new aim, so the next rotation does not swing back
        // across.
        if (Mathf.Sign(_desiredAimDirection.x) != Mathf.Sign(_aimDirection.x))
            _desiredAimDirection = _aimDirection;
    }
    private void UpdateAim()
    {
        // If the body has turned, the aim jumps to the other side instead of rotating through the
        // vertical.
        if (Mathf.Sign(transform.right.x) != Mathf.Sign(_aimDirection.x))
            FlipAim(true);

        if (_aimDirection != _desiredAimDirection)
        {
            // The step budget for this frame: with speed 90 and deltaTime 0.02, the aim may turn
            // by 1.8.
            var angleSpeed = (_isAttacking ? _attackingAimAngleSpeedInternal : _aimAngleSpeed) * Time.deltaTime;
            _aimDirection = Utils.ClampDirectionByAngle(_desiredAimDirection, _aimDirection, angleSpeed);
        }
        // Places the IK target 2 units along the aim in skeleton-local space, then multiplies by
        // the skeleton's scale so a mirrored skeleton keeps the right sign.
        var aimTargetPosition = _skeleton.transform.InverseTransformPoint(_aimTargetIKOriginPoint.position + (Vector3)_aimDirection * 2);
        aimTargetPosition.x *= _skeleton.Skeleton.ScaleX;
        aimTargetPosition.y *= _skeleton.Skeleton.ScaleY;
        _aimTargetIK.SetLocalPositionAndRotation(aimTargetPosition, _aimTargetIK.localRotation);
    }
    private bool CheckAim()
    {
        var playerHit = Physics2D.Raycast(_aimSourcePoint.position, _aimDirection, _detectionDistance, _playerLayer);
        if (!playerHit) return false;
        // The obstacle ray stops at the player's distance, so walls behind the player do not block
        // the shot.
        var obstacleHit = Physics2D.Raycast(_aimSourcePoint.position, _aimDirection, playerHit.distance, _obstaclesLayerMask);
        if (obstacleHit) return false;
        return true;
    }
    private void ResetAimDirection()
    {
        // Mid-attack the goal is kept; otherwise it returns to the body's facing.
        if (_isAttacking) return;
        _desiredAimDirection = transform.right;
    }

    protected void PlayAttackAudio()
    {
        AudioExtension.PlaySoundAtPointRandomized(_shootingSounds, _sfxMixerGroup, transform.position);
    }

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawRay(_aimSourcePoint.position, _aimSourcePoint.right);
    }

}
