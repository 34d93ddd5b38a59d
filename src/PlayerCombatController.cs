/*
 * Runs the player's melee attack, shuriken throw and block from Input System actions, polled each
 * frame in that order. The three share a global cooldown that each action resets, and resetting it
 * also ends any active block; attack and block add their own cooldowns, while throws are limited
 * by a shuriken count. Melee hits are collected every frame between animation start and end
 * callbacks, and each object is damaged once per swing. Hits reported by PlayerHealthSystem start
 * timed invincibility with alpha blinking, and blocked hits clear the global and block cooldowns
 * so the player can act again at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

public class PlayerCombatController : MonoBehaviour
{
    /// <summary>
    /// Sprite alpha outside invincibility, and the visible half of each blink while invincible.
    /// </summary>
    [SerializeField] private float _defaultAlphaRatio = 1.0f;
    [Header("Invincibility on hit")]
    [SerializeField] private float _onHitInvincibilityDuration;
    [SerializeField] private SpriteRenderer _spriteForInvincibilityAlpha;
    [SerializeField] private float _invincibilityAlphaRatio;

    [SerializeField] private float _blinkingCooldown;
    /// <summary>
    /// Seconds until the blink alpha next toggles.
    /// </summary>
    private float _blinkingCurrentCooldown;

    private bool _isDefaultAlphaRatio = true;

    [Header("General")]
    private Animation.AnimationSystem _animationSystem;
    [SerializeField] private Animation.MultiStateMontage _attackMontage;
    [SerializeField] private Animation.MultiStateMontage _blockMontage;
    [SerializeField] private LayerMask _enemyLayer;
    /// <summary>
    /// Shared by attack, shuriken and block; it keeps falling every frame, so any value at or below
    /// zero means ready.
    /// </summary>
    private float _globalCurrentCooldown;
    private PlayerHealthSystem _healthSystem;
    [SerializeField] private AudioMixerGroup _sfxMixerGroup;

    private void Awake()
    {
        _animationSystem = GetComponent<Animation.AnimationSystem>();
    }

    private void Start()
    {
        _healthSystem = GetComponent<PlayerHealthSystem>();
        if (_healthSystem == null)
        {
            Debug.Log("Enemy Archer: Healt system not found");
            return;
        }

        // A received hit starts invincibility; a blocked hit clears both cooldowns below so blocks
        // can chain.
        _healthSystem.OnHitReceived += StartInvincibility;

        _healthSystem.OnHitBlocked += ClearGlobalCooldown;
        _healthSystem.OnHitBlocked += ClearBlockCooldown;
    }

    private void Update()
    {
        // Counted down before the action updates so a cooldown that ends this frame can be used
        // this frame.
        _globalCurrentCooldown -= Time.deltaTime;

        UpdateInvincibilityVisuals();

        // Order matters: with positive global cooldowns, an attack fired this frame makes the
        // shuriken and block checks below fail until it expires.
        UpdateAttack();
        UpdateShuriken();
        UpdateBlock();
    }


    private void ClearGlobalCooldown()
    {
        _globalCurrentCooldown = 0f;
    }

    private void ResetGlobalCooldown(float cooldown)
    {
        // Starting any action cancels a running block, so an attack or throw drops the guard at
        // once.
        _globalCurrentCooldown = cooldown;

        EndBlock();
    }

    public void EnableAllActions()
    {
        _attackAction.action.Enable();
        _shurikenAction.action.Enable();
        _blockAction.action.Enable();
        _shurikenAimAction.action.Enable();
        _toggleFlickStickAction.action.Enable();
    }

    public void DisableAllActions()
    {
        _attackAction.action.Disable();
        _shurikenAction.action.Disable();
        _blockAction.action.Disable();
        _shurikenAimAction.action.Disable();
        _toggleFlickStickAction.action.Disable();
    }

    /// <summary>
    /// Reads and writes only the sprite's alpha, keeping its RGB.
    /// </summary>
    private float InvicibilityAlpha 
    {
        get
        {
            return _spriteForInvincibilityAlpha.color.a;
        }
        set
        {
            var visualColor = _spriteForInvincibilityAlpha.color;
            visualColor.a = value;
            _spriteForInvincibilityAlpha.color = visualColor;
        }
    }

    private void StartInvincibility()
    {
        Debug.Log("Invulnerability on hit triggered");


        _healthSystem.SetInvincibility(true);

        // Zeroed so the next visuals update toggles at once, switching to the invincibility alpha
        // in the first invincible frame.
        _blinkingCurrentCooldown = 0f;


        StartCoroutine(Utils.AfterDelay(_onHitInvincibilityDuration, EndInvincibility));
    }

    private void EndInvincibility()
    {
        _healthSystem.SetInvincibility(false);

        Debug.Log("Invulnerability on hit end");
    }

    private void UpdateInvincibilityVisuals()
    {
        // Blinking example: with _blinkingCooldown 0.1, the alpha switches between the
        // invincibility and default ratios every 0.1 s while invincible.
        if (_healthSystem.IsInvincible)
        {
            // Flickering transparency/alpha
            {
                _blinkingCurrentCooldown -= Time.deltaTime;
                if (_blinkingCurrentCooldown <= 0f)
                {
                    _blinkingCurrentCooldown = _blinkingCooldown;
                    _isDefaultAlphaRatio = !_isDefaultAlphaRatio;
                }
            }
        }
        else
        {
            // Outside invincibility the default alpha is forced back every frame.
            _isDefaultAlphaRatio = true;
        }

        InvicibilityAlpha = _isDefaultAlphaRatio ? _defaultAlphaRatio : _invincibilityAlphaRatio;
    }

    [Header("Attack")]
    [SerializeField] private InputActionReference _attackAction;
    [SerializeField] private int _attackDamage = 1;
    [SerializeField] private Transform _attackPoint;
    [SerializeField] private float _attackRadius;
    [SerializeField] private float _globalAttackCooldown;
    [SerializeField] private float _attackCooldown;
    private float _attackCurrentCooldown;
    private bool _isAttacking = false;
    [SerializeField] private AudioClip[] AttackSounds;

    

    private void UpdateAttack()
    {

        _attackCurrentCooldown -= Time.deltaTime;

        // Between the attack start and end callbacks the overlap test runs every frame, so enemies
        // entering the circle mid-swing are still hit.
        if(_isAttacking)
        {
            Attack();
        }

        var readyToAttack = _globalCurrentCooldown <= 0f && _attackCurrentCooldown <= 0f;
        // triggered is true only in the frame the action fired, so holding the button does not
        // repeat attacks.
        var attackChosen = _attackAction.action.triggered;

        if (readyToAttack && attackChosen)
        {
            ResetGlobalCooldown(_globalAttackCooldown);
            
            _attackCurrentCooldown = _attackCooldown;


            // No damage is dealt here; the montage only starts, and hits come from Attack while
            // _isAttacking is set.
            _animationSystem.PlayMontage(_attackMontage); 
        }
    }

    /// <summary>
    /// Objects already hit in the current swing; cleared when a swing starts.
    /// </summary>
    private HashSet<GameObject> _hits = new HashSet<GameObject>();

    private void OnAnimationAttackStart()
    {
        // A repeated start during a swing is ignored, so the hit set is not cleared and the sound
        // is not replayed.
        if(_isAttacking)
        {
            return;
        }

        _hits.Clear();
        _isAttacking = true;

        AudioExtension.PlaySoundAtPointRandomized(AttackSounds, _sfxMixerGroup, transform.position);
    }

    private void OnAnimationAttackPeak()
    {
    }

    private void OnAnimationAttackEnd()
    {
        _isAttacking = false;
    }

    private void Attack()
    {
        var hits = Physics2D.OverlapCircleAll(_attackPoint.position, _attackRadius, _enemyLayer);
        foreach (var hit in hits)
        {
            //* Gameplay rule: do not hit one enemy multiple times
            if(!_hits.Add(hit.gameObject))
            {
                Debug.Log($"Skipping player attack on '{hit.gameObject.name}', since it was already hit in this attack");
                continue;
            }

            Debug.Log($"Enemy '{hit.gameObject.name}' attacked by the player");


            // The set is keyed by each collider's own GameObject, while damage goes to the
            // EnemyHealthSystem on it or a parent.
            var healthSystem = hit.GetComponentInParent<EnemyHealthSystem>();
            if (healthSystem != null)
            {
                var damageDone = healthSystem.DealDamage(_attackDamage);
                if(damageDone)
                {
                    Debug.Log($"Enemy '{healthSystem.gameObject.name}' damaged by the player's attack");
                }
            }
        }
    }
    
    public event System.Action<int> OnShurikenAmountChange;
    public event System.Action OnShurikensEmptyThrowAttempt;

    private bool UseFlickStickForThrow
    {
        get
        {
            // Read from and toggled on GameManager.Instance, not kept in this component.
            return GameManager.Instance.UseFlickStickForThrow;
        }
    }

    private void ToggleUseFlickStickForThrow()
    {
        GameManager.Instance.UseFlickStickForThrow = !GameManager.Instance.UseFlickStickForThrow;
    }

    [Header("Shuriken")]
    [SerializeField] private InputActionReference _shurikenAction;
    [SerializeField] private GameObject _shurikenPrefab;
    [SerializeField] private Transform _shurikenPoint;
    [SerializeField] private float _shurikenGlobalCooldown;
    [SerializeField] private int _shurikenAmount;
    [SerializeField] private int _shurikenMaxAngle;
    [Space(4)]
    [SerializeField] private Animation.MultiStateMontage shurikenThrowMontage;
    [SerializeField] private AudioClip[] shurikenThrowSounds;

    [SerializeField] private InputActionReference _shurikenAimAction;
    private Vector2 _shurikenAimDirection;
    [SerializeField] private float _shurikenAimDelay;
    private float _shurikenAimCurrentDelay;
    [SerializeField] private SpriteRenderer _shurikenAimVisual;
    [SerializeField] private AnimationCurve _shurikenAimFadeOutAlpha;
    /// <summary>
    /// The flick thresholds form a hysteresis: a throw fires when stick magnitude reaches the
    /// trigger value, and the next one is armed only after it drops to the reset value.
    /// </summary>
    [SerializeField] private float _flickStickTriggerMagnitude = 0.9f;
    [SerializeField] private float _flickStickResetMagnitude = 0.3f;
    private bool _flickedStick = false;

    [SerializeField] private InputActionReference _toggleFlickStickAction;

    public int ShurikenAmount => _shurikenAmount;

    public void AddShuriken(int amount = 1)
    {
        // The amount is added as given, then listeners receive the new total.
        _shurikenAmount += amount;

        OnShurikenAmountChange?.Invoke(_shurikenAmount);
    }

    private void UpdateShuriken()
    {
        if(_toggleFlickStickAction.action.triggered)
        {
            ToggleUseFlickStickForThrow();

            Debug.Log($"Flick stick {UseFlickStickForThrow}");

            // Turning flick stick off restores the aim visual's x scale, which flick mode
            // stretches.
            if (!UseFlickStickForThrow)
            {
                var scale = _shurikenAimVisual.transform.localScale;
                scale.x = 1f;
                _shurikenAimVisual.transform.localScale = scale;
            }
        }

        // Aim is updated every frame before the throw check; it returns true only in the frame a
        // flick fires.
        var isAiming = UpdateShurikenAim();

        var isThrowing = _shurikenAction.action.triggered;
        var showThrow = isThrowing || isAiming;


        var device = _shurikenAction.action.activeControl?.device;
        // Mouse aim is used only when the throw action's active control is a keyboard or mouse;
        // with no active control the stick direction is used.
        var mouseAim = device is Keyboard || device is Mouse;


        if (_globalCurrentCooldown <= 0f && showThrow)
        {
            // An empty throw raises the event and spends no cooldown.
            if (_shurikenAmount == 0)
            {
                OnShurikensEmptyThrowAttempt?.Invoke();
                return;
            }

            ResetGlobalCooldown(_shurikenGlobalCooldown);

            
            // The count drops before the throw; ThrowShuriken then reports the new total.
            _shurikenAmount--;

            var shurikenDirection = GetShurikenDirection(mouseAim);
            ThrowShuriken(shurikenDirection);
        }
    }

    private bool UpdateShurikenAim()
    {
        _shurikenAimCurrentDelay -= Time.deltaTime;

        var aimInput = _shurikenAimAction.action.ReadValue<Vector2>();

        // Input above this small deadzone refreshes the aim and the delay; after release, the last
        // direction is kept until the delay runs out.
        if(aimInput.magnitude > 0.01f)
        {
            _shurikenAimCurrentDelay = _shurikenAimDelay;

            _shurikenAimDirection = aimInput.normalized;

            _shurikenAimVisual.gameObject.SetActive(true);
        }
        else if(_shurikenAimCurrentDelay <= 0f)
        {
            _shurikenAimDirection = Vector2.zero;

            _shurikenAimVisual.gameObject.SetActive(false);
        }

        // Fade example: with _shurikenAimDelay 0.5 and 0.25 s left, the curve is sampled at 0.5
        // and alpha is 1 minus that value; fresh input samples it at 0.
        var t = _shurikenAimFadeOutAlpha.Evaluate(1f - _shurikenAimCurrentDelay / _shurikenAimDelay);

        _shurikenAimVisual.color = new Color(1f, 1f, 1f, 1f - t);


        _shurikenAimVisual.transform.right = _shurikenAimDirection;


        if (UseFlickStickForThrow)
        {
            // Scale example: reset 0.3, trigger 0.9 and magnitude 0.6 give an inverse lerp of 0.5,
            // so x scale 1.0; the range runs from 0.5 to 1.5.
            var inverseLerped = Mathf.InverseLerp(_flickStickResetMagnitude, _flickStickTriggerMagnitude, aimInput.magnitude);
            var scale = _shurikenAimVisual.transform.localScale;
            scale.x = 0.5f + inverseLerped;
            _shurikenAimVisual.transform.localScale = scale;

            // Rising edge: the first frame at trigger magnitude throws and latches, skipping the
            // hiding below for that frame.
            if(!_flickedStick && aimInput.magnitude >= _flickStickTriggerMagnitude)
            {
                _flickedStick = true;
                return true;
            }
            else if(_flickedStick && aimInput.magnitude <= _flickStickResetMagnitude)
            {
                _flickedStick = false;
            }

            // While latched or near the centre, the visual is hidden and the delay zeroed so the
            // fade ends at once.
            if(_flickedStick || aimInput.magnitude <= _flickStickResetMagnitude)
            {
                _shurikenAimVisual.gameObject.SetActive(false);
                _shurikenAimCurrentDelay = 0f;
            }
        }

        return false;
    }

    private Vector2 GetShurikenDirection(bool mouseAim)
    {
        if (mouseAim)
        {
            Vector2 mousePos = Mouse.current.position.ReadValue();

            var mouseWorldPoint = Camera.main.ScreenToWorldPoint(mousePos);

            // Unnormalized vector from the throw point to the mouse in world space; ThrowShuriken
            // clamps it afterwards.
            return (Vector2)mouseWorldPoint - (Vector2)_shurikenPoint.position;
        }
        else
        {
            if(_shurikenAimDirection == Vector2.zero)
            {
                // With no recent stick aim, throws straight along the clamp axis, the -right axis
                // of the throw point.
                return -_shurikenPoint.right;
            }
            else
            {
                return _shurikenAimDirection;
            }
        }
    }

    private void ThrowShuriken(Vector2 direction)
    {
        var shuriken = Instantiate(_shurikenPrefab, _shurikenPoint.position, Quaternion.identity);
        var shurikenController = shuriken.GetComponent<ShurikenController>();
        if(shurikenController != null)
        {
            // The direction is limited to _shurikenMaxAngle around the throw point's -right axis
            // before the shuriken is aimed.
            var clampedDirection = Utils.ClampDirectionByAngle(direction, -_shurikenPoint.right, _shurikenMaxAngle);

            shurikenController.SetDirection(clampedDirection);
            _animationSystem.PlayMontage(shurikenThrowMontage);
            AudioExtension.PlaySoundAtPointRandomized(shurikenThrowSounds, _sfxMixerGroup, transform.position);
        }


        // Fires even when the prefab has no ShurikenController, since the count has already
        // dropped.
        OnShurikenAmountChange?.Invoke(_shurikenAmount);
    }

    [Header("Block")]
    [SerializeField] private InputActionReference _blockAction;
    [SerializeField] private float _blockDuration;
    [SerializeField] private float _globalBlockCooldown;
    [SerializeField] private float _blockCooldown;
    private float _blockCurrentCooldown;
    /// <summary>
    /// Pending EndBlock timer; a new block stops it so an older timer cannot end the new block
    /// early.
    /// </summary>
    private Coroutine _blockCoroutine;

    // Gameplay related: after one blocking one shot, player can chain block
    private void ClearBlockCooldown()
    {
        _blockCurrentCooldown = 0f;
    }

    private void UpdateBlock()
    {
        _blockCurrentCooldown -= Time.deltaTime;

        var cooldownPassed = _globalCurrentCooldown <= 0f && _blockCurrentCooldown <= 0f;
        var blockTriggered = _blockAction.action.triggered;

        if (cooldownPassed && blockTriggered)
        {
            // ResetGlobalCooldown calls EndBlock, so it must run before Block sets blocking again.
            ResetGlobalCooldown(_globalBlockCooldown);
            
            _blockCurrentCooldown = _blockCooldown;

            Block();
        }
    }

    private void Block()
    {
        Debug.Log("Block");

        _animationSystem.PlayMontage(_blockMontage);

        _healthSystem.SetBlocking(true);


        if(_blockCoroutine != null)
        {
            StopCoroutine(_blockCoroutine);
        }

        // Blocking lasts _blockDuration seconds unless another action ends it first.
        _blockCoroutine = StartCoroutine(Utils.AfterDelay(_blockDuration, EndBlock));
    }

    private void EndBlock()
    {
        _healthSystem.SetBlocking(false);

        Debug.Log("Block end");
    }



    private void OnDrawGizmos()
    {
        // Draws the melee circle and a small marker at the throw point.
        Gizmos.DrawWireSphere(_attackPoint.position, _attackRadius);
        Gizmos.DrawWireSphere(_shurikenPoint.position, 0.1f);
    }
}
