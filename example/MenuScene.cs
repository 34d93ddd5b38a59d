/*
 * Builds the menu scene as one UI root holding a Canvas, an EventSystem and UIManager, with a
 * child object for each view. Each view's component is filled through Host.Add with field-name and
 * value pairs. Small helpers make named child objects that carry a text, image, button or slider.
 * Every element can then be found by its object name or its label, which is how Program's Find
 * reaches it. Row and icon prefabs are made with Host.Prefab and passed to the views that create
 * copies of them. The music player is a separate object whose clip goes through the Music mixer
 * group.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Scene 0: the kept UI with UIManager and every view, the prefabs the views instantiate, and the
    /// music player.
    /// </summary>
    internal static class MenuScene
    {
        /// <summary>
        /// Base is pure white, so Program.Colour prints nothing for it. Only Warn and Gold tints
        /// show in the show output.
        /// </summary>
        private static readonly Color Base = new(1f, 1f, 1f, 1f), Warn = new(1f, 0f, 0f, 1f), Gold = new(1f, 0.8f, 0f, 1f);

        internal static void Build()
        {
            var ui = new GameObject("UI", true);
            ui.AddComponent<Canvas>();
            ui.AddComponent<EventSystem>();
            // Each string names a UIManager field. The click sound is routed through the SFX
            // group, unlike the theme.
            Host.Add<UIManager>(ui, ("UICancelAction", Assets.Action("Cancel")), ("UINavigateAction", Assets.Action("Navigate")),
                ("_clickSound", Assets.Clip("Click", 0.1f)), ("_sfxMixerGroup", Assets.Sfx));

            var main = View(ui, "MainMenuView");
            Host.Add<MainMenuView>(main, ("startButton", Button(main, "Start")), ("settingsButton", Button(main, "Settings")),
                ("creditsButton", Button(main, "Credits")), ("exitButton", Button(main, "Exit")));

            var selection = View(ui, "LevelSelectionView");
            var details = UI(selection, "LevelDetails");
            var medalTime = Host.Prefab("MedalTimeUI", true);
            // The background Image sits on the prefab's root, while the medal and time sit on
            // children.
            Host.Add<MedalTimeUI>(medalTime, ("medal", Image(medalTime, "Medal")), ("time", Text(medalTime, "Time")),
                ("bg", medalTime.AddComponent<Image>()), ("defaultColor", Base), ("achievedColor", Gold));
            // LevelDetailsView must be added here, before LevelSelectionView is built. Otherwise
            // the GetComponent lookup below would find nothing to pass as selectedLevelUI.
            Host.Add<LevelDetailsView>(details, ("levelName", Text(details, "Name")), ("levelPB", Text(details, "Best")),
                ("levelMedal", Image(details, "Medal")), ("levelPreview", Image(details, "Preview")),
                ("medalTimeContentRoot", UI(details, "MedalTimes").transform), ("levelMedalTimeUI", medalTime));
            var levelButton = Host.Prefab("LevelButton", true);
            // The select button is on the prefab's root, and a separate "Play" child starts the
            // level. Find can therefore tell them apart by name.
            Host.Add<LevelButtonUI>(levelButton, ("levelSelectButton", levelButton.AddComponent<Button>()),
                ("levelName", Text(levelButton, "Name")), ("levelPB", Text(levelButton, "Best")),
                ("levelMedal", Image(levelButton, "Medal")), ("levelStartButton", Button(levelButton, "Play")));
            Host.Add<LevelSelectionView>(selection, ("selectedLevelUI", details.GetComponent<LevelDetailsView>()),
                ("levelButtonsContentRoot", UI(selection, "Levels").transform), ("levelButtonUIPrefab", levelButton),
                ("backButton", Button(selection, "Back")));

            var settings = View(ui, "SettingsMenuView");
            Host.Add<SettingsMenuView>(settings, ("backButton", Button(settings, "Back")),
                ("mainVolumeSlider", Slider(settings, "MasterVolume")), ("SFXVolumeSlider", Slider(settings, "SFXVolume")),
                ("musicVolumeSlider", Slider(settings, "MusicVolume")));

            var credits = View(ui, "CreditsMenuView");
            // This label is the only text on this view that starts non-empty.
            Text(credits, "Credits").text = "A ninja platformer";
            Host.Add<CreditsMenuView>(credits, ("backButton", Button(credits, "Back")));

            var pause = View(ui, "PauseMenuView");
            Host.Add<PauseMenuView>(pause, ("resumeButton", Button(pause, "Resume")), ("restartButton", Button(pause, "Restart")),
                ("mainMenuButton", Button(pause, "MainMenu")), ("bestTimeText", Text(pause, "Best")), ("medalImage", Image(pause, "Medal")));

            var died = View(ui, "DiedMenuView");
            Host.Add<DiedMenuView>(died, ("restartButton", Button(died, "Restart")), ("menuButton", Button(died, "MainMenu")));

            var beat = View(ui, "LevelBeatView");
            Host.Add<LevelBeatView>(beat, ("timeText", Text(beat, "Time")), ("nextLevelButton", Button(beat, "NextLevel")),
                ("restartButton", Button(beat, "Restart")), ("mainMenuButton", Button(beat, "MainMenu")),
                ("bestTimeText", Text(beat, "Best")), ("medalImage", Image(beat, "Medal")));

            BuildHud(View(ui, "HUDView"));

            var currencies = View(ui, "CurrenciesView");
            var currencyText = Text(currencies, "Currencies");
            // The initial text holds the markers _scr and _cns as written.
            currencyText.text = "Score: _scr  Coins: _cns";
            Host.Add<CurrenciesView>(currencies, ("currencyText", currencyText));

            var music = new GameObject("MusicPlayer");
            var source = music.AddComponent<AudioSource>();
            // The theme clip has a length of 120 and plays through the Music group. This makes it
            // separate from the SFX group used for clicks.
            source.clip = Assets.Clip("Theme", 120f);
            source.outputAudioMixerGroup = Assets.Music;
            music.AddComponent<MusicPlayer>();
        }

        private static void BuildHud(GameObject hud)
        {
            var health = UI(hud, "Health");
            var bg = new List<Image>();
            var fg = new List<Image>();
            // Five background and five foreground strokes are made. bg[i] and fg[i] share an
            // index, so HealthPointsUI receives two lists of equal length.
            for (int i = 0; i < 5; i++)
            {
                bg.Add(Image(health, "Stroke bg " + i));
                fg.Add(Image(health, "Stroke " + i));
            }
            // Host.Add returns the added component. That is what lets HUDView receive these
            // instances at the end of this method.
            var hp = Host.Add<HealthPointsUI>(health, ("bgStrokes", bg), ("fgStrokes", fg), ("bgBaseColor", Base), ("bgWarnColor", Warn));

            var shurikens = UI(hud, "Shurikens");
            var icon = Host.Prefab("Shuriken icon", true);
            // The return value is not kept; the call only gives the icon prefab an Image child
            // named "Icon".
            Image(icon, "Icon");
            var count = Host.Add<ShurikenCountUI>(shurikens, ("shurikenRoot", UI(shurikens, "Icons").transform),
                ("bottomShurikenImg", Image(shurikens, "Bottom")), ("brushStrokeImg", Image(shurikens, "Brush")),
                ("shurikenCountText", Text(shurikens, "Count")), ("shurikenImgPrefab", icon),
                ("shurikenBaseColor", Base), ("shurikenWarnColor", Warn), ("shurikenAddColor", Gold),
                ("brushStrokeBaseColor", Base), ("brushStrokeWarnColor", Warn), ("brushStrokeAddColor", Gold));

            var timer = UI(hud, "Timer");
            var time = Host.Add<TimerUI>(timer, ("timeText", Text(timer, "Time")), ("timeMili1", Text(timer, "Ms1")),
                ("timeMili2", Text(timer, "Ms2")), ("timeMili3", Text(timer, "Ms3")));

            var objectives = UI(hud, "Objectives");
            var row = Host.Prefab("Objective", true);
            // The row's text sits on the prefab's root itself. The colours and style given here
            // are the defaults for the component's fields.
            Host.Add<ObjectiveUI>(row, ("text", row.AddComponent<TMP_Text>()), ("defaultColor", Base),
                ("failColor", Warn), ("completeColor", new Color(0f, 1f, 0f, 1f)), ("defaultStyle", FontStyles.Normal));
            var list = Host.Add<ObjectivesUI>(objectives, ("objUIPrefab", row), ("contentRoot", UI(objectives, "Rows").transform));

            // Every HUD part must already exist when this runs, because HUDView takes the
            // components returned above.
            Host.Add<HUDView>(hud, ("hpUI", hp), ("shurikenUI", count), ("timerUI", time), ("objsUI", list));
        }

        /// <summary>
        /// Every UI element is made through Host.Child with the same true flag. View is only
        /// another name for this call.
        /// </summary>
        private static GameObject UI(GameObject parent, string name) => Host.Child(parent, name, true);

        private static GameObject View(GameObject ui, string name) => UI(ui, name);

        private static TMP_Text Text(GameObject parent, string name)
        {
            var text = UI(parent, name).AddComponent<TMP_Text>();
            // Texts start empty, and Program.Show skips empty texts. Until a view writes to it, a
            // text does not appear in the output.
            text.text = "";
            return text;
        }

        private static Image Image(GameObject parent, string name)
        {
            var image = UI(parent, name).AddComponent<Image>();
            // The sprite is named after the object. Image(health, "Stroke 0") gets sprite "Stroke
            // 0", and because Assets.Sprite caches, every image with the same name shares one
            // sprite.
            image.sprite = Assets.Sprite(name);
            return image;
        }

        private static Button Button(GameObject parent, string name)
        {
            var go = UI(parent, name);
            // The label equals the object name, so a command such as "click Start" matches by
            // either one. Show skips texts that sit on a Button and lists the buttons separately.
            go.AddComponent<TMP_Text>().text = name;
            return go.AddComponent<Button>();
        }

        private static Slider Slider(GameObject parent, string name)
        {
            var go = UI(parent, name);
            var slider = go.AddComponent<Slider>();
            // Sliders start at 1, the top of the default 0 to 1 range.
            slider.value = 1f;
            // Background and Handle are added as child Images of the slider object. Only the
            // handle changes sprite and scale, growing to 1.2 when selected.
            Host.Add<SliderVisuals>(go, ("background", Image(go, "Background")), ("handle", Image(go, "Handle")),
                ("normalBackgroundColor", Base), ("normalHandleColor", Base), ("selectedColor", Gold),
                ("normalHandle", Assets.Sprite("Handle")), ("selectedHandle", Assets.Sprite("Handle selected")),
                ("normalHandleScale", 1f), ("selectedHandleScale", 1.2f));
            return slider;
        }
    }
}
