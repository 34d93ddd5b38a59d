/*
 * Provides the shared lifecycle for enemies: Start builds a player detector, subscribes to the
 * health system's death event, sets the first attack cooldown and hooks Spine animation
 * completion. Each frame, Update skips dead enemies and otherwise calls the overridable
 * EnemyUpdate, whose base part counts the attack cooldown down. Death runs OnDeath, then
 * PlayDeathAnimation, and when that animation completes, DeathConfirmation destroys the object.
 * Subclasses react to detection changes and query the cooldown through the protected helpers.
 */
using System.Diagnostics.CodeAnalysis;
using Spine;
using Spine.Unity;
using UnityEngine;

public abstract class EnemyBase : MonoBehaviour
{
    [SerializeField]
    protected string _playerTag = "Player";

    /// <summary>
    /// Set in Start so that editor-time code, such as a derived OnDrawGizmos, can tell whether
    /// runtime-computed values exist yet.
    /// </summary>
    protected bool _startCalled = false;

    [Header("Animations")]
    [SerializeField, SpineAnimation] protected string idleAnimationName;
    [SerializeField, SpineAnimation] protected string deathAnimationName;

    [Header("Visuals")]
    protected SkeletonAnimation _skeleton;
    protected Spine.AnimationState _animationState;

    protected HealthSystem healthSystem;

    [Header("Player detection base")]
    [SerializeField]
    protected bool _facePlayerOnDetect = true;
    [SerializeField]
    protected float _detectionDistance;
    [SerializeField]
    protected LayerMask _playerLayer;
    [SerializeField]
    protected LayerMask _obstaclesLayerMask;
    protected PlayerDetector _playerDetector;

    [Header("Attack base")]
    [SerializeField]
    private float _firstAttackCooldown = -1;
    [SerializeField]
    private float _attackCooldown;
    /// <summary>
    /// Decreases by the frame time every living frame and may go negative; the attack is ready once
    /// it is at or below zero.
    /// </summary>
    private float _attackCurrentCooldown = 0;

    [Header("Mark visuals")]
    [SerializeField]
    private Transform _markPoint;

    protected abstract void OnPlayerDetectedChange(bool newValue);

    /// <summary>
    /// Caches the HealthSystem on first use, so callers get the component even before Start has
    /// run.
    /// </summary>
    public HealthSystem GetHealthSystemSafe()
    {
        if (healthSystem == null)
        {
            healthSystem = GetComponent<HealthSystem>();
        }
        return healthSystem;
    }

    protected virtual void Start()
    {
        StartPlayerDetection();
        StartHealthSystem();

        // Uses the first-attack cooldown when it is non-negative and the regular cooldown
        // otherwise.
        ResetAttack(true);

        _startCalled = true;

        _skeleton = GetComponentInChildren<SkeletonAnimation>();

        if (_skeleton != null)
        {
            _animationState = _skeleton.AnimationState;
            // Complete fires for every finished animation on any track, so the handler filters by
            // the death animation's name.
            _animationState.Complete += OnDeathAnimationHandle;
        }
        else
        {
            Debug.LogWarning("Spine skeleton was not found");
        }
    }

    private void OnDeathAnimationHandle(TrackEntry trackEntry)
    {
        if (trackEntry.Animation.Name == deathAnimationName)
        {
            DeathConfirmation();
        }
    }

    protected void DeathConfirmation()
    {
        Destroy(gameObject);
    }

    private void Update()
    {
        // healthSystem is assigned in Start, and a dead enemy runs no EnemyUpdate logic at all,
        // cooldown included.
        if (healthSystem.IsDead)
        {
            return;
        }

        EnemyUpdate();
    }

    protected virtual void EnemyUpdate()
    {
        UpdateAttack();
    }

    /// <summary>
    /// Without a death animation the object is destroyed at once. Otherwise all tracks are cleared
    /// so nothing overrides it, and OnDeathAnimationHandle destroys the object when it completes.
    /// </summary>
    protected virtual void PlayDeathAnimation()
    {
        if (string.IsNullOrEmpty(deathAnimationName))
        {
            DeathConfirmation();
            return;
        }
        _animationState.ClearTracks();
        _animationState.SetAnimation(0, deathAnimationName, false);
    }

    protected void FaceDirection(bool right = true)
    {
        // Turning 180 degrees about Y flips transform.right, which movement code uses as the
        // facing direction.
        transform.rotation = Quaternion.Euler(0f, right ? 0f : 180f, 0f);
    }

    #region Player Detection

    private void StartPlayerDetection()
    {
        _playerDetector = new PlayerDetector(_playerTag, _detectionDistance,
            gameObject, _obstaclesLayerMask);
        _playerDetector.OnPlayerDetectedChange += OnPlayerDetectedChange;
    }


    protected bool DetectPlayer()
    {
        bool detected = _playerDetector.DetectPlayer();
        if (detected && _facePlayerOnDetect)
        {
            // A non-negative x distance means the player is level with or to the right, so the
            // enemy faces right.
            FaceDirection(_playerDetector.DistanceVector.x >= 0);
        }
        return detected;
    }

    #endregion

    #region HealthSystem
    private void StartHealthSystem()
    {
        GetHealthSystemSafe().OnDeathEvent += OnDeath;
    }

    protected virtual void OnDeath()
    {
        PlayDeathAnimation();

        // Turns off every child 2D collider so the dying body no longer takes part in physics
        // contacts.
        foreach (var collider in GetComponentsInChildren<Collider2D>())
        {
            collider.enabled = false;
        }
    }
    #endregion

    #region Attack
    private void UpdateAttack()
    {
        _attackCurrentCooldown -= Time.deltaTime;
    }

    protected void ResetAttack(bool firstAttack)
    {
        ResetAttack(_firstAttackCooldown >= 0 ? _firstAttackCooldown : _attackCooldown);
    }

    protected void ResetAttack()
    {
        ResetAttack(_attackCooldown);
    }

    /// <summary>
    /// The cooldown is never shortened unless allowDecrease is set. For example, 0.5 remaining and
    /// a cooldown of 2 gives 2, while 3 remaining stays 3.
    /// </summary>
    protected void ResetAttack(float cooldown, bool allowDecrease = false)
    {
        _attackCurrentCooldown = allowDecrease ? cooldown : Mathf.Max(cooldown, _attackCurrentCooldown);
    }

    protected bool IsAttackReady()
    {
        return _attackCurrentCooldown <= 0;
    }
    #endregion

    #region Mark visuals

    public void ClearMark()
    {
        SetMark(null);
    }

    // Clears existing marks if requested, then sets mark to markPrefab when it is not null
    public void SetMark(GameObject markPrefab, bool clearOthers = true)
    {
        if (_markPoint == null)
        {
            Debug.LogWarning(gameObject.name + ": Mark point not set, cannot set mark");
            return;
        }

        if (clearOthers)
        {
            foreach (Transform child in _markPoint)
            {
                // Destroy is deferred to the end of the frame, so the old marks still exist beside
                // the new instance until then.
                Destroy(child.gameObject);
            }
        }

        if (markPrefab != null)
        {
            Instantiate(markPrefab, _markPoint);
        }
    }
    #endregion

    protected virtual void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, _detectionDistance);
    }
}
