/*
 * Runs a timed dash. Entry adds dashMomentumGain to run speed and spends the dash. Each tick
 * counts dashDuration down, then hands off to running or falling depending on grounded. A jump
 * press while grounded turns it into a dash jump. It keeps the state it came from so it can borrow
 * that state's surface normal and, on a grounded finish, return to a RunningState.
 */
using System;
using UnityEngine;

public class DashingState : IMoveState, ICarriesNormal
{
    private PlayerMovementController player;
    public bool grounded;
    private Vector2 dashDirection;
    private IMoveState previousState;

    public static event Action OnStateEntryEvent;

    public static void ClearEventListeners() {
        OnStateEntryEvent = null;
    }

    public DashingState(PlayerMovementController player, bool grounded, Vector2 dashDirection, IMoveState previousState)
    {
        this.player = player;
        this.grounded = grounded;
        this.dashDirection = dashDirection;
        this.previousState = previousState;
    }

    public void Ground()
    {
        grounded = true;
    }

    public void UnGround()
    {
        // The clear is scheduled through Utils.DoAfterDelayCoroutine with
        // player.dashJumpCoyoteTime, so grounded, and with it DashJump, can stay available for
        // that delay after leaving the ground.
        Utils.DoAfterDelayCoroutine(player, player.dashJumpCoyoteTime, () =>
        {
            grounded = false;
        });
    }

    public string GetStateName()
    {
        return "DashingState";
    }

    public Vector2 GetNormal()
    {
        // With no normal-carrying previous state this reports Vector2.zero, and ChangeNormal below
        // then does nothing.
        return (previousState as ICarriesNormal)?.GetNormal() ?? Vector2.zero;
    }

    public void ChangeNormal(Vector2 newNormal)
    {
        (previousState as ICarriesNormal)?.ChangeNormal(newNormal);
    }

    float currentDashTime;

    public void OnEnter()
    {
        OnStateEntryEvent?.Invoke();
        currentDashTime = player.dashDuration;
        player.currentRunSpeed += player.dashMomentumGain;
        player.dashReady = false;
        player.UpdateColor(player.dashChargingColor);
    }

    public void DashJump()
    {
        // Callers pass player.movementVelocity as dashDirection, so it is the dash velocity and
        // not a unit vector; upwardsDashJumpFactor is weighed against the dash speed before
        // normalizing.
        var jumpDir = (player.upwardsDashJumpFactor * Vector2.up + dashDirection).normalized;

        float newMomentum = player.currentRunSpeed + player.dashJumpMomentumGain;
        // Launch scales with momentum: at newMomentum equal to maxRunSpeed the factor is 2, giving
        // twice jumpStrength along jumpDir.
        player.gravitationalVelocity = player.jumpStrength * (2 * newMomentum / player.maxRunSpeed) * jumpDir;
        player.currentRunSpeed = newMomentum;

        player.SwitchToState(new JumpingState(player, jumpDir, false, this, true));
    }

    public void OnTick(float timeDelta)
    {
        currentDashTime -= timeDelta;

        if (currentDashTime <= 0f)
        {
            if (grounded) {
                if (previousState is FloorSlidingState)
                    player.SwitchToState(new RunningState(player, this, (previousState as FloorSlidingState).GetSurfaceNormal()));
                else if (previousState is RunningState)
                    player.SwitchToState(previousState);
                else
                    player.SwitchToState(new RunningState(player, this, Vector2.up));
            } else
                player.SwitchToState(new FallingState(player, this, player.moveAction.action.ReadValue<Vector2>().y < 0));
        }

        if (player.jumpAction.action.WasPressedThisFrame() && grounded)
            DashJump();
    }

    public void OnExit()
    {
        player.currentDashCooldown = player.dashCooldown;
        // The dash is recharged here only when it ends on the ground; an airborne exit leaves
        // dashReady false as set in OnEnter.
        player.dashReady = grounded;
    }

    public bool Jumpable() {
        return false;
    }
}
