/*
 * Holds the player against a wall, sliding down at a speed that accelerates between
 * wallSlideSpeedMin and wallSlideSpeedMax, and launches wall jumps up and away from it. Entry
 * derives the slide speed from the incoming vertical velocity and records run speed, which then
 * decays and feeds the wall-jump speed. Horizontal input moves the player only when it points away
 * from the wall and has been held past wallSlideExitDelay.
 */
using System;
using UnityEngine;

public class WallSlidingState : IMoveState, IJumpable
{
    private PlayerMovementController player;
    public Vector2 directionFromWall; // direction from the wall in the wall normal direction
    private IMoveState previousState;


    float decayingSpeed;
    float currentSlideSpeed;

    float currentExitingDelay;

    public static event Action OnStateEntryEvent;
    public static void ClearEventListeners() {
        OnStateEntryEvent = null;
    }

    public WallSlidingState(PlayerMovementController player, Vector2 directionFromWall, IMoveState previousState)
    {
        this.player = player;
        this.directionFromWall = directionFromWall;
        this.previousState = previousState;
    }


    public string GetStateName()
    {
        return "WallSlidingState";
    }

    public void OnEnter()
    {
        OnStateEntryEvent?.Invoke();
        player.FaceDirection(directionFromWall.x >= 0);
        // Incoming downward velocity becomes slide speed: falling at -10 gives 4 before clamping,
        // while rising velocity clamps to wallSlideSpeedMin.
        currentSlideSpeed = Mathf.Clamp((-0.5f * player.gravitationalVelocity.y) - 1, player.wallSlideSpeedMin, player.wallSlideSpeedMax);
        decayingSpeed = player.currentRunSpeed;
        player.currentRunDirection = 0;
        currentExitingDelay = 0;
        if (previousState is FallingState && (previousState as FallingState).currentJumpHoldTime > 0)
            Jump();
    }

    public void Dash(Vector2 moveVel)
    {
        player.movementVelocity = (player.dashStrength + (player.currentRunSpeed + player.dashMomentumGain) * player.dashStrengthCurrentMomentumFactor) * new Vector2(moveVel.x, 0).normalized;
        player.gravitationalVelocity = Vector2.zero;

        player.SwitchToState(new DashingState(player, player.grounded, player.movementVelocity, this));
    }

    public void Jump()
    {
        // Jumps off the same wall side are refused while the cooldown runs; jumping off the
        // opposite side is allowed.
        if (player.lastWallJumpDirection == directionFromWall.x && player.currentWallJumpCooldown > 0)
            return;
        // For directionFromWall (1, 0) this is about (0.55, 0.83).
        var jumpDir = (1.5f * Vector2.up + directionFromWall).normalized;

        float fixedCurrentSpeed = Mathf.Max(decayingSpeed, player.baseMoveSpeed) + player.wallJumpSpeedBoostAmount;
        // Speed is at least baseMoveSpeed plus the boost; a speed equal to maxRunSpeed doubles
        // jumpStrength.
        player.gravitationalVelocity = player.jumpStrength * (2 * fixedCurrentSpeed / player.maxRunSpeed) * jumpDir;
        player.currentRunSpeed = fixedCurrentSpeed;
        player.lastWallJumpDirection = directionFromWall.x;
        player.currentWallJumpCooldown = player.sameDirectionWallJumpCooldown;

        player.SwitchToState(new JumpingState(player, jumpDir, true, this, player.allowDynamicWallJumpAlways));
    }

    public void OnTick(float timeDelta)
    {
        currentSlideSpeed = Mathf.Clamp(currentSlideSpeed + timeDelta * player.wallSlideSpeedAcel, player.wallSlideSpeedMin, player.wallSlideSpeedMax);

        var inputVel = player.moveAction.action.ReadValue<Vector2>();

        player.gravitationalVelocity = -currentSlideSpeed * Vector2.up;
        if (inputVel.y < 0)
            player.gravitationalVelocity *= player.fastFallFactor;

        Vector2 movementInput = new Vector2(inputVel.x, 0).normalized;
        // Input toward the wall, or no input, is dropped; only input equal to the away direction
        // can move the player.
        if (movementInput != directionFromWall) {
            movementInput = Vector2.zero;
        }
        else {
            if (player.moveAction.action.WasPressedThisFrame())
                currentExitingDelay = player.wallSlideExitDelay;
            currentExitingDelay = Mathf.Max(0, currentExitingDelay - timeDelta);
            if (currentExitingDelay > 0)
                movementInput = Vector2.zero;
        }
        player.movementVelocity = player.currentRunSpeed * (movementInput);

        if (player.jumpAction.action.WasPressedThisFrame())
            Jump();

        // Dashing from a wall always goes in directionFromWall, away from it.
        if (player.dashAction.action.WasPressedThisFrame() && player.CanDash())
            Dash(directionFromWall);

        // The decay keeps running while the slide lasts, lowering the speed a later Jump uses,
        // which Jump floors at baseMoveSpeed.
        decayingSpeed -= Time.deltaTime * player.wallJumpSpeedDecayFactor;
    }

    public void OnExit()
    {
    }

    public bool Jumpable()
    {
        return true;
    }
}
