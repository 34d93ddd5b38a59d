/*
 * Drives a 2D platformer character through a swappable move state each frame. Update first casts
 * rays around the capsule collider against the "Platforms" layer and sorts the contact into floor,
 * wall or ceiling, switching or updating currentMoveState to match. It then reads move input,
 * ticks the current state, and writes the sum of movementVelocity and gravitationalVelocity to the
 * Rigidbody2D. Each state is built with a reference to this component and with the state it
 * replaces. Start wires static state-entry events to animator triggers and sounds, and OnDestroy
 * clears the sound-bearing events. Animator flags and the visuals transform are synced after every
 * tick.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Start must run before the first Update, because it assigns rb, hp and the initial
/// currentMoveState that Update uses directly.
/// </summary>
public class PlayerMovementController : MonoBehaviour
{
    // Version experimentations
    [Header("Version Toggles")]
    public bool preventSingleWallClimb = true;
    /// <summary>
    /// Gates the predictedOnWall check at the end of CastRaysAndUpdateState.
    /// </summary>
    public bool calculatePredictiveWallJump = true;
    public bool allowDynamicWallJumpAlways = true;
    /// <summary>
    /// Gates the downward look-ahead ray that keeps a grounded player on a descending slope instead
    /// of ungrounding them.
    /// </summary>
    public bool predictFloorSlideAtHighMomentum = true;

    // Parameters

    [Header("Running")]

    public float baseMoveSpeed = 5.0f;
    /// <summary>
    /// Caps the stepped speed-up in HandleMovespeedUpdateFreemove. Speeds above it are not cut off;
    /// they decay exponentially toward it.
    /// </summary>
    public float maxRunSpeed = 15.0f;
    /// <summary>
    /// Added once per runSpeedAmpDelay seconds of uninterrupted running. With the defaults, speed
    /// goes from 5 to 10 after 1.5 s and to 15 after 3 s.
    /// </summary>
    public float runSpeedAmp = 5.0f;
    public float runSpeedAmpDelay = 1.5f;
    /// <summary>
    /// Multiplier applied on reversing direction, floored at baseMoveSpeed. For example, 15 becomes
    /// 7.5 and 8 becomes 5.
    /// </summary>
    public float speedLossOnTurnAroundFactor = 0.5f;
    /// <summary>
    /// Run speed lost per second while no direction is held, never going below baseMoveSpeed.
    /// </summary>
    public float momentumDecayFactor = 5.0f;
    /// <summary>
    /// Fraction of speed kept per second while above maxRunSpeed. Start turns it into
    /// momentumClampScaledFactor.
    /// </summary>
    public float momentumClampFactor = 0.7f;
    public float runningPushDownCoef = 0.1f;
    public float floorJumpSpeedBoostAmount = 0.25f;

    // Movement -> Wall Movement

    [Header("Wall Sliding")]

    public float wallSlideSpeedMin = 0.5f;
    public float wallSlideSpeedMax = 7.0f;
    public float wallSlideSpeedAcel = 1.25f;
    public float wallSlideExitDelay = 0.1f;
    public float wallSlidePredictionTimeFrame = 0.1f;    // Can reinterpret to be time frame where we care about slamming into angled walls
    /// <summary>
    /// Extra reach added to the wall distances in the predictive wall check.
    /// </summary>
    public float wallSlidePredictionMaxDist = 0.1f;
    public float wallJumpSpeedBoostAmount = 1.0f;
    public float wallJumpSpeedDecayFactor = 8.0f;
    

    // Movement -> Regular Jumping

    [Header("Jumping")]

    public float jumpStrength = 8.0f;
    public float maxJumpDuration = 0.5f;
    public float minJumpDuration = 0.1f;
    public float airControlCoef = 0.8f;
    public float coyoteTimeDuration = 0.15f;
    public float jumpBufferTimeWindow = 0.35f;
    public float jumpHorizontalStart = 0.4f;
    public float wallTouchJumpDecrease = 0.3f;
    
    // Movement -> Jump -> Return Bonus

    public float returnToWallMoveReduce = 0.3f;
    public float returnToWallJumpReduce = 0.8f;

    // Wall Jumps

    public float forcedJumpAwayDuration = 0.1f;
    public float sameDirectionWallJumpCooldown = 0.1f;

    // Exit Helpers

    public float wallJumpExitDelayOnWrongInput = 0.1f;
    public float wallSlideExitDelayInJump = 0.05f;
    

    [Header("Falling")]

    public float gravitationalForce = 10.0f;
    public float fastFallFactor = 2.0f;
    public float initialFallCoef = 0.6f;
    public float fallDurationInfluence = 1.25f;
    public float maxFallSpeedFactor = 2.0f;

    public float analogDownInputThreshold = 0.15f;
    

    [Header("Dashing")]

    public float dashStrength = 10.0f;
    public float dashDuration = 1.0f;
    public float dashCooldown = 1.5f;

    public float dashMomentumGain = 4.0f;
    public float dashJumpMomentumGain = 2.0f;
    public float dashStrengthCurrentMomentumFactor = 0.5f;
    public float upwardsDashJumpFactor = 2.0f;
    public float dashJumpCoyoteTime = 0.1f;
    

    [Header("FloorSliding")]

    public float floorSlideSpeedAmpCoef = 4.0f;
    public float floorSlideExitDelay = 0.1f;
    public float floorSlideStopFactor = 1.0f;
    public float floorSlideFastStopFactor = 2.0f;
    public float floorSlideMaxMomentum = 20.0f;
    public float floorSlideStartMomentum = 3.0f;    // Prevents "sometimes" floor slide when running through a low hole
    public float floorSlidePreviousNormalLongevity = 0.15f;
    public float floorSlideJumpStrength = 6.0f;
    public float floorSlideSlopeExponent = 2.0f;
    public float floorSlidePushDownCoef = 0.1f;
    public float floorSlideFastFallBufferWindow = 0.05f;

    [Header("MoveActionAngles")]
    public float maxRunAngle = 40.0f;
    public float maxWallSlideAngle = 95.0f;

    // Player actions
    [Header("PlayerActions")]
    public InputActionReference moveAction;
    public InputActionReference jumpAction;
    public InputActionReference dashAction;

    // Player components
    [Header("PlayerComponents")]
    public SpriteRenderer playerSprite;


    // Runtime variables

    [Header("RunInfo")]
    [DisplayOnly]
    public float currentRunSpeed;
    [DisplayOnly]
    public float currentRunTime;
    [DisplayOnly]
    public float currentRunDirection;
    [DisplayOnly]
    public bool switchedRunDirection = false;
    [DisplayOnly]
    public float lastNonZeroRunDirection = 1.0f;

    [DisplayOnly]
    public float currentWallJumpCooldown = 0.0f;
    [DisplayOnly]
    public float lastWallJumpDirection;
    

    [Header("RuntimeCollisions")]
    [DisplayOnly]
    public float collisionAngle = 0.0f;

    [DisplayOnly]
    public bool grounded = false;
    
    [DisplayOnly]
    public bool onWall = false;

    [DisplayOnly]
    public float onWallDirFromWall = 0.0f;

    [DisplayOnly]
    public bool touchesWall = false;

    /// <summary>
    /// 1 for a touch on the left short ray and -1 for one on the right, matching the sign
    /// convention of onWallDirFromWall.
    /// </summary>
    [DisplayOnly]
    public float touchesWallDirFromWall = 0.0f;

    [DisplayOnly]
    public bool predictedOnWall = false;
    

    /// <summary>
    /// Equals ln(1 / momentumClampFactor). With 0.7 this is about 0.357, so exp(-0.357 t) = 0.7^t
    /// of the speed remains after t seconds.
    /// </summary>
    private float momentumClampScaledFactor;
    private Rigidbody2D rb;


    // INTERNAL WORKINGS:

    [Header("General Movement")]
    [DisplayOnly]
    public float currentDashCooldown;
    [DisplayOnly]
    public bool dashReady;

    [DisplayOnly]
    public Vector2 currentVelocity;
    [DisplayOnly]
    public Vector2 currentInput;
    [DisplayOnly]
    public Vector2 desiredInput;

    private HealthSystem hp;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    [DisplayOnly]
    private string currentMoveStateName = "";
    public IMoveState currentMoveState;

    [Header("RuntimeVelocities")]
    public Vector2 movementVelocity;
    public Vector2 gravitationalVelocity;


    [Header("RaycastVars")]
    
    [SerializeField]
    private CapsuleCollider2D playerCollider;

    [SerializeField]
    private float raycastHitEps = 0.01f;

    [SerializeField]
    private Transform _visualsRoot;

    [SerializeField]
    private Transform physicsRoot;

    [SerializeField]
    private AnimationCurve slideVisualOffset;
    /// <summary>
    /// Captured in Awake before any slide offset moves the visuals, so the non-slide branch in
    /// Update can restore it.
    /// </summary>
    private float _defaultVisualHeight;

    /// <summary>
    /// Debug record of one ray for Debug.DrawLine. Red means the ray missed, blue means it hit, and
    /// green means it hit within eps of its own origin, that is, in contact.
    /// </summary>
    private class LineInfo
    {
        private Vector2 origin;
        private Vector2 direction;
        private float distance;
        private bool hit;
        private Vector2 hitPoint;
        public Color color;

        public LineInfo(Vector2 orig, Vector2 dir, float dist)
        {
            origin = orig;
            direction = dir;
            distance = dist;
            hit = false;
            hitPoint = Vector2.zero;
            color = Color.red;
        }

        public LineInfo(Vector2 orig, Vector2 dir, float dist, Vector2 hitp, float eps)
        {
            origin = orig;
            direction = dir;
            distance = dist;
            hit = true;
            hitPoint = hitp;
            color = Color.blue;
            if (Vector2.Distance(orig, hitp) < eps)
                color = Color.green;
        }

        public static LineInfo MakeLineInfo(Vector2 orig, Vector2 dir, float dist, RaycastHit2D rayInfo, float eps)
        {
            // RaycastHit2D converts to true only when a collider was hit.
            if (rayInfo)
                return new LineInfo(orig, dir, dist, rayInfo.point, eps);
            return new LineInfo(orig, dir, dist);
        }

        public Vector3 StartPoint
        {
            get { return origin; }
        }

        public Vector3 EndPoint
        {
            // A hit ray is drawn up to its hit point, and a miss is drawn at full length.
            get { return hit ? hitPoint : origin + distance * direction; }
        }
    }


    [Header("Audio")]
    [SerializeField] private PseudoRandomAudioPlayer footstepSoundPlayer;

    [SerializeField] private UnityEngine.Audio.AudioMixerGroup _sfxMixerGroup;
    [SerializeField] private AudioClip _dashSound;
    [SerializeField] private AudioClip _jumpSound;
    [SerializeField] private AudioClip _wallSlideSound;


    private void Awake()
    {
        _animator = GetComponent<Animator>();

        _defaultVisualHeight = _visualsRoot.localPosition.y;
    }

    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponentInChildren<Rigidbody2D>();
        hp = GetComponentInChildren<HealthSystem>();
        hp.OnHitReceived += () =>
        {
            // A hit keeps 75% of run speed, floored at base. For example, 12 becomes 9 and 6
            // becomes 5.
            currentRunSpeed = Mathf.Max(baseMoveSpeed, currentRunSpeed * 0.75f);
        };

        // The player starts airborne, so the first floor contact in CastRaysAndUpdateState moves
        // them into RunningState.
        currentMoveState = new FallingState(this, new DummyState(), false);

        currentVelocity = Vector2.zero;

        currentRunSpeed = baseMoveSpeed;
        currentRunTime = 0.0f;
        currentRunDirection = 0.0f;

        currentDashCooldown = 0.0f;
        dashReady = true;

        // Computed once here, so later Inspector edits to momentumClampFactor do not take effect
        // until the next Start.
        momentumClampScaledFactor = Mathf.Log(1 / momentumClampFactor);

        LinkSounds();

        // JumpingState.OnStateEntryEvent gets two listeners, this trigger and the jump sound in
        // LinkSounds. ClearEventListeners in UnlinkSounds removes both.
        JumpingState.OnStateEntryEvent += () => {
            _animator.SetTrigger("jump");
                };

        hp.OnDeathEvent += () => {
            _animator.SetTrigger("death");
        };
    }

    /// <summary>
    /// Every transition runs the old state's OnExit before the new state's OnEnter. The previous
    /// surface normal is logged when the outgoing state implements ICarriesNormal.
    /// </summary>
    public void SwitchToState(IMoveState newState)
    {
        string logmsg = $"Switching to state {newState}";
        // Debug logging for normal angles
        if (currentMoveState is ICarriesNormal)
        {
            Vector2 prevNormal = (currentMoveState as ICarriesNormal).GetNormal();
            float angle = Vector2.SignedAngle(Vector2.up, prevNormal);
            logmsg += "\n" + $"Previous surface normal was {prevNormal} at angle {angle}";
        }
        Debug.Log(logmsg);

        currentMoveState.OnExit(); 
        currentMoveState = newState;
        currentMoveState.OnEnter();
    }

    private void LinkSounds(){
        DashingState.OnStateEntryEvent += () => {
            _dashSound.PlaySoundAtPointRandomized(_sfxMixerGroup, transform.position);
        };

        JumpingState.OnStateEntryEvent += () => {
            _jumpSound.PlaySoundAtPointRandomized(_sfxMixerGroup, transform.position);
        };

        WallSlidingState.OnStateEntryEvent += () => {
            _wallSlideSound.PlaySoundAtPointRandomized(_sfxMixerGroup, transform.position);
        };
    }

    private void UnlinkSounds(){
        DashingState.ClearEventListeners();
        JumpingState.ClearEventListeners();
        WallSlidingState.ClearEventListeners();
    }

    public void EnableAllActions(){
        moveAction.action.Enable();
        jumpAction.action.Enable();
        dashAction.action.Enable();
    }

    public void DisableAllActions(){
        moveAction.action.Disable();
        jumpAction.action.Disable();
        dashAction.action.Disable();
    }

    public void OnDestroy(){
        UnlinkSounds();
    }

    public void OnFootstep(){
        footstepSoundPlayer.PlayOneShot();
    }

    /// <summary>
    /// The cooldown can hit exactly 0.0 because Update clamps it with Mathf.Max rather than letting
    /// it go negative.
    /// </summary>
    public bool CanDash()
    {
        return dashReady && currentDashCooldown == 0.0f;
    }

    /// <summary>
    /// Shared run-speed bookkeeping; this class never calls it itself. The ref flag is consumed by
    /// the first run start after it is set, which keeps speed, and it is cleared so the caller sees
    /// that it was used. Without the flag, a start opposite lastNonZeroRunDirection pays the
    /// turn-around penalty. Reversing mid-run pays it too, while stopping does not but lets speed
    /// decay.
    /// </summary>
    public void HandleMovespeedUpdateFreemove(Vector2 input, ref bool keepMomentumOnMoveStart, bool canSpeedUp)
    {
        switchedRunDirection = false;
        float currFrameMoveDirection = Utils.GetMoveDirection(input.x);
        if (currentRunDirection != currFrameMoveDirection)      // Implies that we have switched directions
        {
            switchedRunDirection = true;
            if (currentRunDirection == 0.0f)    // Implies this is the start of a run
            {
                if (keepMomentumOnMoveStart)    // Propogate this flag from airborne or dashing
                {
                    keepMomentumOnMoveStart = false;
                }
                // Turn around personally penalised on resumed movement too
                else if (currFrameMoveDirection != lastNonZeroRunDirection){
                    currentRunSpeed = Mathf.Max(baseMoveSpeed, currentRunSpeed * speedLossOnTurnAroundFactor);
                }
            }
            else if (currFrameMoveDirection != 0.0f)
            {
                currentRunSpeed = Mathf.Max(baseMoveSpeed, currentRunSpeed * speedLossOnTurnAroundFactor);
            }
            currentRunDirection = currFrameMoveDirection;
            // Any direction change, including a stop, restarts the speed-up timer.
            currentRunTime = 0.0f;
        }

        if (currFrameMoveDirection != 0.0f)
        {
            FaceDirection(currFrameMoveDirection > 0.0f);
            lastNonZeroRunDirection = currFrameMoveDirection;
        }

        if (currentRunDirection == 0.0f)
        {
            // From 15 at 5 per second, speed returns to base 5 after 2 seconds of no input.
            currentRunSpeed = Mathf.Max(currentRunSpeed - Time.deltaTime * momentumDecayFactor, baseMoveSpeed);
        }

        if (currentRunDirection != 0.0f && canSpeedUp)
        {
            // When canSpeedUp is false the timer pauses rather than resets.
            currentRunTime += Time.deltaTime;
        }

        // The timer resets before adding, so a long frame grants at most one step. A 12 speed with
        // amp 5 is capped to 15.
        if (currentRunTime > runSpeedAmpDelay && currentRunSpeed < maxRunSpeed)
        {
            currentRunTime = 0.0f;      // Prevent possibility of miltiple increments in time
            currentRunSpeed = Mathf.Min(currentRunSpeed + runSpeedAmp, maxRunSpeed);
        }

        // Speed above the cap decays smoothly toward it. At 0.7 per second, 20 becomes 14 after
        // one second but is held at 15.
        if (currentRunSpeed > maxRunSpeed)
            currentRunSpeed = Mathf.Max(maxRunSpeed, currentRunSpeed * Mathf.Exp(-momentumClampScaledFactor * Time.deltaTime));
    }

    private void ColorUpdate()
    {
        // Only ever sets dashReadyColor; other tints go through the public UpdateColor.
        if (CanDash() && !(currentMoveState is FloorSlidingState))
            UpdateColor(dashReadyColor);
    }

    public Color dashReadyColor;
    public Color dashChargingColor;
    public Color slidingColor;

    /// <summary>
    /// Treats a hit as contact only within raycastHitEps of the ray origin. Callers test the hit
    /// itself first, since a missed ray's distance carries no position.
    /// </summary>
    bool rayCollision(RaycastHit2D info){
        return info.distance < raycastHitEps;
    }

    void CastRaysAndUpdateState()
    {
        touchesWall = false;
        Vector2 playerPos = new Vector2(playerCollider.transform.position.x, playerCollider.transform.position.y);
        // Half the scaled capsule height, so bottomCenter and topCenter are the capsule's lowest
        // and highest points on its centre line.
        Vector2 vertDisplacement = playerCollider.transform.localScale.y * playerCollider.size.y / 2.0f * Vector2.up;
        Vector2 bottomCenter = playerPos - vertDisplacement;
        Vector2 topCenter = playerPos + vertDisplacement;
        float horzHalfDist = playerCollider.transform.localScale.x * playerCollider.size.x / 2.0f;
        // Corner rays start at the centre line and reach 0.5 past the side, so a wall flush with
        // the side is hit at exactly horzHalfDist.
        float longHorzHalfDist = horzHalfDist + 0.5f;
        Vector2 leftCenter = playerPos + Vector2.left * horzHalfDist;
        Vector2 rightCenter = playerPos + Vector2.right * horzHalfDist;
        int layerMask = LayerMask.GetMask("Platforms");

        LineInfo[] rays = new LineInfo[8];

        // Bottom edge horizontal + floor ray
        RaycastHit2D hitLeft = Physics2D.Raycast(bottomCenter, Vector2.left, longHorzHalfDist, layerMask);
        RaycastHit2D hitFloor = Physics2D.Raycast(bottomCenter, Vector2.down, 0.5f, layerMask);
        RaycastHit2D hitRight = Physics2D.Raycast(bottomCenter, Vector2.right, longHorzHalfDist, layerMask);
        // Index 0 is left and 1 is right in all three arrays, so loop index i selects the same
        // side everywhere. The floor and ceiling entries at index 2 are never read by the loop.
        RaycastHit2D[] horzWallBottomRays = new RaycastHit2D[] { hitLeft, hitRight, hitFloor };
        rays[0] = LineInfo.MakeLineInfo(bottomCenter, Vector2.left, longHorzHalfDist, hitLeft, raycastHitEps);
        rays[1] = LineInfo.MakeLineInfo(bottomCenter, Vector2.down, 0.5f, hitFloor, raycastHitEps);
        rays[2] = LineInfo.MakeLineInfo(bottomCenter, Vector2.right, longHorzHalfDist, hitRight, raycastHitEps);

        // Top edge horizontal + ceiling ray
        RaycastHit2D hitLeftTop = Physics2D.Raycast(topCenter, Vector2.left, longHorzHalfDist, layerMask);
        RaycastHit2D hitCeil = Physics2D.Raycast(topCenter, Vector2.up, 0.5f, layerMask);
        RaycastHit2D hitRightTop = Physics2D.Raycast(topCenter, Vector2.right, longHorzHalfDist, layerMask);
        RaycastHit2D[] horzWallTopRays = new RaycastHit2D[] { hitLeftTop, hitRightTop, hitCeil };
        rays[3] = LineInfo.MakeLineInfo(topCenter, Vector2.left, longHorzHalfDist, hitLeftTop, raycastHitEps);
        rays[4] = LineInfo.MakeLineInfo(topCenter, Vector2.up, 0.5f, hitCeil, raycastHitEps);
        rays[5] = LineInfo.MakeLineInfo(topCenter, Vector2.right, longHorzHalfDist, hitRightTop, raycastHitEps);

        // Side shortrays
        RaycastHit2D hitLeftSide = Physics2D.Raycast(leftCenter, Vector2.left, 0.5f, layerMask);
        RaycastHit2D hitRightSide = Physics2D.Raycast(rightCenter, Vector2.right, 0.5f, layerMask);
        RaycastHit2D[] sideRays = new RaycastHit2D[] { hitLeftSide, hitRightSide };
        rays[6] = LineInfo.MakeLineInfo(leftCenter, Vector2.left, 0.5f, hitLeftSide, raycastHitEps);
        rays[7] = LineInfo.MakeLineInfo(rightCenter, Vector2.right, 0.5f, hitRightSide, raycastHitEps);


        bool floorHit = false;
        bool onWallHit = false;
        Vector2 floorNormal = Vector2.zero;

        // One pass per side: i = 0 is left and i = 1 is right.
        for (int i = 0; i < 2; i++)
        {
            // Check if the shortray touches a wall
            // If it touches a wall, we can set touches wall
            if (sideRays[i] && rayCollision(sideRays[i]))
            {
                touchesWall = true;
                touchesWallDirFromWall = 1 - 2 * i; // extremely weird formula for mapping {0,1} to {1, -1}
            }

            // This check does not depend on i, so a touching floor adds its normal once per side.
            // Only the direction matters after normalising.
            if (hitFloor && rayCollision(hitFloor)) {
                floorNormal += hitFloor.normal;
                floorHit = true;
            }

            else
            {
                if (sideRays[i] && rayCollision(sideRays[i]))
                {
                    // Wallslide detect conditions
                    // 1. In the air (not on the floor)
                    // 2. bottom edge ray hits the wall at half width, or only the top edge ray does
                    if ((!horzWallBottomRays[i] && horzWallTopRays[i] && horzWallTopRays[i].distance >= horzHalfDist - raycastHitEps && horzWallTopRays[i].distance <= horzHalfDist + raycastHitEps) ||
                        (horzWallBottomRays[i] && horzWallBottomRays[i].distance >= horzHalfDist - raycastHitEps && horzWallBottomRays[i].distance <= horzHalfDist + raycastHitEps))
                    {
                        onWallHit = true;
                        onWallDirFromWall = Utils.Sign(sideRays[i].normal.x);
                        // An existing slide or a jump only records the wall contact here. Continue
                        // skips the slope test for this side.
                        if (currentMoveState is WallSlidingState || currentMoveState is JumpingState)
                            continue;
                        collisionAngle = Vector2.SignedAngle(sideRays[i].normal, Vector2.up);
                        // The slide state gets a horizontal unit vector pointing away from the
                        // wall.
                        SwitchToState(new WallSlidingState(this, new Vector2(Utils.Sign(sideRays[i].normal.x), 0.0f), currentMoveState));
                        continue;
                    }
                }
                // A bottom corner ray hitting closer than half width means ground rising beside
                // the feet, so it is treated as a sloped floor.
                if (horzWallBottomRays[i] && horzWallBottomRays[i].distance <= horzHalfDist - raycastHitEps)
                {
                    Vector2 currNormal = horzWallBottomRays[i].normal;
                    if (hitFloor)
                        floorNormal += 0.5f * (1 - hitFloor.fraction) * hitFloor.normal;
                    else
                    {
                        float currAngle = Vector2.SignedAngle(Vector2.up, currNormal);
                        // Without a floor hit, a normal steeper than 65 degrees from up is
                        // replaced by one 15 degrees from up on the same side. A normal tilted
                        // left by 70 degrees becomes the polar angle 105 degrees, about (-0.26,
                        // 0.97).
                        if (Mathf.Abs(currAngle) > 65)
                        {
                            float newAngle = (90 + Utils.Sign(currAngle) * 15) * Mathf.Deg2Rad;
                            currNormal = new Vector2(Mathf.Cos(newAngle), Mathf.Sin(newAngle));
                        }
                    }
                    floorNormal += currNormal;
                    floorHit = true;
                }
            }
        }

        // A ceiling touch or a bottom corner ray inside half width cuts a jump short into
        // FallingState.
        if (hitCeil && rayCollision(hitCeil) || (hitRight && hitRight.distance <= horzHalfDist - raycastHitEps || hitLeft && hitLeft.distance <= horzHalfDist - raycastHitEps))
        {
            if (currentMoveState is JumpingState)
            {
                collisionAngle = 0.0f;
                SwitchToState(new FallingState(this, currentMoveState, false));
            }
        }

        if (floorHit) {
            // The states carrying a normal take the new one, falling or wall sliding lands into
            // running, and a dash is told it is grounded.
            floorNormal.Normalize();
            if (currentMoveState is RunningState || currentMoveState is FloorSlidingState)
            {
                (currentMoveState as ICarriesNormal).ChangeNormal(floorNormal);
            }

            else if (currentMoveState is FallingState || currentMoveState is WallSlidingState)
            {
                SwitchToState(new RunningState(this, currentMoveState, floorNormal));
            }

            else if (currentMoveState is DashingState)
            {
                (currentMoveState as DashingState).Ground();
            }
            collisionAngle = Vector2.SignedAngle(floorNormal, Vector2.up);
        }
        else
        {
            collisionAngle = 0.0f;
            // Only grounded states that have lost both floor and wall reach this point. Airborne
            // states and wall contact keep their current state.
            if (!(currentMoveState is FallingState || currentMoveState is DashingState || currentMoveState is JumpingState) && !onWallHit) 
            {
                Vector2 rawInput = moveAction.action.ReadValue<Vector2>();
                bool unground = true;
                if (predictFloorSlideAtHighMomentum && rawInput.y < 0.0f && currentMoveState is not WallSlidingState)
                {
                    float preskipMultLen = 0.5f;
                    // The look-ahead grows with speed, from 0.5 at base speed to 1.5 at speed 15
                    // with base 5.
                    float preskipLen = preskipMultLen * currentRunSpeed / baseMoveSpeed;
                    
                    RaycastHit2D hitFloorPreskip = Physics2D.Raycast(bottomCenter, Vector2.down, preskipLen, layerMask);
                    // Requires a non-flat surface that descends toward the held horizontal
                    // direction. For a floor normal, y is positive, so the sign of normal.x *
                    // normal.y matches the downhill side.
                    if (hitFloorPreskip && Utils.NormalsDiffer(Vector2.up, hitFloorPreskip.normal) && (hitFloorPreskip.normal.x * hitFloorPreskip.normal.y) * rawInput.x > 0)
                    {
                        collisionAngle = Vector2.SignedAngle(hitFloorPreskip.normal, Vector2.up);
                        unground = false;
                        // Snaps the body down onto the slope so the next frame's rays see it as
                        // ground.
                        transform.position += hitFloorPreskip.distance * Vector3.down;
                        if (currentMoveState is RunningState)
                        {
                            SwitchToState(new FloorSlidingState(this, hitFloorPreskip.normal));
                        }
                        else
                        {
                            (currentMoveState as ICarriesNormal)?.ChangeNormal(hitFloorPreskip.normal);
                        }
                    }
                }
                if (unground)
                    SwitchToState(new FallingState(this, currentMoveState, rawInput.y < 0.0f && (currentMoveState is not FloorSlidingState || (currentMoveState as FloorSlidingState).FastExit())));
            }

            // Runs after the branch above, which never switches a dash away, so the dash always
            // learns it left the ground.
            if (currentMoveState is DashingState)
            {
                (currentMoveState as DashingState).UnGround();
            }
        }

        grounded = floorHit;
        onWall = onWallHit;
        predictedOnWall = false;

        if (calculatePredictiveWallJump && currentVelocity.x != 0.0f && (currentMoveState is FallingState || currentMoveState is JumpingState))
        {
            // Picks the side opposite the travel direction. For example, x velocity 3 gives Sign
            // -1 and index 0 (left), while -3 gives index 1 (right).
            int wallJumpCheckRayNo = Mathf.Max(0, -Utils.Sign(currentVelocity.x));

            // Same wall test as the slide detection, but with wallSlidePredictionMaxDist of extra
            // reach. This flags the wall just left behind while airborne, which the predicted wall
            // jump pushes away from, in the direction of travel.
            if (sideRays[wallJumpCheckRayNo] && sideRays[wallJumpCheckRayNo].distance <= raycastHitEps + wallSlidePredictionMaxDist)
            {
                // Same wallslide conditions as above, with the prediction distance added
                if ((!horzWallBottomRays[wallJumpCheckRayNo] && horzWallTopRays[wallJumpCheckRayNo] && horzWallTopRays[wallJumpCheckRayNo].distance >= horzHalfDist - raycastHitEps && horzWallTopRays[wallJumpCheckRayNo].distance <= horzHalfDist + raycastHitEps + wallSlidePredictionMaxDist) ||
                    (horzWallBottomRays[wallJumpCheckRayNo] && horzWallBottomRays[wallJumpCheckRayNo].distance >= horzHalfDist - raycastHitEps && horzWallBottomRays[wallJumpCheckRayNo].distance <= horzHalfDist + raycastHitEps + wallSlidePredictionMaxDist))
                {
                    predictedOnWall = true;
                }
            }
        }

        // Draws all eight rays every frame in the scene view.
        foreach (LineInfo rayInfo in rays)
        {
            Debug.DrawLine(rayInfo.StartPoint, rayInfo.EndPoint, rayInfo.color);
        }
    }
    
    void InputUpdate()
    {
        // Stored raw; the states read desiredInput during their tick.
        desiredInput = moveAction.action.ReadValue<Vector2>();
    }

    // Update is called once per frame
    void Update()
    {
        // Under general circumstances, a collision is detected first, and then input actions are taken
        // Which triggers movement changes

        currentWallJumpCooldown = Mathf.Max(0.0f, currentWallJumpCooldown - Time.deltaTime);

        // Collisions are resolved before input, so state switches from contacts take effect in the
        // same frame's tick.
        CastRaysAndUpdateState();

        // The dash cooldown is frozen for the whole dash and only starts counting once it ends.
        if (currentMoveState is not DashingState)
            currentDashCooldown = Mathf.Max(0.0f, currentDashCooldown - Time.deltaTime);

        ColorUpdate();

        // Input actions applied here
        InputUpdate();

        currentMoveState.OnTick(Time.deltaTime);
        
        // Velocity is rebuilt after every tick from these two fields and written directly to the
        // rigidbody.
        currentVelocity = movementVelocity + gravitationalVelocity;

        rb.linearVelocity = currentVelocity;

        currentMoveStateName = currentMoveState != null ? currentMoveState.GetStateName() : "NULL";

        _animator.SetBool("isMoving", Mathf.Abs(currentVelocity.x) > 0.5f);
        _animator.SetBool("sliding", currentMoveState is FloorSlidingState);
        _animator.SetBool("jumping", currentMoveState is JumpingState);
        _animator.SetBool("grounded", grounded);
        _animator.SetBool("dashing", currentMoveState is DashingState);
        _animator.SetBool("wallSliding", currentMoveState is WallSlidingState);
        _animator.SetBool("isDead", hp.IsDead);

        // Adjust the relative height of the visuals when sliding
        if (currentMoveState is FloorSlidingState)
        {
            // Lowers the visuals by a curve of the slope's absolute angle and tilts them by the
            // signed angle times the run direction.
            _visualsRoot.transform.localPosition = new Vector3(
                _visualsRoot.transform.localPosition.x,
                _defaultVisualHeight - slideVisualOffset.Evaluate(Mathf.Abs(collisionAngle)),
                _visualsRoot.transform.localPosition.z);


            _visualsRoot.transform.rotation = Quaternion.Euler(
                _visualsRoot.transform.rotation.eulerAngles.x,
                _visualsRoot.transform.rotation.eulerAngles.y,
                collisionAngle * currentRunDirection
            );
        }
        else
        {
            // Outside a slide, height and Z tilt are reset every frame.
            _visualsRoot.transform.localPosition = new Vector3(_visualsRoot.transform.localPosition.x, _defaultVisualHeight, _visualsRoot.transform.localPosition.z);
            _visualsRoot.transform.rotation = Quaternion.Euler(
                _visualsRoot.transform.rotation.eulerAngles.x,
                _visualsRoot.transform.rotation.eulerAngles.y,
                0
            );
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Contact with an object on layer 17 deals the full MaxHealth as Divine damage.
        if (collision.collider.gameObject.layer == 17)
        {
            hp.DealDamage(hp.MaxHealth, DamageType.Divine);
        }
    }

    public void FaceDirection(bool right)
    {
        // Facing is a 180-degree Y rotation of physicsRoot rather than a sprite flip or negative
        // scale.
        physicsRoot.rotation = Quaternion.Euler(0, right ? 0 : 180, 0);
    }


    // Public color update
    public void UpdateColor(Color color)
    {
        // Keeps the sprite's current alpha so tinting does not undo transparency.
        playerSprite.color = new Color(color.r, color.g, color.b, playerSprite.color.a);
    }
}
