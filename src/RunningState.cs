/*
 * Moves the player along the ground following the surface tangent, scaling speed down on uphill
 * slopes and blocking motion into a touched wall. It restores the dash and, on entry, performs a
 * jump buffered in a preceding FallingState. Each tick can jump, dash, or start a
 * FloorSlidingState when down is held while moving downhill on a non-flat slope.
 */
using System;
using UnityEngine;

public class RunningState : IMoveState, IJumpable, ICarriesNormal
{
    private PlayerMovementController player;
    private IMoveState previousState;
    private Vector2 surfaceNormal;
    private Vector2 moveDir;

    public static event Action OnStateEntryEvent;

    public static void ClearEventListeners() {
        OnStateEntryEvent = null;
    }

    public RunningState(PlayerMovementController player, IMoveState previousState, Vector2 surfaceNormal)
    {
        this.player = player;
        this.previousState = previousState;
        this.surfaceNormal = surfaceNormal;
        // Tangent of the normal: flat (0, 1) gives (1, 0); OnTick flips it by the input direction.
        this.moveDir = new Vector2(surfaceNormal.y, -surfaceNormal.x);
    }

    public string GetStateName()
    {
        return "RunningState";
    }

    public Vector2 GetNormal() {
        return surfaceNormal;
    }

    public void ChangeNormal(Vector2 newNormal) {
        if (!Utils.NormalsDiffer(newNormal, surfaceNormal)) return;
        surfaceNormal = newNormal;
        moveDir = new Vector2(surfaceNormal.y, -surfaceNormal.x);
    }

    public void OnEnter()
    {
        OnStateEntryEvent?.Invoke();
        player.dashReady = true;
        // The buffered jump fires in the same entry that lands the player.
        if (previousState is FallingState && (previousState as FallingState).currentJumpHoldTime > 0)
            Jump();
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
        // Each ground jump adds floorJumpSpeedBoostAmount to run speed before launching straight
        // up.
        player.currentRunSpeed += player.floorJumpSpeedBoostAmount;
        player.gravitationalVelocity = Vector2.up * player.jumpStrength;
        player.SwitchToState(new JumpingState(player, Vector2.up, false, this, true));
    }

    private float GetSpeedCoef(Vector2 currentMoveDir) {
        float dot = Vector2.Dot(Vector2.up, currentMoveDir);
        // Near-vertical directions give no speed. Otherwise speed drops only uphill: a 45° climb
        // (dot 0.707) gives 0.586, while flat or downhill gives 1.
        if (dot > 0.9)
            return 0;
        return Mathf.Clamp(2f*(1f-Mathf.Clamp01(dot)), 0.15f, 1f);
    }

    public void OnTick(float timeDelta)
    {
        var movementInput = player.moveAction.action.ReadValue<Vector2>();

        var currentMoveDir = moveDir * Utils.GetMoveDirection(movementInput.x);

        var speedMod = GetSpeedCoef(currentMoveDir);

        bool keepMomentum = false;
        player.HandleMovespeedUpdateFreemove(movementInput, ref keepMomentum, speedMod>0.99);

        player.gravitationalVelocity = Vector2.zero;

        // The downward push is added only while there is horizontal input.
        player.movementVelocity = speedMod*player.currentRunSpeed * (currentMoveDir + (Math.Abs(movementInput.x) < 0.0001 ? 0 : player.runningPushDownCoef) * Vector2.down); // separate to be along ground while moving
        // Moving toward a touched wall, against its away-from-wall direction, zeroes the whole
        // velocity.
        if (player.touchesWall && (player.touchesWallDirFromWall * player.movementVelocity.x) < 0)
            player.movementVelocity = Vector2.zero;

        if (player.jumpAction.action.WasPressedThisFrame())
        {
            Jump();
            return;
        }

        if (player.dashAction.action.WasPressedThisFrame() && player.CanDash())
            Dash(movementInput);

        if (movementInput.y < 0 && Vector2.Dot(surfaceNormal, Vector2.up) < 0.99 && currentMoveDir.y < 0)
            player.SwitchToState(new FloorSlidingState(player, surfaceNormal));

    }

    public void OnExit()
    {
    }

    public bool Jumpable()
    {
        return true;
    }
}
