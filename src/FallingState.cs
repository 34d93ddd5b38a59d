/*
 * Drives an airborne fall. Each tick it ramps downward gravitational velocity with time spent
 * falling and sets air-controlled horizontal speed. It also watches input for a coyote jump, a
 * buffered or predicted wall jump, a dash and fast falling. A jump pressed shortly after leaving a
 * jumpable state is forwarded to that state's Jump. A later press is stored in
 * currentJumpHoldTime, which RunningState and WallSlidingState read on entry to jump right after
 * landing.
 */
using System;
using UnityEngine;

public class FallingState : IMoveState
{
    float currentFallDuration;

    PlayerMovementController player;
    private IMoveState previousState;

    public static event Action OnStateEntryEvent;
    public static void ClearEventListeners() {
        OnStateEntryEvent = null;
    }

    public float currentJumpHoldTime;
    private bool fastFallStarted;
    private float lastYInput;

    public FallingState(PlayerMovementController player, IMoveState previousState, bool startFastFall = false)
    {
        this.player = player;
        this.previousState = previousState;
        this.fastFallStarted = startFastFall;
    }

    public string GetStateName()
    {
        return "FallingState";
    }

    public void OnEnter()
    {
        OnStateEntryEvent?.Invoke();
        currentJumpHoldTime = 0;
        currentFallDuration = 0;
        lastYInput = player.moveAction.action.ReadValue<Vector2>().y;
    }

    public void Dash(Vector2 moveDir)
    {
        float dashDir = moveDir.x != 0 ? moveDir.x : player.lastNonZeroRunDirection;
        player.movementVelocity = (player.dashStrength + (player.currentRunSpeed + player.dashMomentumGain) * player.dashStrengthCurrentMomentumFactor) * new Vector2(dashDir, 0).normalized;
        player.gravitationalVelocity = Vector2.zero;

        player.SwitchToState(new DashingState(player, false, player.movementVelocity, this));
    }

    public void OnTick(float timeDelta)
    {
        currentFallDuration += timeDelta;
        // The duration is capped at 1, which also bounds the gravity ramp below.
        currentFallDuration = Mathf.Min(currentFallDuration, 1f);

        if (currentFallDuration <= player.coyoteTimeDuration)
        {
            // In these files Jumpable returns true only for RunningState, FloorSlidingState and
            // WallSlidingState, which all implement IJumpable, so the cast succeeds when reached.
            if (player.jumpAction.action.WasPressedThisFrame() && previousState.Jumpable())
            {
                (previousState as IJumpable).Jump();
                return;
            }
        }

        // Starts the jump buffer; it shrinks while the button is held and is cleared on release.
        if (player.jumpAction.action.WasPressedThisFrame())
            currentJumpHoldTime = player.jumpBufferTimeWindow;
        if (player.jumpAction.action.IsPressed()) {
            currentJumpHoldTime = Mathf.Max(0, currentJumpHoldTime - Time.deltaTime);
            if (player.predictedOnWall && currentJumpHoldTime > 0) {
                Debug.Log("Predicted a wall jump!!!");

                var newState = new WallSlidingState(player, new Vector2(Utils.Sign(player.currentVelocity.x), 0), this);
                player.SwitchToState(newState);
                newState.Jump();
                return;
            }
        }

        if (player.jumpAction.action.WasReleasedThisFrame())
            currentJumpHoldTime = 0;

        var movementInput = player.moveAction.action.ReadValue<Vector2>();

        if (player.dashAction.action.WasPressedThisFrame() && player.CanDash())
        {
            Dash(movementInput);
            return;
        }

        // Fast fall latches on a fresh downward press, or when the previous tick's vertical input
        // was not negative. It then stays on for the rest of the fall.
        if (movementInput.y < -player.analogDownInputThreshold)
            if (player.moveAction.action.WasPressedThisFrame() || this.lastYInput >= 0) {
            fastFallStarted = true;
            }
        bool keepMomentum = false;
        player.HandleMovespeedUpdateFreemove(movementInput, ref keepMomentum, false);

        // Example: fallDurationInfluence 2 and initialFallCoef 0.5 give a factor of 1 after 0.25
        // s, rising until maxFallSpeedFactor caps it.
        player.gravitationalVelocity = -player.gravitationalForce * Mathf.Min(player.maxFallSpeedFactor, player.fallDurationInfluence * currentFallDuration + player.initialFallCoef) * Vector2.up;

        // Full down input (y = -1) applies the whole fastFallFactor; y = -0.5 applies half of the
        // way from 1 to it.
        if (movementInput.y < -player.analogDownInputThreshold && fastFallStarted)
            player.gravitationalVelocity *= Mathf.Lerp(1, player.fastFallFactor, -movementInput.y);

        // Only the sign of the stick's x counts, so air speed is currentRunSpeed times
        // airControlCoef regardless of stick tilt.
        player.movementVelocity = new Vector2(movementInput.x, 0).normalized * player.currentRunSpeed * player.airControlCoef;
        this.lastYInput = movementInput.y;
    }

    public void OnExit()
    {
    }

    public bool Jumpable()
    {
        return false;
    }
}
