/*
 * Builds small scenes with a ground strip, a player and one or more enemies, steps the engine
 * frame by frame, and checks detection, patrol, chase, melee timing, death, the archer's arrows
 * and aim turning, the musketeer's closing aim lines and shot, and enemy marks. Scene boots and
 * creates everything inside one Host.Build, setting the player field used by later health checks.
 * The static helpers read enemy state: the current Spine animation per track, live audio clips,
 * unsigned angles, and a ranged enemy's private aim direction through reflection. Most assertions
 * depend on exact frame counts passed to Host.Step.
 */
using System;
using System.Linq;
using System.Reflection;
using Example;
using Spine.Unity;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Detection, the guard, the archer, the musketeer, marks and the placeholder target.
    /// </summary>
    public class EnemyTests : GameTest
    {
        /// <summary>
        /// Set inside Scene's build callback, so it holds the player of the most recently built
        /// scene.
        /// </summary>
        private GameObject player;

        private PlayerHealthSystem PlayerHealth => player.GetComponent<PlayerHealthSystem>();

        private void Scene(Action build)
        {
            Boot();
            // Ground, player and the caller's objects are created in one build, so enemies exist
            // together with the player they look for.
            Host.Build(() =>
            {
                LevelScenes.Ground(-30f, 30f);
                player = LevelScenes.Player(new Vector3(0f, 1f, 0f));
                build();
            });
        }

        private static string Anim(GameObject enemy, int track = 0) =>
            enemy.GetComponent<SkeletonAnimation>().AnimationState.Playing.TryGetValue(track, out var name) ? name : null;

        /// <summary>
        /// True if any live audio source currently holds a clip with this name; sources without a
        /// clip are skipped.
        /// </summary>
        private static bool Sounding(string clip) => Engine.Live<AudioSource>().Any(a => a.clip?.name == clip);

        /// <summary>
        /// Unsigned angle between two directions, from 0 to 180 degrees.
        /// </summary>
        private static float Angle(Vector2 a, Vector2 b) => Mathf.Abs(Vector2.SignedAngle(a, b));

        private static Vector2 Aim(GameObject enemy)
        {
            var ranged = enemy.GetComponent<EnemyRangedBase>();
            // Reads the non-public instance property _aimDirection; if it is not found,
            // GetProperty returns null and GetValue throws.
            return (Vector2)typeof(EnemyRangedBase).GetProperty("_aimDirection", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ranged);
        }

        [Fact]
        public void GuardSeesPlayerInRangeAndTurnsToFaceIt()
        {
            GameObject near = null, far = null;
            Scene(() =>
            {
                // The guard at x 4 turns to face the player at x 0 and starts "ready-start".
                near = LevelScenes.Guard(new Vector3(4f, 1f, 0f), 0f, 0f);
                far = LevelScenes.Guard(new Vector3(-6f, 1f, 0f), 0f, 0f, false);
            });
            Host.Step();

            Assert.True(near.transform.right.x < 0f);
            Assert.Equal("ready-start", Anim(near));
            // The guard at x -6, created with its last argument false, keeps facing left with the
            // player on its right and stays idle.
            Assert.True(far.transform.right.x < 0f);
            Assert.Equal("idle", Anim(far));
        }

        [Fact]
        public void DetectionNeedsAClearLineAndTheAimCone()
        {
            GameObject guard = null;
            Scene(() =>
            {
                guard = LevelScenes.Guard(new Vector3(4f, 1f, 0f), 0f, 0f);
                // The wall between the guard at x 4 and the player blocks sight, so the guard
                // still faces right.
                LevelScenes.Box("Wall", new Vector2(2f, 2f), new Vector2(0.5f, 4f));
            });
            Host.Step();
            Assert.True(guard.transform.right.x > 0f);

            var owner = new GameObject("Owner");
            owner.transform.position = new Vector3(-4f, 1f, 0f);
            // A detector owned by an object at (-4, 1), with range 10, the Platforms layers for
            // sight and a 30-degree limit.
            var detector = new PlayerDetector("Player", 10f, owner, Assets.Mask("Platforms"), null, 30f);
            var changes = 0;
            detector.OnPlayerDetectedChange += _ => changes++;
            // The player at (0, 1) is straight ahead at four units with nothing in the way.
            Assert.True(detector.DetectPlayer());
            player.transform.position = new Vector3(-1f, 5f, 0f);
            // At (-1, 5) the offset is (3, 4), about 53 degrees up, outside the 30-degree limit,
            // so the player is not detected.
            Assert.False(detector.DetectPlayer());
            // Direction stops at the 30-degree limit instead of following the player to 53
            // degrees.
            Assert.Equal(30f, Angle(Vector2.right, detector.Direction), 3);
            // OnPlayerDetectedChange fired twice, once for finding the player and once for losing
            // them.
            Assert.Equal(2, changes);
        }

        [Fact]
        public void GuardPatrolsNoticesChasesAndHits()
        {
            GameObject guard = null;
            Scene(() => guard = LevelScenes.Guard(new Vector3(9f, 1f, 0f), 2f, 2f, false));
            Host.Step(30);
            // After 30 frames the patrolling guard, which started at x 9, has walked left to
            // somewhere between 7 and 8.9.
            Assert.InRange(guard.transform.position.x, 7f, 8.9f);
            Assert.Equal("walk", Anim(guard));

            // The player walks right for 30 frames and then stops; 20 frames later the guard has
            // noticed and is in "ready".
            Run("move 1 0", "wait 30", "move 0 0", "wait 20");
            Assert.Equal("ready", Anim(guard));
            Run("wait 120");
            // After the chase the guard stands 1.1 to 1.25 units to the right of the player and
            // has struck once, taking health from 5 to 4.
            Assert.InRange(guard.transform.position.x - player.transform.position.x, 1.1f, 1.25f);
            Assert.Equal(4, PlayerHealth.Health);
        }

        [Fact]
        public void PatrolStaysInBoundsAndWaitsAtEachEnd()
        {
            GameObject guard = null;
            Scene(() => guard = LevelScenes.Guard(new Vector3(20f, 1f, 0f), 1f, 1f));
            var xs = Enumerable.Range(0, 240).Select(_ =>
            {
                Host.Step();
                return guard.transform.position.x;
            }).ToList();

            // The patrol from x 20 with both arguments 1 keeps between 19 and 21 and reaches both
            // ends.
            Assert.InRange(xs.Min(), 19f, 19.1f);
            Assert.InRange(xs.Max(), 20.9f, 21f);
            var atRight = xs.Count(x => x == 21f);
            // About 60 of the 240 sampled frames sit exactly at x 21, the pause at the right end.
            Assert.InRange(atRight, 58, 62);
        }

        [Fact]
        public void ChaseStopsAtTheLedge()
        {
            GameObject guard = null;
            Scene(() =>
            {
                LevelScenes.Box("Platform", new Vector2(5f, 0.75f), new Vector2(4f, 1.5f));
                guard = LevelScenes.Guard(new Vector3(4.5f, 2.5f, 0f), 0f, 0f, false);
            });
            Host.Step(120);

            // With the player on the ground at x 0, the guard on the raised box stays in "ready"
            // and stops between x 3.5 and 3.6 instead of walking off.
            Assert.Equal("ready", Anim(guard));
            Assert.InRange(guard.transform.position.x, 3.5f, 3.6f);
        }

        [Fact]
        public void GuardHitLandsInLateUpdateAndNotFromAGuardThatDied()
        {
            GameObject dying = null, living = null;
            Scene(() =>
            {
                dying = LevelScenes.Guard(new Vector3(1.2f, 1f, 0f), 0f, 0f, false);
                living = LevelScenes.Guard(new Vector3(-1.2f, 1f, 0f), 0f, 0f);
            });
            Host.Step();

            void Strike(GameObject guard)
            {
                var state = guard.GetComponent<SkeletonAnimation>().AnimationState;
                // Starts "attack" on track 1 and advances it 0.31 seconds, which passes the point
                // where the strike fires.
                state.SetAnimation(1, "attack", false);
                state.Update(0.31f);
            }

            Strike(dying);
            // The guard dies in the same frame as its strike, before the frame is stepped, and the
            // strike never reaches the player.
            dying.GetComponent<HealthSystem>().DealDamage(3);
            Host.Step();
            Assert.Equal(5, PlayerHealth.Health);

            Strike(living);
            // The living guard's strike does not hurt at once; the damage appears only after the
            // next Host.Step.
            Assert.Equal(5, PlayerHealth.Health);
            Host.Step();
            Assert.Equal(4, PlayerHealth.Health);
        }

        [Fact]
        public void DeathPlaysItsAnimationThenDestroys()
        {
            GameObject guard = null;
            Scene(() => guard = LevelScenes.Guard(new Vector3(20f, 1f, 0f), 0f, 0f));
            Host.Step();
            guard.GetComponent<HealthSystem>().DealDamage(3);

            // Lethal damage switches to the "death" animation and disables the collider at once.
            Assert.Equal("death", Anim(guard));
            Assert.False(guard.GetComponent<Collider2D>().enabled);
            Host.Step(47);
            // The body survives 47 more frames and is destroyed within the next two.
            Assert.True(guard);
            Host.Step(2);
            Assert.False(guard);
        }

        [Fact]
        public void ArcherShootsArrowsThatFlyAndHurt()
        {
            GameObject archer = null;
            Scene(() => archer = LevelScenes.Archer(new Vector3(8f, 1f, 0f), false));
            // The first arrow exists by frame 62, with the archer playing "shoot".
            Host.Step(62);
            var arrow = GameObject.Find("Arrow (Clone)");
            Assert.NotNull(arrow);
            Assert.Equal("shoot", Anim(archer));
            var from = arrow.transform.position.x;
            Host.Step();
            // The arrow moves left, toward the player at x 0.
            Assert.True(arrow.transform.position.x < from);
            Host.Step(40);
            Assert.False(arrow);
            // Within 40 frames the arrow hits, is removed and costs the player one health point.
            Assert.Equal(4, PlayerHealth.Health);
        }

        [Fact]
        public void AimTurnsNoFasterThanItsSpeed()
        {
            GameObject archer = null;
            // From (10, 7), the player at (0, 1) lies at atan(6 / 10) ≈ 31 degrees below straight
            // left.
            Scene(() => archer = LevelScenes.Archer(new Vector3(10f, 7f, 0f), false));
            var last = Vector2.left;
            for (var i = 1; i <= 20; i++)
            {
                Host.Step();
                // Aim never turns more than about 2 degrees per frame.
                Assert.InRange(Angle(last, Aim(archer)), 0f, 2.01f);
                last = Aim(archer);
                // Five frames of 2 degrees each give 10 degrees.
                if (i == 5) Assert.Equal(10f, Angle(Vector2.left, last), 1);
            }
            // The aim stops at about 31 degrees, facing the player, instead of turning the 40
            // degrees that 20 frames would allow.
            Assert.Equal(31f, Angle(Vector2.left, last), 1);
        }

        [Fact]
        public void MusketeerLinesCloseInThenTheShotHurts()
        {
            GameObject musketeer = null;
            Scene(() => musketeer = LevelScenes.Musketeer(new Vector3(8f, 1f, 0f), false, true));
            Host.Step(92);
            var lines = musketeer.transform.GetComponentsInChildren<LineRenderer>();
            // By frame 92 every aim line under the musketeer is visible.
            Assert.All(lines, l => Assert.True(l.enabled));
            var spread = lines[1].positions[0].y;
            Host.Step(30);
            // Over the next 30 frames the second line's start point moves toward the middle by at
            // least 0.3 and stays above 0.1; no shot has landed yet.
            Assert.InRange(lines[1].positions[0].y, 0.1f, spread - 0.3f);
            Assert.Equal(5, PlayerHealth.Health);
            Host.Step(31);
            Assert.All(lines, l => Assert.False(l.enabled));
            // After 31 more frames the lines are hidden, the shot has cost one point, and fire and
            // trail objects have been spawned.
            Assert.Equal(4, PlayerHealth.Health);
            Assert.NotNull(GameObject.Find("Musket fire (Clone)"));
            Assert.NotNull(GameObject.Find("Musket trail (Clone)"));
            Assert.False(Sounding("Reload"));
            Host.Step(57);
            // The reload sound starts only 57 frames after the shot.
            Assert.True(Sounding("Reload"));
        }

        [Fact]
        public void BlockStopsOnlyTheBlockableShot()
        {
            int Shot(bool blockable, string command)
            {
                // Each call builds a fresh scene through Scene, which boots again, so the two
                // cases do not share state.
                Scene(() => LevelScenes.Musketeer(new Vector3(8f, 1f, 0f), false, blockable));
                Host.Step(145);
                Run(command, "wait 10");
                return PlayerHealth.Health;
            }

            // Holding Block just before the shot saves the point only when the shot is blockable.
            Assert.Equal(5, Shot(true, "press Block"));
            Assert.Equal(4, Shot(false, "press Block"));
        }

        [Fact]
        public void MusketeerDeathCancelsThePendingShot()
        {
            GameObject musketeer = null;
            Scene(() => musketeer = LevelScenes.Musketeer(new Vector3(8f, 1f, 0f), false, true));
            Host.Step(140);
            // Two damage points at frame 140 kill the musketeer before its shot.
            musketeer.GetComponent<HealthSystem>().DealDamage(2);
            Host.Step(60);
            Assert.Equal(5, PlayerHealth.Health);
            // No shot lands and no muzzle fire spawns after death.
            Assert.Null(GameObject.Find("Musket fire (Clone)"));
        }

        [Fact]
        public void MarkedGuardShowsItsMarkAndTheTargetDiesPinkOnContact()
        {
            Boot();
            Run("click Start", "click Dojo", "wait 1");
            // In the Dojo level a skull mark is shown.
            Assert.NotNull(GameObject.Find("Skull mark (Clone)"));
            var target = GameObject.Find("Target");
            Run("move 1 0", "wait 90");
            Assert.True(target.GetComponent<HealthSystem>().IsDead);
            // Walking into the target kills it and tints it (1, 0, 0.5, 0.3).
            Assert.Equal(new Color(1f, 0f, 0.5f, 0.3f), target.GetComponent<SpriteRenderer>().color);
        }

        [Fact]
        public void SetMarkReplacesOrAddsAndClearMarkRemoves()
        {
            GameObject guard = null;
            Scene(() => guard = LevelScenes.Guard(new Vector3(20f, 1f, 0f), 0f, 0f));
            var enemy = guard.GetComponent<EnemyBase>();
            // Reads the private mark anchor; marks are created as its children.
            var point = Host.Get<Transform>(enemy, "_markPoint");
            GameObject a = Host.Prefab("A"), b = Host.Prefab("B");

            enemy.SetMark(a);
            // With false as the second argument, B is added next to A.
            enemy.SetMark(b, false);
            Host.Step();
            Assert.Equal(new[] { "A (Clone)", "B (Clone)" }, point.children.Select(t => t.name));
            // A call without that argument replaces every existing mark, leaving a single new A.
            enemy.SetMark(a);
            Host.Step();
            Assert.Equal(new[] { "A (Clone)" }, point.children.Select(t => t.name));
            enemy.ClearMark();
            Host.Step();
            // ClearMark leaves no children under the mark point.
            Assert.Equal(0, point.childCount);
        }
    }
}
