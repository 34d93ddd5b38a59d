/*
 * Runs a slide down a slope. Its speed lives in its own currentMomentum, started from
 * floorSlideStartMomentum plus the player's run speed. Each tick, input accelerates, brakes or
 * eases out of the slide. The slide ends in a RunningState when momentum reaches zero, when the
 * surface has stayed flat long enough, or when the player has leaned downhill long enough.
 * ChangeNormal keeps the previous normal for a short while so Jump can blend both normals into the
 * launch direction.
 */
using System;
using UnityEngine;

public class FloorSlidingState : IMoveState, IJumpable, ICarriesNormal
{
    private PlayerMovementController player;
    private Vector2 surfaceNormal;
    private Vector2 previousSurfaceNormal;
    private Vector2 moveDir;
    private Color originalColor;

    private float currentMomentum;
    private float origPlayerMomentum;

    private float currentExitingDelay;
    private float flatExitingDelay;

    private float previousNormalValidity;

    public static event Action OnStateEntryEvent;

    public static void ClearEventListeners() {
        OnStateEntryEvent = null;
    }

    private float timeInSlide;
    public FloorSlidingState(PlayerMovementController player, Vector2 surfaceNormal) {
        this.player = player;
        this.surfaceNormal = surfaceNormal;
        this.previousSurfaceNormal = surfaceNormal;
        // moveDir is the surface tangent flipped to point downhill: normal (0.6, 0.8) gives (0.8,
        // -0.6), normal (-0.6, 0.8) gives (-0.8, -0.6), and flat (0, 1) gives (1, 0).
        this.moveDir = (surfaceNormal.x < 0 ? -1f : 1f) * new Vector2(surfaceNormal.y, -surfaceNormal.x);
        timeInSlide = 0;
    }

    public string GetStateName()
    {
        return "FloorSlidingState";
    }

    public Vector2 GetNormal()
    {
        return surfaceNormal;
    }

    public void ChangeNormal(Vector2 newNormal) {
        // When Utils.NormalsDiffer reports no difference nothing changes, so the previous normal
        // and its validity timer keep their values.
        if (!Utils.NormalsDiffer(newNormal, surfaceNormal)) return;
        previousNormalValidity = player.floorSlidePreviousNormalLongevity;
        previousSurfaceNormal = surfaceNormal;
        surfaceNormal = newNormal;
        if (Mathf.Abs(surfaceNormal.x) < 0.001)
            moveDir = new Vector2(Utils.Sign(moveDir.x) * surfaceNormal.y, 0); // retain direction while having a flat normal
        else
            moveDir = (surfaceNormal.x < 0 ? -1f : 1f) * new Vector2(surfaceNormal.y, -surfaceNormal.x);
        // Arriving on flat ground restarts the flat countdown that OnTick uses to end the slide.
        if (Vector2.Dot(surfaceNormal, Vector2.up) > 0.99)
            flatExitingDelay = player.floorSlideExitDelay;
    }

    public bool FastExit() {
        return timeInSlide <= player.floorSlideFastFallBufferWindow;
    }

    public void OnEnter()
    {
        OnStateEntryEvent?.Invoke();
        player.dashReady = true;
        originalColor = player.playerSprite.color;
        player.UpdateColor(player.slidingColor);
        // origPlayerMomentum is kept so a downhill ease-out can restore the speed the player had
        // before sliding.
        currentMomentum = player.floorSlideStartMomentum + player.currentRunSpeed;
        origPlayerMomentum = player.currentRunSpeed;
        currentExitingDelay = player.floorSlideExitDelay;
        flatExitingDelay = player.floorSlideExitDelay;
        previousNormalValidity = 0;
    }

    public void Dash(Vector2 moveDir)
    {
        float dashDir = moveDir.x != 0 ? moveDir.x : player.lastNonZeroRunDirection;
        player.movementVelocity = (player.dashStrength + (player.currentRunSpeed + player.dashMomentumGain) * player.dashStrengthCurrentMomentumFactor) * new Vector2(dashDir, 0).normalized;
        player.gravitationalVelocity = Vector2.zero;

        player.SwitchToState(new DashingState(player, true, player.movementVelocity, this));
    }

    public void Jump()
    {
        // A freshly changed normal gives more weight to the old surface; as validity runs out,
        // weight goes to the new one, e.g. half validity gives 0.575 old and 0.475 new.
        float newImportance = (1.15f * previousNormalValidity) / player.floorSlidePreviousNormalLongevity;
        float prevImportance = 1.05f - newImportance;
        // On flat ground the jump is almost straight along the current normal, which
        // prevImportance weights below.
        if (Vector2.Dot(surfaceNormal, Vector2.up) > 0.99) { // flat
            newImportance = 0.05f;
            prevImportance = 0.95f;
        }
        // Launch strength grows with slide momentum; run speed after the jump keeps 95% of it.
        player.gravitationalVelocity = player.jumpStrength * player.floorSlideJumpStrength * currentMomentum * ((prevImportance * surfaceNormal + newImportance * previousSurfaceNormal).normalized);
        player.currentRunSpeed = currentMomentum * 0.95f;
        player.SwitchToState(new JumpingState(player, surfaceNormal, true, this, player.allowDynamicWallJumpAlways));
    }

    public Vector2 GetSurfaceNormal() => surfaceNormal;


    /// <summary>
    /// True when dir's x points the same way as downhill; zero x never matches.
    /// </summary>
    bool MatchesSlopeDownDir(Vector2 dir) => dir.x * moveDir.x > 0;

    /// <summary>
    /// Trying to go up or stop
    /// </summary>
    /// <param name="inputVel"></param>
    private void HandleSlideInput(Vector2 inputVel, float timeDelta) {
        // steepness is 1 on flat ground and smaller on steeper slopes, so slopeModifier grows and
        // stopFactor shrinks as slopes steepen. With floorSlideSlopeExponent 2, steepness 0.6
        // gives 1.44 and 1.21, while flat ground gives 0.64 and 2.25.
        float steepness = Mathf.Clamp01(Vector2.Dot(Vector2.up, surfaceNormal));
        float slopeModifier = Mathf.Pow(1.8f - steepness, player.floorSlideSlopeExponent);
        float stopFactor = Mathf.Pow(0.5f + steepness, player.floorSlideSlopeExponent);
        // Holding down, either straight or toward downhill, accelerates the slide up to
        // floorSlideMaxMomentum.
        if (inputVel.y < 0) {
            if (MatchesSlopeDownDir(inputVel) || inputVel.x == 0) {
                currentMomentum = Mathf.Min(currentMomentum + timeDelta * slopeModifier * player.floorSlideSpeedAmpCoef, player.floorSlideMaxMomentum);
                currentExitingDelay = player.floorSlideExitDelay;
                return;
            }
        }
        // Normal braking: no horizontal input without down, or down while leaning uphill.
        if (((inputVel.y >= 0 && inputVel.x == 0)) || (!MatchesSlopeDownDir(inputVel) && inputVel.y < 0)) {
            currentMomentum = Mathf.Max(0, currentMomentum - timeDelta * stopFactor * player.floorSlideStopFactor);
            currentExitingDelay = player.floorSlideExitDelay;
            return;
        }
        // Only uphill input without down reaches here, and it brakes at the faster
        // floorSlideFastStopFactor.
        if (!MatchesSlopeDownDir(inputVel)) {
            currentMomentum = Mathf.Max(0, currentMomentum - timeDelta * stopFactor * player.floorSlideFastStopFactor);
            currentExitingDelay = player.floorSlideExitDelay;
            return;
        }
        // Leaning downhill without down counts the exit delay down. Every other branch refills it,
        // so the lean must be held for floorSlideExitDelay without a break.
        if (MatchesSlopeDownDir(inputVel)) {
            currentExitingDelay -= timeDelta;
            if (currentExitingDelay <= 0) {
                player.currentRunSpeed = origPlayerMomentum + currentMomentum * 0.25f;
                player.SwitchToState(new RunningState(player, this, surfaceNormal));
            }
            return;
        }

    }
    

    public void OnTick(float timeDelta)
    {
        timeInSlide += timeDelta;
        var movementInput = player.moveAction.action.ReadValue<Vector2>();
        HandleSlideInput(movementInput, timeDelta);
        // HandleSlideInput may already have switched to RunningState; the rest of the tick must
        // not act on the replaced state.
        if (player.currentMoveState != this) return;

        if (Vector2.Dot(surfaceNormal, Vector2.up) > 0.99) // flat
            flatExitingDelay -= timeDelta;
        if (flatExitingDelay <= 0) {
            // The flat countdown runs only while the normal is flat; when it expires the player
            // keeps 80% of the slide momentum as run speed.
            player.currentRunSpeed = currentMomentum * 0.8f;
            player.SwitchToState(new RunningState(player, this, surfaceNormal));
            return;
        }

        if (currentMomentum <= 0)
        {
            player.currentRunSpeed = player.baseMoveSpeed;
            player.SwitchToState(new RunningState(player, this, surfaceNormal));
            return;
        }

        player.gravitationalVelocity = Vector2.zero;
        // The downward push is scaled by the same momentum as the downhill motion.
        player.movementVelocity = currentMomentum * (moveDir + player.floorSlidePushDownCoef * Vector2.down); // separate to be along slope while moving

        if (player.jumpAction.action.WasPressedThisFrame())
        {
            Jump();
            return;
        }

        if (player.dashAction.action.WasPressedThisFrame() && player.CanDash())
            Dash(movementInput);
        
        // The previous normal's weight in Jump fades as this reaches zero.
        previousNormalValidity = Mathf.Max(0, previousNormalValidity - timeDelta);
    }

    public void OnExit()
    {
        player.playerSprite.color = originalColor;
    }

    public bool Jumpable()
    {
        return true;
    }
}
