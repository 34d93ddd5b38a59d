/*
 * Implements a melee guard that patrols between bounds fixed around its starting x, chases a
 * detected player along platforms, and strikes when the player is in range. Each frame EnemyUpdate
 * picks the movement animation and checks detection. Without a player, it counts down a wait and
 * then patrols. With a player, it aims the look IK, starts an attack animation when the cooldown
 * allows, and chases until close. Damage is driven by a Spine event: the attack-start event runs
 * an overlap check, stores the hit target, and LateUpdate applies the damage. Patrol and chase
 * share one current speed, which is reset on turns, at edges and when detection is lost.
 */
using Spine;
using Spine.Unity;
using UnityEngine;

public class EnemyGuard : EnemyBase
{
    [Header("Patrol")]
    [SerializeField]
    private float _speed;
    [SerializeField, DisplayOnly]
    private float _currentSpeed = 0;
    [SerializeField]
    private float _acceleration;
    [SerializeField]
    private float _patrolWaitTime;
    private float _currentPatrolWaitTime;
    // !!If both are 0 (and enemy is in patrol bounds) enemy will not patrol
    [SerializeField]
    // If both are 0 (and enemy is in patrol bounds) enemy will not patrol
    private float _distanceLeft = 0;
    [SerializeField]
    // If both are 0 (and enemy is in patrol bounds) enemy will not patrol
    private float _distanceRight = 0;
    /// <summary>
    /// (minimum x, maximum x) in world space, computed once in Start from the starting position.
    /// </summary>
    private (float, float) _patrolBounds;
    private bool _patrolDirectionRight;

    [Header("Chase")]
    [SerializeField]
    private LayerMask _playformLayer;
    [SerializeField]
    private CapsuleCollider2D _collider;
    [SerializeField]
    private float _chaseSpeed = 0f;
    [SerializeField]
    private float _chaseAcceleration;
    [SerializeField]
    private float _chaseDetectionDistance;
    /// <summary>
    /// Half the attack radius, set in Start, so the guard stops well inside the range its attack
    /// overlap checks.
    /// </summary>
    private float _chaseStopDistance;

    [Header("Attack")]
    [SerializeField, SpineEvent()]
    private string _attackEventName;
    [SerializeField]
    private int _attackDamage = 1;
    [SerializeField]
    private float _attackRadius;
    /// <summary>
    /// A second detector limited to the attack radius. Entering its range restarts the attack
    /// cooldown.
    /// </summary>
    private PlayerDetector _playerDetectorForAttack;
    private bool _isAttacking;
    /// <summary>
    /// Carries a hit from the animation event to LateUpdate, where the damage is applied.
    /// </summary>
    protected bool _hitPlayerThisFrame;
    protected HealthSystem _tmpPlayerHealthRef;

    [Header("Animations")]
    [SerializeField, SpineAnimation()]
    private string runAnimationName;
    [SerializeField, SpineAnimation()]
    private string walkAnimationName;
    [SerializeField, SpineAnimation()]
    private string attackAnimationName;
    [SerializeField, SpineAnimation()]
    private string readyAnimationName;
    [SerializeField, SpineAnimation()]
    private string startReadyAnimationName;
    [SerializeField, SpineAnimation()]
    private string endReadyAnimationName;
    [SerializeField, SpineEvent()]
    private string footstepEvent;
    /// <summary>
    /// Remembers what was last set on track 0, so the same looping animation is not restarted every
    /// frame and leaving the ready pose can be detected.
    /// </summary>
    private string _currentMovementAnimation;
    [SerializeField]
    private Transform lookIK;

    [Header("Audio")]
    [SerializeField]
    private UnityEngine.Audio.AudioMixerGroup _sfxMixerGroup;
    [SerializeField]
    private AudioClip[] _attackSounds;

    #region Movement
    private void ResetSpeed()
    {
        _currentSpeed = 0;
    }

    private void UpdateSpeed(float maxSpeed, float acceleration)
    {
        // For example, speed 1, acceleration 4 and a 0.1 s frame give 1.4, which is then clamped
        // into [0, maxSpeed].
        _currentSpeed += acceleration * Time.deltaTime;
        _currentSpeed = Mathf.Clamp(_currentSpeed, 0, maxSpeed);
    }

    private void UpdatePatrolSpeed()
    {
        UpdateSpeed(_speed, _acceleration);
    }

    private bool IsOutsidePatrolBounds()
    {
        return transform.position.x < _patrolBounds.Item1 || transform.position.x > _patrolBounds.Item2;
    }

    private bool CanPatrol()
    {
        // Patrols when either distance is non-zero or the guard is outside its bounds, for example
        // after a chase. With both distances 0 the bounds collapse to the start x, so the guard
        // walks back there and then stops. A zero speed disables patrol entirely.
        return (_distanceLeft != 0 || _distanceRight != 0 || IsOutsidePatrolBounds()) && _speed > 0;
    }

    private void ResetPatrolWaitTime()
    {
        _currentPatrolWaitTime = _patrolWaitTime;
    }

    private bool PlayerCaught()
    {
        // Uses only the horizontal distance, from the attack detector's vector, which EnemyUpdate
        // refreshes just before calling this.
        return Mathf.Abs(_playerDetectorForAttack.DistanceVector.x) <= _chaseStopDistance;
    }

    private bool CanChase()
    {
        return _chaseSpeed > 0;
    }

    private void UpdateChaseSpeed()
    {
        UpdateSpeed(_chaseSpeed, _chaseAcceleration);
    }
    #endregion

    #region MonoBehavior
    protected override void Start()
    {
        // Must run first, because base Start sets _animationState, which is subscribed to below.
        base.Start();


        ResetSpeed();
        _currentPatrolWaitTime = 0;
        // Example: start x 5, left 2, right 3 gives bounds (3, 8).
        _patrolBounds = (transform.position.x - _distanceLeft, transform.position.x + _distanceRight);
        _patrolDirectionRight = transform.right.x >= 0;

        _playerDetectorForAttack = new PlayerDetector(_playerTag, _attackRadius,
            gameObject, _obstaclesLayerMask);
        _playerDetectorForAttack.OnPlayerDetectedChange += OnPlayerDetectedForAttackChange;

        _chaseStopDistance = _attackRadius / 2;

        _animationState.Event += HandleAnimationEvent;
    }

    private void HandleAnimationEvent(TrackEntry trackEntry, Spine.Event e)
    {
        if(e.Data.Name == _attackEventName)
        {
            // The attack event's integer value marks the phase: 1 starts the hit, and any other
            // value ends it.
            if (e.Int == 1)
                OnAnimationAttackStart();
            else
                OnAnimationAttackEnd();
        }
    }

    protected override void EnemyUpdate()
    {
        base.EnemyUpdate();

        // MovementAnimation also calls DetectPlayer, so detection and facing run twice per frame.
        MovementAnimation();

        if (!DetectPlayer())
        {
            // The wait only counts down while no player is detected. It is refilled when the
            // player is lost and at each patrol turn.
            _currentPatrolWaitTime -= Time.deltaTime;
            if (_currentPatrolWaitTime <= 0)
            {
                Patrol();
            }
            return;
        }

        UpdateLookIK();

        if (_playerDetectorForAttack.DetectPlayer())
        {
            if (IsAttackReady())
            {
                // The plain reset takes the larger of the regular cooldown and the remaining time
                // before the attack animation starts.
                ResetAttack();
                PlayAttackAnimation();
            }
        }

        // The guard stops when chasing is disabled or the player is horizontally within the stop
        // distance.
        if(CanChase() && !PlayerCaught())
        {
            Chase();
        }
        else
        {
            ResetSpeed();
        }
    }

    protected override void OnPlayerDetectedChange(bool newValue)
    {
        if (CanChase())
        {
            // While the player is detected, the wider chase distance keeps them tracked. The
            // normal distance applies again once they are lost.
            _playerDetector.SetDetectionDistance(newValue ? _chaseDetectionDistance : _detectionDistance);
        }
        if (!newValue)
        {
            ResetSpeed();
            ResetPatrolWaitTime();
        }
    }

    protected void OnPlayerDetectedForAttackChange(bool newValue)
    {
        // Because ResetAttack never shortens the cooldown by default, entering attack range can
        // only lengthen the remaining wait.
        if (newValue)
            ResetAttack(true);
    }
    #endregion

    #region Movement
    /// <summary>
    /// Moves along the facing direction without passing the bound on that side and returns the
    /// distance actually moved. reachedPatrolBounds is set when the remaining room is at most
    /// stepSize. Example: max bound 8, x 7.9 and a step of 0.3 leave 0.1 of room, so the step is
    /// scaled to 0.1, the flag is set and 0.1 is returned.
    /// </summary>
    private float Step(float stepSize, out bool reachedPatrolBounds)
    {
        Vector3 step = transform.right.normalized * stepSize;
        float distanceLeft = Mathf.Sign(step.x) > 0 ? (_patrolBounds.Item2 - transform.position.x) : (transform.position.x - _patrolBounds.Item1);
        reachedPatrolBounds = distanceLeft <= stepSize;
        // Already at or past the bound on that side, so the guard does not move, and the flag
        // above is already true.
        if (distanceLeft <= 0)
            return 0;
        if (step.x != 0 && distanceLeft < Mathf.Abs(step.x))
        {
            // Shortens the step so it stops exactly on the bound.
            step *= (distanceLeft / Mathf.Abs(step.x));
        }
        transform.position += step;
        return step.magnitude;
    }

    private void Patrol()
    {
        if (!CanPatrol())
            return;

        // Facing is set before stepping, because Step moves along transform.right.
        FaceDirection(_patrolDirectionRight);
        UpdatePatrolSpeed();
        var currMove = _currentSpeed * Time.deltaTime;
        while (currMove > 0 && CanPatrol())
        {
            var moved = Step(currMove, out var reachedPatrolBounds);
            currMove -= moved;
            if (reachedPatrolBounds)
            {
                ResetPatrolWaitTime();
                // Reverses at a bound and restarts from rest after the wait.
                _patrolDirectionRight = !_patrolDirectionRight;
                ResetSpeed();
                break;
            }
            // Guards the loop against spinning when no movement is possible.
            if (moved == 0)
                break;
        }
    }

    /// <summary>
    /// Moves in the facing direction, which DetectPlayer has already turned toward the player. It
    /// first probes 0.1 downward from both bottom corners of the collider, shifted by the intended
    /// step. If either probe misses the platform layer, the guard halts at the edge with zero
    /// speed.
    /// </summary>
    private void Chase()
    {
        UpdateChaseSpeed();
        var move = _currentSpeed * Time.deltaTime;
        var step = transform.right.normalized * move;

        var colliderBounds = _collider.bounds;
        var footLeft = new Vector2(colliderBounds.min.x + step.x, colliderBounds.min.y + step.y);
        var footRight = new Vector2(colliderBounds.max.x + step.x, colliderBounds.min.y + step.y);

        var hitLeft = Physics2D.Raycast(footLeft, Vector2.down, 0.1f, _playformLayer);
        var hitRight = Physics2D.Raycast(footRight, Vector2.down, 0.1f, _playformLayer);

        if (!hitLeft || !hitRight)
        {
            ResetSpeed();
            return;
        }

        transform.position += step;
    }
    #endregion

    private void Attack()
    {
        Debug.Log(gameObject.name + ": Attack");

        // Runs at the animation's attack-start event. It resolves the hit immediately but defers
        // the damage to LateUpdate.
        Collider2D collider = Physics2D.OverlapCircle(transform.position, _attackRadius, _playerLayer);
        if (collider == null)
        {
            return;
        }

        var playerHealth = collider.GetComponentInParent<HealthSystem>();

        if (playerHealth != null)
        {
            _hitPlayerThisFrame = true;
            _tmpPlayerHealthRef = playerHealth;
        }
    }

    private void LateUpdate()
    {
        if (_hitPlayerThisFrame)
        {
            // Damage is applied only if the guard is still alive at the end of the frame. The
            // stored hit is cleared either way.
            if (healthSystem.IsAlive)
            {
                if(_tmpPlayerHealthRef.DealDamage(_attackDamage, DamageType.Normal))
                {
                    Debug.Log(gameObject.name + ": Player damaged by attack");
                }
            }
            _hitPlayerThisFrame = false;
            _tmpPlayerHealthRef = null;
        }
    }

    #region Animations

    private void PlayAttackAnimation()
    {
        // Plays the attack on track 1, layered over movement on track 0, then queues an empty
        // animation with a 0.2 mix so track 1 fades out afterward.
        _animationState.SetAnimation(1, attackAnimationName, false);
        _animationState.AddEmptyAnimation(1, 0.2f, 0f);
    }

    private void MovementAnimation()
    {
        // Priority order: ready pose while a player is detected, idle at zero speed, walk below
        // chase speed or when no run animation is set, and run otherwise. Example: with a chase
        // speed of 4, speed 2 walks and speed 4 runs.
        string newAnimation = null;
        if(readyAnimationName != "" && DetectPlayer())
        {
            newAnimation = readyAnimationName;
        }
        else if(_currentSpeed <= 0)
        {
            newAnimation = idleAnimationName;
        }
        else if(_currentSpeed < _chaseSpeed || runAnimationName == "")
        {
            newAnimation = walkAnimationName;
        }
        else
        {
            newAnimation = runAnimationName;
        }

        if (!string.IsNullOrEmpty(newAnimation) && newAnimation != _currentMovementAnimation)
        {
            // Entering the ready pose plays the start transition once, then loops the ready pose.
            // Leaving it plays the end transition, then loops the new animation.
            if (newAnimation == readyAnimationName)
            {
                _animationState.SetAnimation(0, startReadyAnimationName, false);
                _animationState.AddAnimation(0, readyAnimationName, true, 0);
            }
            else if (_currentMovementAnimation == readyAnimationName)
            {
                _animationState.SetAnimation(0, endReadyAnimationName, false);
                _animationState.AddAnimation(0, newAnimation, true, 0);
            }
            else
            {
                _animationState.SetAnimation(0, newAnimation, true);
            }
            _currentMovementAnimation = newAnimation;
        }
    }

    private void UpdateLookIK()
    {
        // Aims 2 units out from the guard toward a point 0.7 above the player. It is only called
        // after a successful detection, so Player is set.
        Vector3 lookDirection = (_playerDetector.Player.transform.position + Vector3.up * 0.7f - transform.position).normalized;
        Vector3 localPos = _skeleton.transform.InverseTransformPoint(transform.position + lookDirection * 2);
        // Multiplying by the skeleton scale mirrors the local target when the skeleton is flipped
        // by a negative scale.
        localPos.x *= _skeleton.Skeleton.ScaleX;
        localPos.y *= _skeleton.Skeleton.ScaleY;
        lookIK.SetLocalPositionAndRotation(localPos, lookIK.localRotation);
    }
    #endregion

    #region Animation called methods

    private void OnAnimationAttackStart()
    {
        _isAttacking = true;
        // Sound and hit resolution happen at the exact frame the animation marks as the strike.
        AudioExtension.PlaySoundAtPointRandomized(_attackSounds, _sfxMixerGroup, transform.position);
        Attack();
    }

    private void OnAnimationAttackEnd()
    {
        _isAttacking = false;
    }

    #endregion

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();

        // Draws the chase radius only when chasing is enabled, since the detection distance swaps
        // to it only in that case.
        if (CanChase())
        {
            Gizmos.DrawWireSphere(transform.position, _chaseDetectionDistance);
        }
        Gizmos.DrawWireSphere(transform.position, _attackRadius);

        var offset = new Vector3(0, -0.5f, 0);
        var startPoint = transform.position + offset - new Vector3(_distanceLeft, 0f, 0f);
        var endPoint = transform.position + offset + new Vector3(_distanceRight, 0f, 0f);

        // After Start, the line shows the stored bounds, which stay fixed while the guard moves.
        // Before Start, they are derived from the current position.
        if (_startCalled)
        {
            startPoint.x = _patrolBounds.Item1;
            endPoint.x = _patrolBounds.Item2;
        }

        Gizmos.DrawLine(startPoint, endPoint);
    }
}
