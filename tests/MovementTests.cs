/*
 * Exercises the player's movement state machine in a small built level. Scene registers assets,
 * spawns the GameManager prefab, then builds ground, a wall, a ceiling, a downhill slope and a
 * ledge around a player, and lets two frames pass. Tests then send input through Run and assert
 * the current state type, the position and the velocity fields. Until polls one frame at a time
 * for a condition, and Peak measures the jump height for a given hold time. Some tests call state
 * methods directly to check speed rules and cooldowns without waiting for frames.
 */
using System;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Running, jumping, falling, wall slides, floor slides and dashes.
    /// </summary>
    public class MovementTests : GameTest
    {
        /// <summary>
        /// Set by Scene, or looked up by name after Boot in the slide test. Every helper below
        /// reads it.
        /// </summary>
        private PlayerMovementController P;

        private float X => P.transform.position.x;

        private float Y => P.transform.position.y;

        /// <summary>
        /// The x and y arguments give the player's spawn point. The walls and slopes are placed
        /// around fixed coordinates, so each test picks a spawn next to the feature it needs.
        /// </summary>
        private void Scene(float x, float y)
        {
            Assets.Register();
            // The GameManager prefab is instantiated before the level is built, so it exists when
            // the level's objects start.
            UnityEngine.Object.Instantiate((GameObject)Resources.Load("GameManager"));
            GameObject player = null;
            Host.Build(() =>
            {
                LevelScenes.Ground(-20f, 40f);
                LevelScenes.Box("Wall", new Vector2(-11f, 5f), new Vector2(2f, 10f));
                LevelScenes.Box("Ceiling", new Vector2(-4f, 3.7f), new Vector2(4f, 1f));
                LevelScenes.Slope(new Vector2(12f, 4f), new Vector2(20f, 0f));
                LevelScenes.Box("Ledge", new Vector2(26f, 1.5f), new Vector2(4f, 3f));
                player = LevelScenes.Player(new Vector3(x, y, 0f));
            });
            P = player.GetComponent<PlayerMovementController>();
            // Two frames let the player settle onto the ground before any input.
            Run("wait 2");
        }

        /// <summary>
        /// The condition is checked before each frame, so the loop stops as soon as it holds. The
        /// final call means a false result signals that all frames ran out, 120 by default.
        /// </summary>
        private static bool Until(Func<bool> done, int frames = 120)
        {
            for (int i = 0; i < frames && !done(); i++) Run("wait 1");
            return done();
        }

        /// <summary>
        /// Presses Jump and sends "release Jump" on the frame whose index equals hold. It records
        /// the highest Y over 80 frames and returns that absolute height, so callers subtract the
        /// starting height of 1.
        /// </summary>
        private float Peak(int hold)
        {
            float top = Y;
            Run("press Jump");
            for (int i = 0; i < 80; i++, top = Mathf.Max(top, Y)) Run(i == hold ? "release Jump" : "", "wait 1");
            return top;
        }

        [Fact]
        public void RunningSpeedsUpTurnsAroundFacesAndStopsAtAWall()
        {
            Scene(0f, 1f);
            // Running right for 91 frames reaches the 10 speed cap and covers between 7 and 8
            // units.
            Run("move 1 0", "wait 91");
            Assert.Equal(10f, P.currentRunSpeed);
            Assert.InRange(X, 7f, 8f);
            Assert.True(P.transform.right.x > 0f);
            // Reversing for one frame halves the speed from 10 to 5 and flips the facing
            // direction.
            Run("move -1 0", "wait 1");
            Assert.Equal(5f, P.currentRunSpeed);
            Assert.True(P.transform.right.x < 0f);
            Run("wait 150");
            // The wall box centred at -11 with width 2 has its right face at -10. The player stops
            // at X -9.5, with zero movement velocity, and is still in the running state.
            Assert.Equal(-9.5f, X, 2);
            Assert.Equal(Vector2.zero, P.movementVelocity);
            Assert.IsType<RunningState>(P.currentMoveState);
        }

        [Fact]
        public void JumpHeightFollowsTheHoldAndACeilingEndsIt()
        {
            // The spawn is under the ceiling box, whose underside is at 3.7 - 0.5 = 3.2.
            Scene(-4f, 1f);
            Run("press Jump", "wait 10");
            // The ceiling cuts the rise short, so after only 10 frames the state is already
            // falling and Y is at most 2.21.
            Assert.IsType<FallingState>(P.currentMoveState);
            Assert.InRange(Y, 1.5f, 2.21f);
            // The player walks out from under the ceiling before Peak measures free jumps.
            Run("release Jump", "wait 30", "move 1 0", "wait 60", "move 0 0");
            float full = Peak(40), mid = Peak(10), hop = Peak(1);
            // Holding for 40, 10 and 1 frames gives a rise of roughly 3.7–4, 1.7–2.1 and 0.1–0.3
            // units above the start.
            Assert.InRange(full - 1f, 3.7f, 4f);
            Assert.InRange(mid - 1f, 1.7f, 2.1f);
            Assert.InRange(hop - 1f, 0.1f, 0.3f);
        }

        [Fact]
        public void FallingSpeedGrowsToACapFastFallsAndSteers()
        {
            Scene(0f, 30f);
            Run("wait 10");
            // The fall speed after 10 frames is compared with the speed after 70 more and 80 more
            // frames: it grows by over 5 and then stops changing at a cap.
            float early = P.currentVelocity.y;
            Run("wait 60");
            float capped = P.currentVelocity.y;
            Run("wait 10");
            Assert.True(capped < early - 5f);
            Assert.Equal(capped, P.currentVelocity.y);
            Run("move 1 -1", "wait 1");
            // Holding down doubles the capped fall speed. Holding sideways in the air moves at run
            // speed multiplied by airControlCoef.
            Assert.Equal(2f * capped, P.currentVelocity.y, 3);
            Assert.Equal(P.currentRunSpeed * P.airControlCoef, P.currentVelocity.x, 3);
            Assert.IsType<FallingState>(P.currentMoveState);
        }

        [Fact]
        public void TouchingAWallInTheAirSlidesDownItAndJumpPushesOff()
        {
            Scene(-7f, 1f);
            // Spawned 2 units from the wall, the player holds left and jumps into it.
            Run("move -1 0", "press Jump", "wait 40");
            Assert.IsType<WallSlidingState>(P.currentMoveState);
            Assert.Equal(-9.5f, X, 2);
            // While sliding, the player faces away from the wall.
            Assert.True(P.transform.right.x > 0f);
            float y = Y;
            Run("wait 20");
            Assert.True(Y < y);
            // The downward speed stays within the wall slide bounds.
            Assert.InRange(-P.gravitationalVelocity.y, P.wallSlideSpeedMin, P.wallSlideSpeedMax);
            y = Y;
            // Jump is released first so that a fresh tap, with right held, counts as a push-off
            // jump.
            Run("release Jump", "move 1 0", "tap Jump");
            Assert.IsType<JumpingState>(P.currentMoveState);
            Run("wait 5");
            Assert.True(X > -9f && Y > y);
        }

        [Fact]
        public void HoldingDownDownhillSlidesUpToTheMaximumIntoRunningAndTheClimbBackSlows()
        {
            Boot();
            // Uses the Rooftops level instead of Scene. The player runs for 170 frames and then
            // holds down while moving right to start a slide.
            Run("click Start", "click Rooftops/Play", "wait 1", "move 1 0", "wait 170", "move 1 -1", "wait 25");
            P = GameObject.Find("Player").GetComponent<PlayerMovementController>();
            var slide = Assert.IsType<FloorSlidingState>(P.currentMoveState);
            // currentMomentum is private, so it is read through Host.Get.
            float Momentum() => Host.Get<float>(slide, "currentMomentum");
            float momentum = Momentum();
            Run("wait 10");
            // Momentum rises by at least 0.5 in 10 frames without reaching the maximum, and 20
            // frames later it sits exactly at floorSlideMaxMomentum.
            Assert.InRange(Momentum(), momentum + 0.5f, P.floorSlideMaxMomentum - 0.1f);
            Run("wait 20");
            Assert.Equal(P.floorSlideMaxMomentum, Momentum());
            Assert.True(Until(() => P.currentMoveState is RunningState));
            // The slide ends in running lower down the hill, with speed above baseMoveSpeed.
            Assert.True(Y < -7.9f && P.currentRunSpeed > P.baseMoveSpeed);
            Run("move -1 0");
            Assert.True(Until(() => Y > -7f));
            // Running back uphill, the horizontal velocity is 0.64 of the run speed. It is
            // negative because the player now moves left.
            Assert.Equal(-0.64f * P.currentRunSpeed, P.movementVelocity.x, 3);
        }

        [Fact]
        public void DashFollowsInputOrLastRunWithCooldownTintAndDashJump()
        {
            Scene(-6f, 1f);
            // With no input, the dash goes in the facing direction (right at spawn) at 14.5.
            Run("tap Dash");
            Assert.IsType<DashingState>(P.currentMoveState);
            Assert.Equal(14.5f, P.movementVelocity.x);
            // The charging tint marks the cooldown. The tap after 65 frames is refused, so the
            // player stays running, and 100 frames later the ready tint returns.
            Assert.Equal(P.dashChargingColor, P.playerSprite.color);
            Run("wait 65", "tap Dash");
            Assert.IsType<RunningState>(P.currentMoveState);
            Assert.InRange(X, 7f, 9f);
            Run("wait 100");
            Assert.Equal(P.dashReadyColor, P.playerSprite.color);
            // Jumping within 5 frames of a left dash keeps horizontal speed beyond dashStrength
            // while rising.
            Run("move -1 0", "tap Dash", "wait 5", "press Jump", "wait 1");
            Assert.IsType<JumpingState>(P.currentMoveState);
            Assert.True(P.currentVelocity.x < -P.dashStrength && P.currentVelocity.y > 0f);
        }

        [Fact]
        public void RunSpeedStepsCutsOnTurnsAndDecays()
        {
            Scene(0f, 1f);
            float dt = Time.deltaTime;
            // Sets the speed, runs one update with the given direction, keep flag and up flag, and
            // asserts that the method always clears the keep flag.
            float Step(float x, float speed, bool keep = false, bool up = true)
            {
                P.currentRunSpeed = speed;
                P.HandleMovespeedUpdateFreemove(new Vector2(x, 0f), ref keep, up);
                Assert.False(keep);
                return P.currentRunSpeed;
            }
            Assert.Equal(12f, Step(1f, 12f));
            // Reversing halves 12 to 6. Reversing at 8 gives 5, not 4, so the cut has a floor of
            // 5. With no input, 12 decays by dt × 5 in one step.
            Assert.Equal(6f, Step(-1f, 12f));
            Assert.Equal(5f, Step(1f, 8f));
            Assert.Equal(12f - dt * 5f, Step(0f, 12f));
            // With keep set, the same direction holds 12. The steps that follow show that an idle
            // step keeps the last direction, so the next reverse still halves.
            Assert.Equal(12f, Step(1f, 12f, true));
            Step(0f, 12f);
            Assert.Equal(12f, Step(1f, 12f));
            Step(0f, 12f);
            Assert.Equal(6f, Step(-1f, 12f));
            // Held at 20 in the same direction, the speed drops slightly to 19.8815 in one step
            // instead of staying.
            Assert.Equal(19.8815f, Step(-1f, 20f), 4);
            P.currentRunTime = 1.5f;
            // With up false the speed stays at 5. With up true a step from 5 gives 10 and resets
            // currentRunTime to 0.
            Assert.Equal(5f, Step(-1f, 5f, up: false));
            Assert.Equal(10f, Step(-1f, 5f));
            Assert.Equal(0f, P.currentRunTime);
        }

        [Fact]
        public void CoyoteTimeJumpsOffTheLedgeAndABufferedJumpFiresOnLanding()
        {
            // The ledge box spans x 24–28 and its top is at 3, so the player starts on it.
            Scene(27f, 4f);
            Run("move 1 0");
            // Walking right off the edge at x 28 until past 28.5 gives a brief fall. A jump tapped
            // then still starts, because of coyote time.
            Assert.True(Until(() => P.currentMoveState is FallingState && X > 28.5f));
            Run("tap Jump");
            Assert.IsType<JumpingState>(P.currentMoveState);
            Assert.True(Until(() => P.currentMoveState is FallingState && Y < 2f));
            // Jump pressed just above the ground is stored while falling and fires on landing, at
            // ground height below 1.3.
            Run("press Jump", "wait 1");
            Assert.IsType<FallingState>(P.currentMoveState);
            Assert.True(Until(() => P.currentMoveState is not FallingState));
            Assert.IsType<JumpingState>(P.currentMoveState);
            Assert.True(Y < 1.3f);
        }

        [Fact]
        public void ALateJumpAfterTheCoyoteTimeDoesNotJump()
        {
            Scene(27f, 4f);
            Run("move 1 0");
            Assert.True(Until(() => P.currentMoveState is FallingState && X > 28.5f));
            // Ten more frames of falling pass the coyote window, so the tap is ignored and landing
            // gives running.
            Run("wait 10", "tap Jump");
            Assert.IsType<FallingState>(P.currentMoveState);
            Assert.True(Until(() => P.currentMoveState is not FallingState));
            Assert.IsType<RunningState>(P.currentMoveState);
        }

        [Fact]
        public void AWallJumpOffTheSameSideWaitsForTheCooldown()
        {
            Scene(0f, 1f);
            // Puts the player in a wall slide on the given side and jumps at once, without
            // stepping frames, so only the cooldown decides the result.
            IMoveState WallJump(float side)
            {
                var wall = new WallSlidingState(P, new Vector2(side, 0f), P.currentMoveState);
                P.SwitchToState(wall);
                wall.Jump();
                return P.currentMoveState;
            }
            Assert.IsType<JumpingState>(WallJump(1f));
            // A second jump off the same side is refused at once, the other side is allowed, and
            // the same side is allowed again after 7 frames.
            Assert.IsType<WallSlidingState>(WallJump(1f));
            Assert.IsType<JumpingState>(WallJump(-1f));
            Run("wait 7");
            Assert.IsType<JumpingState>(WallJump(-1f));
        }

        [Fact]
        public void AJumpDownhillIsNotLostToASlideAndOneFromASlideOnTheFlatGoesUp()
        {
            // The spawn is above the slope that runs from (12,4) down to (20,0).
            Scene(13f, 5f);
            // A jump with down held on the slope must give JumpingState instead of being swallowed
            // by a slide.
            Run("wait 10", "move 1 -1", "tap Jump");
            Assert.IsType<JumpingState>(P.currentMoveState);
            Assert.True(Until(() => P.currentMoveState is FloorSlidingState slide && slide.GetNormal().y > 0.99f));
            Run("tap Jump");
            Assert.IsType<JumpingState>(P.currentMoveState);
            // On flat ground the slide's normal points up, so the jump velocity is almost
            // vertical, with an x/y ratio of 0 to 0.1.
            Assert.InRange(P.gravitationalVelocity.x / P.gravitationalVelocity.y, 0f, 0.1f);
        }

        [Fact]
        public void ASlideLeftWithoutDownRunsOnWithSomeMomentumAndCanJump()
        {
            Scene(13f, 5f);
            // After down is released the slide lasts a few frames and then becomes running at a
            // speed of 6 to 8, kept from the slide's momentum.
            Run("wait 10", "move 1 -1", "wait 10", "move 1 0", "wait 3");
            Assert.IsType<FloorSlidingState>(P.currentMoveState);
            Run("wait 5");
            Assert.IsType<RunningState>(P.currentMoveState);
            Assert.InRange(P.currentRunSpeed, 6f, 8f);
            Run("move 1 -1", "wait 2", "tap Jump");
            Assert.IsType<JumpingState>(P.currentMoveState);
            float y = Y;
            Run("wait 5");
            Assert.True(Y > y);
        }
    }
}
