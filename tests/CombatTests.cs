/*
 * Drives the player through the Dojo level and checks combat: melee hits that land from animation
 * events, montage clip choice, blocking, the action cooldown, shuriken throws and their aim,
 * invincibility blinking after a hit, and pickups. Each scenario first calls Play, which boots the
 * game, clicks through to the level and caches the player, so the lookup properties read live
 * components only after that. Guards spawns extra enemies when a test needs its own targets. Frame
 * timing comes from "wait" commands, so the asserted frame counts are part of what is checked.
 */
using System.Collections.Generic;
using System.Linq;
using Animation;
using Example;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Melee through animation events, block, shurikens, invincibility after a hit, pickups.
    /// </summary>
    public class CombatTests : GameTest
    {
        /// <summary>
        /// Assigned only in Play; the lookup properties below fail before Play has run.
        /// </summary>
        private GameObject _player;

        private PlayerCombatController Combat => _player.GetComponent<PlayerCombatController>();

        private PlayerHealthSystem Health => _player.GetComponent<PlayerHealthSystem>();

        /// <summary>
        /// Name of the clip on animator layer 1, or null when that layer plays nothing; every Clip
        /// assertion compares against this layer.
        /// </summary>
        private string Clip => _player.GetComponent<Animator>().CurrentClip(1)?.name;

        /// <summary>
        /// Reads the first SpriteRenderer under the player, so the blink assertions track that
        /// renderer's alpha alone.
        /// </summary>
        private float Alpha => _player.GetComponentInChildren<SpriteRenderer>().color.a;

        private static ShurikenController[] Flying => Engine.Live<ShurikenController>().ToArray();

        /// <summary>
        /// Text of the first live HUD label with this object name; First throws if no such label
        /// exists.
        /// </summary>
        private static string Hud(string name) => Engine.Live<TMP_Text>().First(t => t.name == name).text;

        private void Play()
        {
            // The player is looked up only after the scene change and one waited frame, so the
            // object found belongs to the loaded level.
            Boot();
            Run("click Start", "click Dojo", "wait 1");
            _player = GameObject.Find("Player");
        }

        private static HealthSystem[] Guards(params float[] xs)
        {
            var guards = new List<GameObject>();
            // Guards are created inside Host.Build at height 1, and the returned health systems
            // keep the order of xs.
            Host.Build(() => guards.AddRange(xs.Select(x => LevelScenes.Guard(new Vector3(x, 1f, 0f), 0f, 0f, false))));
            return guards.Select(g => g.GetComponent<HealthSystem>()).ToArray();
        }

        [Fact]
        public void AttackHitsEveryEnemyInReachOncePerSwing()
        {
            Play();
            // Both guards, at x 1.5 and 2.1, stand within one swing's reach of the player.
            var guards = Guards(1.5f, 2.1f);
            Run("tap Attack", "wait 3");
            Assert.Equal("Attack", Clip);
            // Three frames into the swing the clip is playing but nobody is hurt yet, because
            // damage waits for the animation event.
            Assert.Equal(new[] { 3, 3 }, guards.Select(g => g.Health));
            Run("wait 20");
            // Twenty frames later each guard has lost exactly one point: the swing hits every
            // target once, not once per overlapping frame.
            Assert.Equal(new[] { 2, 2 }, guards.Select(g => g.Health));
            // A second swing after the first has ended takes each guard down to 1.
            Run("wait 10", "tap Attack", "wait 20");
            Assert.Equal(new[] { 1, 1 }, guards.Select(g => g.Health));
        }

        [Fact]
        public void MontagesFollowPriorityConditionsAndEnd()
        {
            Play();
            // Pressing Jump during the attack switches the montage to its air variant.
            Run("tap Attack", "wait 5", "press Jump", "wait 3");
            Assert.Equal("Attack air", Clip);
            Run("release Jump", "wait 12", "tap Block");
            Assert.Equal("Block", Clip);
            Run("wait 12", "tap Throw");
            // Throw while blocking still launches a shuriken but leaves the Block clip playing.
            Assert.Equal(("Block", 1), (Clip, Flying.Length));
            Run("wait 40");
            Assert.False(_player.GetComponent<AnimationSystem>().PlayingMontage);
            // Once every montage has ended, layer 1 falls back to the "Reset" clip.
            Assert.Equal("Reset", Clip);
        }

        [Fact]
        public void MontageChoosesTheFirstClipWhoseConditionsAllHold()
        {
            var animator = Host.Add<Animator>(new GameObject("Animated"));
            // Every condition shares the same comparison values (bool true, int 2, float 0.5), so
            // only the parameter, type and operator differ.
            AnimationCondition If(string name, AnimationCondition.ParameterType type, AnimationCondition.Operator op) => new()
            {
                parameterName = name, type = type, comparisonOperator = op, boolValue = true, intValue = 2, floatValue = 0.5f
            };
            var montage = Host.Asset<MultiStateMontage>("Montage");
            // Clip A needs n > 2 and f < 0.5; clip B needs b != true and n != 2.
            Host.Set(montage, "montageData", new List<MontageData>
            {
                new() { animation = new AnimationClip("A", 1f, false), conditions = new()
                {
                    If("n", AnimationCondition.ParameterType.Int, AnimationCondition.Operator.Greater),
                    If("f", AnimationCondition.ParameterType.Float, AnimationCondition.Operator.Less)
                } },
                new() { animation = new AnimationClip("B", 1f, false), conditions = new()
                {
                    If("b", AnimationCondition.ParameterType.Bool, AnimationCondition.Operator.NotEqual),
                    If("n", AnimationCondition.ParameterType.Int, AnimationCondition.Operator.NotEqual)
                } }
            });
            string Pick(int n, float f, bool b)
            {
                animator.SetInteger("n", n);
                animator.SetFloat("f", f);
                animator.SetBool("b", b);
                // Null when no entry's conditions all hold.
                return montage.GetAnimationClip(animator)?.name;
            }
            // n 3 and f 0.2 satisfy A; B also holds, but A comes first in the list and wins.
            Assert.Equal("A", Pick(3, 0.2f, false));
            // f 0.5 fails "less than 0.5", so A drops out and B matches (false != true, 3 != 2).
            Assert.Equal("B", Pick(3, 0.5f, false));
            Assert.Equal("B", Pick(1, 0.2f, false));
            // n 2 fails A's "greater than 2" and B's "not equal to 2", so no clip is chosen.
            Assert.Null(Pick(2, 0.2f, false));
            // b true fails B, and n 1 already fails A.
            Assert.Null(Pick(1, 0.2f, true));
        }

        [Fact]
        public void BlockStopsAHitForAWhile()
        {
            Play();
            int blocked = 0;
            Health.OnHitBlocked += () => blocked++;
            Run("tap Block", "wait 10");
            Assert.Equal("Block", Clip);
            // While blocking, DealDamage returns false, health stays at 5 and OnHitBlocked fires
            // once.
            Assert.False(Health.DealDamage(1));
            Assert.Equal((5, 1), (Health.Health, blocked));
            // A blocked hit also advances the parry objective on the HUD.
            Assert.Contains(Engine.Live<TMP_Text>(), t => t.text == "Parry attacks: 1/2");
            // Unblockable damage ignores the block: it returns true and costs a point, but does
            // not count as blocked.
            Assert.True(Health.DealDamage(1, DamageType.Unblockable));
            Assert.Equal((4, 1), (Health.Health, blocked));
            Run("wait 30");
            // Forty frames after the tap the block has run out by itself.
            Assert.False(Health.IsBlocking);
        }

        [Fact]
        public void ActionsShareACooldownThatABlockedHitClears()
        {
            Play();
            // A throw ten frames into an attack is refused, so no shuriken is flying.
            Run("tap Attack", "wait 10", "tap Throw");
            Assert.Empty(Flying);
            Run("wait 15", "tap Attack");
            // Twenty-five frames in, an attack tap is still refused and layer 1 shows "Reset";
            // five frames later the attack starts.
            Assert.Equal("Reset", Clip);
            Run("wait 5", "tap Attack");
            Assert.Equal("Attack", Clip);

            Run("wait 40", "tap Block", "wait 40", "tap Block");
            // A second block tapped forty frames after the first is refused.
            Assert.False(Health.IsBlocking);
            Run("wait 30", "tap Block", "wait 2");
            // This hit lands during the block, so it is blocked, and that clears the cooldown: the
            // attack right after starts and ends the block.
            Health.DealDamage(1);
            Run("tap Attack");
            Assert.Equal("Attack", Clip);
            Assert.False(Health.IsBlocking);
            Run("wait 30", "tap Block");
            Assert.True(Health.IsBlocking);
        }

        [Fact]
        public void ThrownShurikenHitsTheEnemyItMeets()
        {
            Play();
            var target = GameObject.Find("Target").GetComponent<HealthSystem>();
            // The cursor is placed before the throw, and the throw aims at it.
            Run("mouse 1680 405", "tap Throw");
            Assert.Single(Flying);
            // A throw uses up one of the three starting shurikens, and the HUD count follows at
            // once.
            Assert.Equal((2, "2"), (Combat.ShurikenAmount, Hud("Count")));
            Run("wait 40");
            Assert.True(target.IsDead);
            // The shuriken is removed after it hits the target.
            Assert.Empty(Flying);
        }

        [Fact]
        public void ThrowsAreClampedAndAnEmptyThrowSignalsWithoutCooldown()
        {
            Play();
            // With the gamepad active and no stick input, the throw goes straight right (0
            // degrees).
            Run("pad", "tap Throw pad");
            Assert.Equal(0f, Vector2.SignedAngle(Vector2.right, Flying[0].transform.right), 1);
            Run("wait 20", "mouse 960 1080", "tap Throw");
            // A cursor throw at this position comes out at 75 degrees.
            Assert.Equal(75f, Vector2.SignedAngle(Vector2.right, Flying.Last().transform.right), 2);
            Run("wait 20", "aim 0.8 0.6", "tap Throw pad");
            // Stick (0.8, 0.6) throws at atan2(0.6, 0.8) ≈ 36.87 degrees.
            Assert.Equal(36.87f, Vector2.SignedAngle(Vector2.right, Flying.Last().transform.right), 1);
            // The three starting shurikens are spent, so this leaves two.
            Combat.AddShuriken(2);

            // In flick mode, moving the stick from rest to (0.6, 0.8) throws on its own at ≈ 53.13
            // degrees, with no Throw tap.
            Run("wait 20", "aim 0 0", "tap ToggleFlick", "aim 0.6 0.8", "wait 1");
            Assert.Equal(53.13f, Vector2.SignedAngle(Vector2.right, Flying.Last().transform.right), 1);
            Run("wait 30");
            Assert.Equal(1, Combat.ShurikenAmount);
            // A second flick from rest and back spends the last shuriken before flick mode is
            // switched off.
            Run("aim 0 0", "wait 1", "aim 0.6 0.8", "wait 1", "aim 0 0", "tap ToggleFlick");
            Assert.Equal(0, Combat.ShurikenAmount);

            int empty = 0;
            Combat.OnShurikensEmptyThrowAttempt += () => empty++;
            // With no shurikens, Throw only raises OnShurikensEmptyThrowAttempt and sets no
            // cooldown, so the attack tapped right after plays.
            Run("wait 30", "tap Throw", "tap Attack");
            Assert.Equal((1, "Attack"), (empty, Clip));
        }

        [Fact]
        public void AHitMakesThePlayerBlinkUnhurtForAWhile()
        {
            Play();
            Health.DealDamage(1);
            Run("wait 1");
            // One frame after a hit the sprite is dimmed to alpha 0.3; seven frames later the
            // blink shows it full again.
            Assert.Equal(0.3f, Alpha);
            Run("wait 7");
            Assert.Equal(1f, Alpha);
            Assert.False(Health.DealDamage(1));
            Run("wait 80");
            // 88 frames after the hit the player is still invincible, so the hit at eight frames
            // was rejected and health is still 4.
            Assert.Equal((4, true), (Health.Health, Health.IsInvincible));
            Run("wait 12");
            Assert.Equal(1f, Alpha);
            // By 100 frames invincibility has ended and damage lands again.
            Assert.True(Health.DealDamage(1));
        }

        [Fact]
        public void PickupsAddShurikensAndCountForStealing()
        {
            Play();
            var pickups = Engine.Live<ShurikenPickup>().Select(p => p.gameObject).ToArray();
            var pickup = pickups.First(p => p.transform.position.x == 24f);
            // Only the pickup at x 24 shows its text label; the one at x 28 has it disabled.
            Assert.True(pickup.GetComponentInChildren<TMP_Text>().enabled);
            Assert.False(pickups.First(p => p.transform.position.x == 28f).GetComponentInChildren<TMP_Text>().enabled);

            _player.transform.position = new Vector3(24f, 1f, 0f);
            Run("wait 2");
            // The x 24 pickup adds three shurikens to the starting three.
            Assert.Equal((6, "6"), (Combat.ShurikenAmount, Hud("Count")));
            // Unity's overloaded bool check is false once the collected pickup has been destroyed.
            Assert.False(pickup);
            _player.transform.position = new Vector3(12f, 1f, 0f);
            Run("wait 2");
            // In the level tests, the two items counted for stealing are reached at x 12 and at
            // (-6.5, 5.5).
            Assert.Contains(Engine.Live<TMP_Text>(), t => t.text == "Steal all items: 1/2");
        }
    }
}
