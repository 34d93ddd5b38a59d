/*
 * Plays whole levels through menu clicks and input commands and checks the level flow: the timer
 * starting on the first input, objective rows on the HUD, mandatory and optional objectives,
 * winning and losing, best times with medals and their saving, pause, death and restart, and HUD
 * animations. Play boots and opens a level from the selection screen, and Put moves the player and
 * steps one frame so triggers react. Objectives, Player and Rows are looked up again on each
 * access, so they follow the new objects created by a restart or scene change.
 */
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Level start, objectives, level end, best times and medals, pause, death (by the kill zone)
    /// and the HUD.
    /// </summary>
    public class LevelTests : GameTest
    {
        /// <summary>
        /// A fresh lookup each time, so after a restart it returns the new LevelObjectives.
        /// </summary>
        private static LevelObjectives Objectives => Object.FindFirstObjectByType<LevelObjectives>();
        private static GameObject Player => GameObject.Find("Player");
        /// <summary>
        /// Objective rows in the order the engine lists them live, which the assertions treat as
        /// the on-screen order.
        /// </summary>
        private static ObjectiveUI[] Rows => Engine.Live<ObjectiveUI>().ToArray();

        private static void Put(GameObject go, float x, float y)
        {
            go.transform.position = new Vector3(x, y, 0f);
            // One step after the move lets triggers and objectives react to the new position.
            Host.Step();
        }

        private void Play(string level)
        {
            Boot();
            // The level button is found by the "{level}/Play" path, and a waited frame lets the
            // level load.
            Run("click Start", $"click {level}/Play", "wait 1");
        }

        [Fact]
        public void LevelStartShowsTheHudAndTheTimerStartsOnTheFirstInput()
        {
            Play("Dojo");
            var hud = UIManager.GetView<HUDView>();
            Assert.Equal(new[] { "HUDView" }, Shown());
            Assert.Equal(5, hud.hpUI.fgStrokes.Count(s => s.enabled));
            Assert.Equal("3", hud.shurikenUI.shurikenCountText.text);
            Assert.Equal(6, Rows.Length);
            Run("wait 30");
            // Thirty idle frames leave the timer at 0; it starts only on the first input.
            Assert.Equal(0f, Objectives.LevelTime);
            Run("tap Jump", "wait 60", "tap Pause", "wait 1");
            // Jump, 60 waited frames and the Pause frame make 61 frames, so LevelTime is 61/60 ≈
            // 1.0167 seconds.
            Assert.Equal(61 / 60f, Objectives.LevelTime, 4);
            // The four timer fields together read "0:01.016", so the milliseconds are cut off, not
            // rounded to .017.
            Assert.Equal("0:01.016", string.Concat(new[] { hud.timerUI.timeText, hud.timerUI.timeMili1, hud.timerUI.timeMili2, hud.timerUI.timeMili3 }.Select(t => t.text)));
        }

        [Fact]
        public void ObjectivesCountKillsMarksPickupsAndTheDestinationOnTheHud()
        {
            Play("Dojo");
            var guard = GameObject.Find("Guard");
            // The guard's first child holds one object, its mark.
            Assert.Equal(1, guard.transform.children[0].childCount);
            Assert.Equal(new[] { "Reach the end destination", "Kill all enemies: 0/4", "Kill enemies: 0/2",
                "Kill all marked <sprite name=\"Icon_Skull\"> enemies: 0/1", "Steal all items: 0/2", "Parry attacks: 0/2" },
                Rows.Select(r => r.text.text));

            guard.GetComponent<HealthSystem>().DealDamage(10);
            GameObject.Find("Archer").GetComponent<HealthSystem>().DealDamage(10);
            // The two counted pickups are reached at x 12 and at (-6.5, 5.5).
            Put(Player, 12f, 1f);
            Put(Player, -6.5f, 5.5f);
            Assert.Equal(new[] { "Reach the end destination", "Kill all enemies: 2/4", "Kill enemies: 2/2",
                "Kill all marked <sprite name=\"Icon_Skull\"> enemies: 1/1", "Steal all items: 2/2", "Parry attacks: 0/2" },
                Rows.Select(r => r.text.text));
            // Rows whose objective is complete get strikethrough text and completeColor; the
            // others stay unchanged.
            Assert.Equal(new[] { false, false, true, true, true, false }, Rows.Select(r => r.text.fontStyle == FontStyles.Strikethrough));
            Assert.Equal(new[] { false, false, true, true, true, false }, Rows.Select(r => r.text.color.Equals(r.completeColor)));

            var destination = Object.FindFirstObjectByType<ObjectiveReachTheDestination>();
            Put(Player, 36f, 1f);
            Assert.True(destination.IsComplete);
            Assert.Equal((FontStyles.Strikethrough, Rows[0].completeColor), (Rows[0].text.fontStyle, Rows[0].text.color));
            Put(Player, 0f, 1f);
            // Leaving the destination makes that objective incomplete again, and its row goes back
            // to normal style and defaultColor.
            Assert.True(destination.IsIncomplete);
            Assert.Equal((FontStyles.Normal, Rows[0].defaultColor), (Rows[0].text.fontStyle, Rows[0].text.color));
        }

        [Fact]
        public void AMandatoryDashThroughAShotMustComeBeforeTheDestinationWins()
        {
            Play("Rooftops");
            Run("tap Block");
            Put(Player, 6f, 1f);
            // Reaching the destination at (44, -8) does not end the level while the mandatory dash
            // objective is still open.
            Put(Player, 44f, -8f);
            Assert.True(Objectives.IsLevelActive);
            Put(Player, 48f, -8f);
            // The shot comes about 145 frames after reaching x 48; dashing through it costs no
            // health and completes the dash objective.
            Run("wait 145", "tap Dash", "wait 10");
            var health = Player.GetComponent<PlayerHealthSystem>();
            Assert.Equal(5, health.Health);
            Assert.Equal(new[] { "Steal items: 1/1", "Dash through musket shots: 1/1" }, Rows.Skip(1).Select(r => r.text.text));
            Assert.All(Rows.Skip(1), r => Assert.Equal(FontStyles.Strikethrough, r.text.fontStyle));
            Run("wait 60");
            // Once the dash is over, the same kind of shot, UnblockableDodgeable, hurts again.
            Assert.True(health.DealDamage(1, DamageType.UnblockableDodgeable));
            Put(Player, 44f, -8f);
            Assert.Contains("LevelBeatView", Shown());
        }

        [Fact]
        public void WalkingToTheDestinationWinsAndNextLevelLoads()
        {
            Play("Dojo");
            Run("move 1 0", "wait 300");
            var end = UIManager.GetView<LevelBeatView>();
            Assert.Contains("LevelBeatView", Shown());
            // With no earlier best, the final time becomes the best time, and it earns gold.
            Assert.Equal(("Final time:\n0:03.733", "Best time:\n0:03.733", "Gold medal"), (end.timeText.text, end.bestTimeText.text, end.medalImage.sprite.name));
            // The level-end screen stops game time.
            Assert.Equal(0f, Time.timeScale);
            Assert.True(end.nextLevelButton.interactable);
            Run("move 0 0", "click NextLevel", "wait 1");
            // Next level loads "Level2" and sets time back to normal speed.
            Assert.Equal(("Level2", 1f, "HUDView"), (SceneManager.GetActiveScene().name, Time.timeScale, string.Join(",", Shown())));
        }

        [Fact]
        public void ANewBestGoesToLevelSelectionAndSurvivesARestart()
        {
            // An earlier best of 50 seconds is stored, so the new run has to beat it.
            SaveBestTime("Dojo", 50f);
            Play("Dojo");
            Run("tap Jump", "wait 300");
            Objectives.EndLevel(true, "test");
            // 300 frames after the first input give 5 seconds, which replaces the best of 50.
            Assert.Equal(5f, GameManager.Instance.GetLevelPB("Dojo"));
            Run("click MainMenu", "wait 1", "click Start");
            var button = Engine.Live<LevelButtonUI>().First();
            Assert.Equal(("0:05.000", "Gold medal"), (button.levelPB.text, button.levelMedal.sprite.name));
            Run("quit");
            Boot();
            // The best time survives quitting and booting again.
            Assert.Equal(5f, GameManager.Instance.GetLevelPB("Dojo"));
        }

        [Fact]
        public void PauseShowsTheBestTimeStopsTimeAndInputAndItsButtonsWork()
        {
            SaveBestTime("Dojo", 30.5f);
            Play("Dojo");
            Run("tap ToggleFlick", "tap Jump", "wait 30", "tap Pause");
            var pause = UIManager.GetView<PauseMenuView>();
            // A best of 30.5 seconds is shown and earns silver; pausing sets the time scale to 0.
            Assert.Equal(("Best time:\n0:30.500", "Silver medal", 0f), (Text(pause, "Best"), pause.medalImage.sprite.name, Time.timeScale));
            var time = Objectives.LevelTime;
            Run("move 1 0", "wait 10");
            Assert.Equal(time, Objectives.LevelTime);
            // While paused, the held move changes neither time nor the Move action.
            Assert.False(Assets.Action("Move").action.IsPressed());
            Run("pad", "aim 1 0", "wait 1", "aim 0 0");
            // Flick mode was on, but a stick flick while paused throws nothing: the count stays at
            // three.
            Assert.Equal(3, Player.GetComponent<PlayerCombatController>().ShurikenAmount);
            Run("tap Cancel", "wait 1");
            Assert.Equal((1f, "HUDView"), (Time.timeScale, string.Join(",", Shown())));
            // After resuming, the move that was held during the pause counts as pressed again.
            Assert.True(Assets.Action("Move").action.IsPressed());
            Run("tap Pause", "click Resume");
            Assert.Equal((1f, "HUDView"), (Time.timeScale, string.Join(",", Shown())));

            var objectives = Objectives;
            Run("tap Pause", "click Restart", "wait 1");
            // Restart from the pause menu makes a new LevelObjectives; the tuple also stores it
            // for the next check.
            Assert.NotSame(objectives, objectives = Objectives);
            Assert.Equal((1f, "HUDView"), (Time.timeScale, string.Join(",", Shown())));
            // The Restart input restarts the level directly, without the pause menu.
            Run("tap Restart", "wait 1");
            Assert.NotSame(objectives, Objectives);
            Run("tap Pause", "click MainMenu", "wait 1");
            Assert.Equal((0, 1f, "MainMenuView"), (SceneManager.GetActiveScene().buildIndex, Time.timeScale, string.Join(",", Shown())));
        }

        [Fact]
        public void DeathStopsTheTimerAndShowsTheDeathScreen()
        {
            Play("Dojo");
            // Walking left for 200 frames carries the player into the kill zone.
            Run("move -1 0", "wait 200");
            Assert.Equal((0f, "DiedMenuView,HUDView"), (Time.timeScale, string.Join(",", Shown())));
            Assert.False(Objectives.IsLevelActive);
            // After death the player's Animator uses unscaled time, so it keeps animating while
            // time is stopped.
            Assert.Equal(AnimatorUpdateMode.UnscaledTime, Player.GetComponent<Animator>().updateMode);
            Run("click Restart", "wait 1");
            // Restart resets the timer to 0 and hides the death screen.
            Assert.Equal((1f, "HUDView", 0f), (Time.timeScale, string.Join(",", Shown()), Objectives.LevelTime));
            // Move is released and pressed again, so the restarted level sees a new press.
            Run("move 0 0", "move -1 0", "wait 200", "click MainMenu", "wait 1");
            Assert.Equal((0, "MainMenuView"), (SceneManager.GetActiveScene().buildIndex, string.Join(",", Shown())));
        }

        [Fact]
        public void HudFollowsHealthAndShurikensAndPulses()
        {
            Play("Dojo");
            var hud = UIManager.GetView<HUDView>();
            Player.GetComponent<HealthSystem>().DealDamage(2);
            // Two damage points from five leave the first three strokes lit.
            Assert.Equal(new[] { true, true, true, false, false }, hud.hpUI.fgStrokes.Select(s => s.enabled));
            Run("wait 23");
            // The colors are compared as ToString text, so they need to match only to the printed
            // precision.
            Assert.Equal(hud.hpUI.bgWarnColor.ToString(), hud.hpUI.bgStrokes[0].color.ToString());
            Run("wait 30");
            Assert.Equal(hud.hpUI.bgBaseColor, hud.hpUI.bgStrokes[4].color);

            var shurikens = hud.shurikenUI;
            // The three shuriken icons are rotated 0, 12 and 24 degrees.
            Assert.Equal(new[] { 0f, 12f, 24f }, shurikens.shurikenRoot.children.Select(t => Mathf.Round(t.rotation.eulerAngles.z)));
            Run("tap Throw", "wait 20", "tap Throw", "wait 20", "tap Throw", "wait 20");
            Assert.Equal(("0", 0), (shurikens.shurikenCountText.text, shurikens.shurikenRoot.childCount));
            Run("tap Throw", "wait 23");
            // A throw with none left turns the bottom shuriken image to the warning color.
            Assert.Equal(shurikens.shurikenWarnColor.ToString(), shurikens.bottomShurikenImg.color.ToString());
            Run("wait 30");
            Player.GetComponent<PlayerCombatController>().AddShuriken(2);
            Run("wait 23");
            // Adding two brings back two icons and flashes the brush stroke in the add color.
            Assert.Equal(("2", 2, shurikens.shurikenAddColor.ToString()), (shurikens.shurikenCountText.text, shurikens.shurikenRoot.childCount, shurikens.brushStrokeImg.color.ToString()));
        }

        [Fact]
        public void OptionalCompletionGoesOnAndMandatoryFailureLosesWithAFailedRow()
        {
            Play("Dojo");
            // This objectives UI is added after the level's objectives exist.
            Host.Add<ObjectivesUI>(new GameObject("Shown before its objectives"));
            Run("wait 2");
            Put(Player, 36f, 1f);
            Run("tap Attack", "wait 30");
            GameObject.Find("Guard").GetComponent<HealthSystem>().DealDamage(10);
            Assert.True(Objectives.IsLevelActive);
            // Completing optional objectives keeps the level running and opens no other view.
            Assert.Equal(new[] { "HUDView" }, Shown());

            var sizes = new[] { 24f, 18f, 30f, 20f, 26f, 22f };
            // Each row gets a different font size before the failure.
            for (int i = 0; i < sizes.Length; i++) Rows[i].text.fontSize = sizes[i];
            Object.FindFirstObjectByType<ObjectiveReachTheDestination>().ObjectiveState = ObjectiveState.Failed;
            // A failed row is prefixed with "X " and shown in failColor.
            Assert.Equal(("X Reach the end destination", Rows[0].failColor), (Rows[0].text.text, Rows[0].text.color));
            // All rows then share a maximum size of 18, the smallest size set above.
            Assert.All(Rows, r => Assert.Equal(18f, r.text.fontSizeMax));

            var end = UIManager.GetView<LevelBeatView>();
            Assert.Equal("YOU LOST!", end.timeText.text);
            Assert.False(Objectives.IsLevelActive);
            // Losing a mandatory objective ends the level as lost and saves no best time.
            Assert.Null(GameManager.Instance.GetLevelPB("Dojo"));
            Run("click MainMenu", "wait 1");
            Assert.Equal((0, "MainMenuView"), (SceneManager.GetActiveScene().buildIndex, string.Join(",", Shown())));
        }

        [Fact]
        public void TheLastLevelHasNoNextLevelAndRestartReloadsIt()
        {
            Play("Rooftops");
            Run("tap Jump", "wait 1");
            var objectives = Objectives;
            objectives.EndLevel(true, "test");
            // Rooftops is the last level, so Next level is disabled.
            Assert.False(UIManager.GetView<LevelBeatView>().nextLevelButton.interactable);
            Run("click Restart", "wait 1");
            Assert.NotSame(objectives, Objectives);
            // The Rooftops scene is "Level2", and Restart reloads it with a new LevelObjectives.
            Assert.Equal(("Level2", 1f, "HUDView"), (SceneManager.GetActiveScene().name, Time.timeScale, string.Join(",", Shown())));
        }

        [Fact]
        public void OnlyAStrictlyBetterTimeCountsAndReachesItsMedal()
        {
            SaveBestTime("Dojo", 30.5f);
            Play("Dojo");
            var medals = Object.FindFirstObjectByType<MedalSystem>();
            Assert.Equal("Silver", medals.currentMedal.medal.name);
            // The stored value is set to 99 so the test can see whether UpdateBestTime writes.
            GameManager.Instance.levelPBs["Dojo"] = 99f;
            medals.UpdateBestTime(30.5f, false);
            medals.UpdateBestTime(35f, false);
            // A time equal to the best (30.5) or worse (35) changes neither the medal system's
            // best nor the stored value.
            Assert.Equal((30.5f, 99f), (medals.currentBestTime, GameManager.Instance.GetLevelPB("Dojo")));
            medals.UpdateBestTime(20f, false);
            // Only a strictly lower time (20) is stored, and it raises the medal to Gold.
            Assert.Equal(("Gold", 20f), (medals.currentMedal.medal.name, GameManager.Instance.GetLevelPB("Dojo")));
        }
    }
}
