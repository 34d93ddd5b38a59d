/*
 * Checks the menu front end by booting the game, feeding scripted input strings to Run and reading
 * back the views shown, the live UI components and the audio mixer. Best times are written to disk
 * with SaveBestTime before Boot, so the tests show what startup loads. One test quits and boots a
 * second time to prove that volume settings persist between runs. Assertions compare view names,
 * button and label texts, sprite names and the object the EventSystem has selected.
 */
using System.IO;
using System.Linq;
using Example;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Boot, the main menu, level selection, settings, view input and the currencies view.
    /// </summary>
    public class MenuTests : GameTest
    {
        [Fact]
        public void BootCreatesManagersLoadsTimesAndShowsMainMenu()
        {
            // The time is saved before Boot because the table is read from disk while the game
            // boots.
            SaveBestTime("Dojo", 30.5f);
            Boot();
            // Level data must come back as exactly two entries, with indices 0 and 1 in that
            // order.
            Assert.Equal(new[] { 0, 1 }, LevelManager.Instance.levelData.Select(l => l.GetLevelIndex()));
            Assert.Equal(30.5f, GameManager.Instance.GetLevelPB("Dojo"));
            Assert.Equal(new[] { "MainMenuView" }, Shown());
        }

        [Fact]
        public void MissingTimesFileKeepsTheTable()
        {
            Boot();
            // An entry is put in memory and no times file exists, so reloading must leave the
            // 12-second entry in place instead of clearing the table.
            GameManager.Instance.levelPBs["Dojo"] = 12f;
            GameManager.Instance.LoadLevelTimes();
            Assert.Equal(12f, GameManager.Instance.GetLevelPB("Dojo"));
        }

        [Fact]
        public void MainMenuOpensViewsGoesBackAndQuitsSaving()
        {
            Boot();
            Run("click Settings");
            Assert.Equal(new[] { "SettingsMenuView" }, Shown());
            // The null-conditional is needed because sources that have not played anything yet
            // have a null played clip.
            Assert.Contains(Engine.Live<AudioSource>(), s => s.played?.name == "Click");
            // The one-frame wait lets the switch back to the main menu finish before the shown
            // views are compared.
            Run("tap Cancel", "wait 1");
            Assert.Equal(new[] { "MainMenuView" }, Shown());
            Run("click Credits", "click Back");
            Assert.Equal(new[] { "MainMenuView" }, Shown());
            Run("click Exit");
            Assert.False(Host.Running);
            // Exit must write levelTimes.json under DataPath even though this run set no best
            // time.
            Assert.True(File.Exists(Path.Combine(DataPath, "levelTimes.json")));
        }

        [Fact]
        public void LevelSelectionListsLevelsAndShowsDetails()
        {
            SaveBestTime("Dojo", 30.5f);
            Boot();
            Run("click Start");
            var buttons = Engine.Live<LevelButtonUI>().ToList();
            Assert.Equal(new[] { "Dojo", "Rooftops" }, buttons.Select(b => b.levelName.text));
            // A best time of 30.5 seconds is printed as minutes, seconds and milliseconds, giving
            // "0:30.500". A level with no time shows the dashed placeholder instead.
            Assert.Equal(new[] { "0:30.500", "--:--.---" }, buttons.Select(b => b.levelPB.text));
            // The 30.5-second time on Dojo earns the silver medal sprite.
            Assert.Equal("Silver medal", buttons[0].levelMedal.sprite.name);

            var details = UIManager.GetView<LevelSelectionView>().selectedLevelUI;
            var rows = Engine.Live<MedalTimeUI>().ToList();
            Assert.Equal(3, rows.Count);
            // The details panel starts on the first level. Of its three medal rows only the middle
            // one has the achieved background, which matches Dojo's silver medal.
            Assert.Equal(new[] { false, true, false }, rows.Select(r => r.bg.color.Equals(r.achievedColor)));

            Run("click Rooftops");
            Assert.Equal("Rooftops", details.levelName.text);
            // Rooftops has no preview image, so the panel falls back to the sprite named "No
            // preview".
            Assert.Equal("No preview", details.levelPreview.sprite.name);
            Run("click Back");
            Assert.Equal(new[] { "MainMenuView" }, Shown());
        }

        [Fact]
        public void KeyboardSelectionNeverStartsButASecondClickDoes()
        {
            Boot();
            // Moving the selection with the keyboard only changes the details, so the menu scene
            // (build index 0) is still active after the waits.
            Run("click Start", "select Rooftops", "select Dojo", "select Rooftops", "wait 2");
            Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
            // Rooftops was the last level selected, so this first click on Dojo only selects it
            // and no level starts.
            Run("click Dojo", "wait 1");
            Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
            // The first click selects Rooftops and the second click on the already selected level
            // loads the scene "Level2".
            Run("click Rooftops", "click Rooftops", "wait 1");
            Assert.Equal("Level2", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void VolumesAreSetInDecibelsAndSurviveARestart()
        {
            Boot();
            Run("click Settings", "slide MasterVolume 0.5", "slide SFXVolume 0", "slide MusicVolume 1");
            // Slider values are converted to decibels: 0.5 gives 20·log10(0.5) ≈ -6.02 dB, 0 gives
            // the -80 dB floor and 1 gives 0 dB.
            Assert.Equal(-6.02f, Assets.Mixer.GetFloat("MasterVolume"), 2);
            Assert.Equal(-80f, Assets.Mixer.GetFloat("SFXVolume"));
            Assert.Equal(0f, Assets.Mixer.GetFloat("MusicVolume"));
            Run("quit");

            // The second Boot must restore the saved decibel values rather than the defaults.
            Boot();
            Assert.Equal(-6.02f, Assets.Mixer.GetFloat("MasterVolume"), 2);
            Assert.Equal(-80f, Assets.Mixer.GetFloat("SFXVolume"));
        }

        [Fact]
        public void ViewInputCancelNavigateAndMouse()
        {
            Boot();
            // Moving the mouse clears the selection, so nothing stays highlighted.
            Run("click Settings", "mouse 10 10", "wait 1");
            Assert.Null(EventSystem.current.currentSelectedGameObject);
            // Navigate with nothing selected picks the view's "Back" button.
            Run("tap Navigate");
            Assert.Equal("Back", EventSystem.current.currentSelectedGameObject.name);

            Run("select MasterVolume");
            // A selected slider shows the "Handle selected" sprite on its handle.
            Assert.Equal("Handle selected", Engine.Live<Image>().First(i => i.name == "Handle").sprite.name);
            var music = Engine.Live<Slider>().Last();
            var musicHandle = music.GetComponentsInChildren<Image>().First(i => i.name == "Handle");
            Run("hover MusicVolume");
            Assert.Equal("Handle selected", musicHandle.sprite.name);
            // Hovering with no target ends the hover, and the music handle reverts to its plain
            // sprite.
            Run("hover");
            Assert.Equal("Handle", musicHandle.sprite.name);

            Run("tap Cancel", "wait 1", "click Start", "click Rooftops", "mouse 50 50", "wait 1");
            // On level selection a mouse move does not clear the selection as it does in settings:
            // the clicked level button stays selected.
            Assert.Equal("LevelButton (Clone)", EventSystem.current.currentSelectedGameObject.name);
            Assert.Equal("Rooftops", Text(EventSystem.current.currentSelectedGameObject.transform, "Name"));
        }

        [Fact]
        public void CurrenciesViewFillsItsPlaceholders()
        {
            Boot();
            var view = UIManager.GetView<CurrenciesView>();
            // The second call must replace the text built by the first call, not add to it.
            view.UpdateValues(120, 7);
            view.UpdateValues(130, 8);
            // The two values are separated by two spaces, exactly as this literal shows.
            Assert.Equal("Score: 130  Coins: 8", Host.Get<TMP_Text>(view, "currencyText").text);
        }
    }
}
