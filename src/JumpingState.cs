/*
 * Drives the rising part of a jump. Each tick it sets a gravitational velocity along jumpDirection
 * that shrinks as currentJumpDuration counts down from maxJumpDuration. It then hands off to
 * FallingState, or to WallSlidingState when on a wall. Meanwhile it turns a jump press into a wall
 * jump, handles dashing, and lets a dynamic jump be cut short by releasing the button. After a
 * wall jump it can force or reduce movement so one wall cannot be climbed alone.
 */
using System;
using UnityEngine;

public class JumpingState : IMoveState
{
    private PlayerMovementController player;
    private Vector2 jumpDirection;
    public bool keepMomentum;
    private IMoveState previousState;

    public static event Action OnStateEntryEvent;
    public static void ClearEventListeners() {
        OnStateEntryEvent = null;
    }
    bool dynamicJump;


    float exitDelay;

    public JumpingState(PlayerMovementController player, Vector2 jumpDirection, bool keepMomentumOnMoveStart, IMoveState previousState, bool dynamicJump)
    {
        this.player = player;
        this.jumpDirection = jumpDirection;
        this.keepMomentum = keepMomentumOnMoveStart;
        this.previousState = previousState;
        this.dynamicJump = dynamicJump;
        // exitDelay only decreases in the single-wall-climb branch of OnTick, so it ends a jump
        // only when that rule applies.
        exitDelay = player.wallJumpExitDelayOnWrongInput;
        wallExitDelay = 0f;
        // The jump ends in a horizontalDuration tail in which vertical speed is damped. With
        // maxJumpDuration 0.5 and jumpHorizontalStart 0.3 the tail is 0.2 s, and minJumpDuration
        // 0.3 then gives actualMinDuration 0.1.
        horizontalDuration = player.maxJumpDuration - player.jumpHorizontalStart;
        actualMinDuration = player.minJumpDuration - horizontalDuration;
    }

    public string GetStateName()
    {
        return "JumpingState";
    }

    public void OnEnter()
    {
        OnStateEntryEvent?.Invoke();
        currentJumpDuration = player.maxJumpDuration;
        isHoldingJump = true;
    }

    public void Dash(Vector2 moveDir)
    {
        float dashDir = moveDir.x != 0 ? moveDir.x : player.lastNonZeroRunDirection;
        player.movementVelocity = (player.dashStrength + (player.currentRunSpeed + player.dashMomentumGain) * player.dashStrengthCurrentMomentumFactor) * new Vector2(dashDir, 0).normalized;
        player.gravitationalVelocity = Vector2.zero;

        player.SwitchToState(new DashingState(player, player.grounded, player.movementVelocity, this));
    }


    float wallExitDelay;
    float horizontalDuration;
    float actualMinDuration;
    float currentJumpDuration;
    bool isHoldingJump;
    public void OnTick(float timeDelta)
    {
        if (!player.jumpAction.action.IsPressed())
            isHoldingJump = false;

        var movementInput = player.moveAction.action.ReadValue<Vector2>();


        if (player.dashAction.action.WasPressedThisFrame() && player.CanDash())
        {
            Dash(movementInput);
            return;
        }

        // A jump press mid-jump becomes a wall jump when on a wall or just past one (predicted).
        if (player.jumpAction.action.WasPressedThisFrame()) {
            if (player.onWall) {
                var newState = new WallSlidingState(player, new Vector2(player.onWallDirFromWall, 0), this);
                player.SwitchToState(newState);
                newState.Jump();
                return;
            } else if(player.predictedOnWall) {
                Debug.Log("Predicted a wall jump!!!");
                var newState = new WallSlidingState(player, new Vector2(Utils.Sign(player.currentVelocity.x), 0), this);
                player.SwitchToState(newState);
                newState.Jump();
                return;
            }
        }

        currentJumpDuration -= timeDelta;


        // end jumping and start falling
        if (currentJumpDuration <= 0f || exitDelay <= 0)
        {
            if (player.onWall)
                player.SwitchToState(new WallSlidingState(player, new Vector2(player.onWallDirFromWall, 0), this));
            else
            player.SwitchToState(new FallingState(player, this, movementInput.y < 0));
            return;
        }

        // With the example numbers, releasing jump after 0.1 s and before 0.3 s of jumping skips
        // straight to the 0.2 s tail, giving a shorter jump.
        if (dynamicJump && !isHoldingJump && currentJumpDuration <= (player.maxJumpDuration - actualMinDuration) && currentJumpDuration > horizontalDuration) {
            if (player.onWall) {
                player.SwitchToState(new WallSlidingState(player, new Vector2(player.onWallDirFromWall, 0), this));
                return;
            }
            else
                currentJumpDuration = horizontalDuration;
        }

        float movementVelocityModifier = 1;
        float gravityVelocityModifier = 1;

        // After a jump from a wall, input that does not point away from that wall is replaced by
        // the away direction for the first forcedJumpAwayDuration. After that it drains exitDelay
        // instead. Both cases also reduce movement and jump strength.
        if (player.preventSingleWallClimb && previousState is WallSlidingState && movementInput.x * (previousState as WallSlidingState).directionFromWall.x <= 0)
        {
            if (player.maxJumpDuration - currentJumpDuration < player.forcedJumpAwayDuration)
            {
                movementInput = (previousState as WallSlidingState).directionFromWall;
                player.currentRunDirection = movementInput.x;
            }
            else
                exitDelay -= timeDelta;
            movementVelocityModifier = player.returnToWallMoveReduce;
            gravityVelocityModifier = player.returnToWallJumpReduce;
        }

        // Pushing away from a touched wall is ignored for wallSlideExitDelayInJump after a fresh
        // press or a reversal of run direction.
        if (player.onWall && movementInput.x * player.onWallDirFromWall > 0) {
            if (player.moveAction.action.WasPressedThisFrame() || player.currentRunDirection * movementInput.x < 0)
                wallExitDelay = player.wallSlideExitDelayInJump;
            wallExitDelay = Mathf.Max(0, wallExitDelay - timeDelta);
            if (wallExitDelay > 0)
                movementInput = Vector2.zero;
        }

        player.HandleMovespeedUpdateFreemove(movementInput, ref keepMomentum, true);

        // Strength falls linearly with remaining time: with maxJumpDuration 0.5, the factor starts
        // at 1.6 and reaches 0.6 at the end.
        player.gravitationalVelocity = player.jumpStrength * ((currentJumpDuration+0.3f) / player.maxJumpDuration) * gravityVelocityModifier * jumpDirection;
        // In the tail the vertical part is further multiplied by the remaining time, e.g. 0.1 s
        // left scales it by 0.11.
        if (currentJumpDuration <= horizontalDuration) // decrease at end
            player.gravitationalVelocity.y *= currentJumpDuration + 0.01f;

        if (player.onWall)
            player.gravitationalVelocity *= player.wallTouchJumpDecrease;

        var movementVelocity = player.currentRunSpeed * movementVelocityModifier * new Vector2(movementInput.x, 0).normalized;
        player.movementVelocity = movementVelocity;
    }

    public void OnExit()
    {
    }

    public bool Jumpable() {
        return false;
    }
}
