/*
 * Defines a ranged musketeer that, when the ranged base calls Attack, runs a coroutine showing
 * three converging lock-on lines over the shooting delay and then fires a single raycast shot. The
 * shot length is cut at the first obstacle, and only a player inside that length is damaged. Track
 * 0 shows aim or idle according to aiming changes. Firing plays shoot and reload on track 1 and
 * blocks track 0 changes until reload completes. On death, the pending shot is cancelled and the
 * lines are hidden.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Spine;
using Spine.Unity;
using UnityEngine;

[SuppressMessage("CodeQuality", "IDE0051:Remove unused private members", Justification = "Unity event functions")]
class EnemyMusketeerController : EnemyRangedBase
{
    [SerializeField]
    private AudioClip[] _lockOnSounds;

    [SerializeField]
    private AudioClip[] _reloadSounds;

    [SerializeField]
    private bool _isBlockableShot = true;
    [Header("Musket")]
    [SerializeField]
    private float _gunShootingDelay;
    [SerializeField]
    private float _attackingAimAngleSpeed;
    /// <summary>
    /// The minimum ray length; a larger detection distance wins.
    /// </summary>
    private const float DEFAULT_MAX_SHOT_DISTANCE = 50f;
    [SerializeField]
    private GameObject fireVfx;
    [SerializeField]
    private GameObject musketTrailVfx;

    [Header("Animations")]
    [SerializeField, SpineAnimation()]
    private string aimAnimationName;
    [SerializeField, SpineAnimation()]
    private string shootAnimationName;
    [SerializeField, SpineAnimation()]
    private string reloadAnimationName;
    [SerializeField, SpineEvent()]
    private string reloadEvent;
    /// <summary>
    /// Cleared when firing and set again when reload completes, so aim changes do not replace track
    /// 0 mid-reload.
    /// </summary>
    private bool _canChangeAimingAnimation = true;

    [Header("Musket lock-on visuals")]
    [SerializeField]
    private float _lockOnLinesDistance = 1f;
    [SerializeField]
    private Gradient _lockOnLinesGradient;
    /// <summary>
    /// Index 0 is the centre line and 1 and 2 are its upper and lower side lines.
    /// </summary>
    private LineRenderer[] _lockOnLineRenderers = new LineRenderer[3];

    protected override void Start()
    {
        // Runs first, because base Start assigns _animationState, which is subscribed to below.
        base.Start();

        _attackingAimAngleSpeedInternal = _attackingAimAngleSpeed;

        CreateLockOnLineRenderers();

        _animationState.Complete += HandleAnimationComplete;
        OnAimingChanged += AimingChanged;
        _animationState.Event += HandleAnimationEvent;
    }

    protected override void OnDeath()
    {
        base.OnDeath();

        // Cancels a lock-on in progress so a dead musketeer never fires. The lines are hidden here
        // because the coroutine's own disable step will not run.
        StopAllCoroutines();

        DisableLockOnLines();
    }

    private void AimingChanged(bool aiming)
    {
        if (_canChangeAimingAnimation)
            _animationState.SetAnimation(0, aiming ? aimAnimationName : idleAnimationName, true);
    }

    private void HandleAnimationEvent(TrackEntry trackEntry, Spine.Event e)
    {
        if (e.Data.Name == reloadEvent)
            PlayReloadAudio();
    }

    protected void PlayLockOnAudio()
    {
        AudioExtension.PlaySoundAtPointRandomized(_lockOnSounds, _sfxMixerGroup, transform.position);
    }

    protected void PlayReloadAudio()
    {
        AudioExtension.PlaySoundAtPointRandomized(_reloadSounds, _sfxMixerGroup, transform.position);
    }

    protected override void Attack()
    {
        StartCoroutine(GunAttackCoroutine());
    }

    private void GetGunAttackRaycast(out Vector2 source, out Vector2 direction, out float distance)
    {
        source = _aimSourcePoint.position;
        direction = _aimDirection;
        // Example: a detection distance of 30 gives 50, and 70 gives 70. An obstacle hit at 12
        // shortens the distance to 12.
        distance = Mathf.Max(DEFAULT_MAX_SHOT_DISTANCE, _detectionDistance);

        RaycastHit2D aimRay = Physics2D.Raycast(source, direction, distance, _obstaclesLayerMask);
        if (aimRay)
        {
            distance = aimRay.distance;
        }
    }

    private void Shoot()
    {
        GetGunAttackRaycast(out var source, out var direction, out var distance);

        // Searching only up to the obstacle distance means cover between the musket and the player
        // blocks the shot.
        RaycastHit2D attackRay = Physics2D.Raycast(source, direction, distance, _playerLayer);
        bool hitPlayer = false;
        if (attackRay.collider != null)
        {
            HealthSystem playerHealth = attackRay.collider.GetComponentInParent<HealthSystem>();
            if (playerHealth != null)
            {
                // Unblockable shots are sent as UnblockableDodgeable damage, which a dash dodges.
                hitPlayer = playerHealth.DealDamage(1, _isBlockableShot ? DamageType.Normal : DamageType.UnblockableDodgeable);
            }
        }

        Particles.CreateOneShotParticles(fireVfx, _aimSourcePoint.position, Quaternion.identity);
        PlayAttackAudio();
        ShootAnimation();
        // The trail ends at the player when damage was dealt. Otherwise it runs to the obstacle or
        // the full ray length.
        TrailVfx(_aimSourcePoint.position, attackRay.collider != null && hitPlayer ? attackRay.point : source + direction * distance);
    }

    private void TrailVfx(Vector3 start, Vector3 end)
    {
        // The trail endpoints are written into the VFX graph through the callback.
        Particles.CreateOneShotVfxGraph(musketTrailVfx, start, Quaternion.identity, null,
            vfx =>
            {
                vfx.SetVector3("startPosition", start);
                vfx.SetVector3("endPosition", end);
            }
        );
    }

    private void ShootAnimation()
    {
        // Shoot and then reload play on track 1, followed by an empty animation that releases the
        // track.
        _canChangeAimingAnimation = false;
        _animationState.SetAnimation(1, shootAnimationName, false);
        _animationState.AddAnimation(1, reloadAnimationName, false, 0f);
        _animationState.AddEmptyAnimation(1, 0f, 0f);
    }

    private void HandleAnimationComplete(TrackEntry trackEntry)
    {
        if(trackEntry.Animation.Name == reloadAnimationName)
        {
            _canChangeAimingAnimation = true;
            // Reapplies the current aiming state, which may have changed during the reload while
            // track 0 updates were blocked.
            AimingChanged(isAiming);
        }
    }

    private IEnumerator GunAttackCoroutine()
    {
        _isAttacking = true;
        PlayLockOnAudio();

        EnableLockOnLines();
        // Progress runs from 0 toward 1 using frame time; for example, a delay of 1 gives 0.5
        // halfway. A delay of zero or less skips the lock-on and fires immediately.
        for (float timer = 0; timer < _gunShootingDelay; timer += Time.deltaTime)
        {
            UpdateLockOnLines(timer / _gunShootingDelay);
            yield return null;
        }
        DisableLockOnLines();

        Shoot();
        _isAttacking = false;
    }

    #region LockOnLines
    private void CreateLockOnLineRenderers()
    {
        for (int i = 0; i < _lockOnLineRenderers.Length; i++)
        {
            var lineObject = new GameObject(string.Format("LockOnLine_{0}", i));
            // Parenting without keeping the world position, together with local-space points,
            // makes the lines follow the aim source's position and rotation.
            lineObject.transform.SetParent(_aimSourcePoint, false);
            var lineRenderer = lineObject.AddComponent<LineRenderer>();
            lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
            lineRenderer.widthMultiplier = 0.05f;
            lineRenderer.positionCount = 2;
            lineRenderer.useWorldSpace = false;
            _lockOnLineRenderers[i] = lineRenderer;

            lineRenderer.enabled = false;
        }
    }

    private void EnableLockOnLines()
    {
        foreach(var lineRenderer in _lockOnLineRenderers)
        {
            lineRenderer.enabled = true;
        }
    }

    private void DisableLockOnLines()
    {
        foreach (var lineRenderer in _lockOnLineRenderers)
        {
            lineRenderer.enabled = false;
        }
    }

    private void UpdateLockOnLines(float progress)
    {
        GetGunAttackRaycast(out var source, out var direction, out var distance);
        // Lines are drawn toward negative local x, so the ray length is negated.
        distance = -distance;

        // The side lines close in from _lockOnLinesDistance to the centre. For example, 1 at
        // progress 0 becomes 0.5 at progress 0.5 and 0 when the shot fires.
        float distanceToCenter = Mathf.Lerp(_lockOnLinesDistance, 0f, progress);

        foreach(var lineRenderer in _lockOnLineRenderers)
        {
            lineRenderer.startColor = lineRenderer.endColor = _lockOnLinesGradient.Evaluate(progress);
        }

        _lockOnLineRenderers[0].SetPosition(0, new Vector3(0, 0f, 0));
        _lockOnLineRenderers[0].SetPosition(1, new Vector3(distance, 0f, 0));

        _lockOnLineRenderers[1].SetPosition(0, new Vector3(0, distanceToCenter, 0));
        _lockOnLineRenderers[1].SetPosition(1, new Vector3(distance, distanceToCenter, 0f));

        _lockOnLineRenderers[2].SetPosition(0, new Vector3(0, -distanceToCenter, 0));
        _lockOnLineRenderers[2].SetPosition(1, new Vector3(distance, -distanceToCenter, 0f));
    }
    #endregion
}
