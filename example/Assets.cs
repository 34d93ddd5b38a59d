/*
 * Builds the game's shared assets and hands them to Host, and keeps some in static fields that the
 * scene builders and the command driver read later. Register does the work. It names the physics
 * layers and stops the Mouse layer from colliding with anything but Wind. It refills the action
 * table and makes the mixer, the medals and two levels. Then it makes the two manager prefabs and
 * ties each scene name to a builder. Register must run before any scene is built and before
 * Action, Mixer or the level fields are read, because until then those fields are empty or null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

namespace Example
{
    /// <summary>
    /// The host's part of the project's assets, which Unity would load from its editor files: layer
    /// names, input actions, the mixer, medals, level data, the manager prefabs and the scene list.
    /// Art is a blank placeholder: named sprites and silent clips with a length.
    /// </summary>
    internal static class Assets
    {
        /// <summary>
        /// Layer indices that Register gives names to. Code that compares a layer number with one
        /// of these depends on the same numbers.
        /// </summary>
        internal const int PlatformsLayer = 3, PlayerLayer = 6, EnemyLayer = 7, WindLayer = 8, MouseLayer = 9, KillZoneLayer = 17;

        /// <summary>
        /// Register clears and refills this table. A second Register therefore keeps no action from
        /// an earlier run.
        /// </summary>
        internal static readonly Dictionary<string, InputActionReference> Actions = new();
        /// <summary>
        /// Register never clears this cache. A name returns the same Sprite object across runs and
        /// tests.
        /// </summary>
        private static readonly Dictionary<string, Sprite> Sprites = new();
        internal static AudioMixer Mixer;
        internal static AudioMixerGroup Sfx, Music;
        internal static Medal NoMedal;
        internal static LevelData Level1, Level2;

        /// <summary>
        /// Indexes the dictionary, so a name Register did not add throws KeyNotFoundException.
        /// Program's Main prints that exception and keeps reading.
        /// </summary>
        internal static InputActionReference Action(string name) => Actions[name];

        internal static Sprite Sprite(string name)
        {
            // The sprite is made on first request and cached. Two calls with "Gold medal" return
            // one instance, so sprites with the same name compare equal by reference.
            if (!Sprites.TryGetValue(name, out var sprite)) Sprites[name] = sprite = new Sprite(name);
            return sprite;
        }

        /// <summary>
        /// Unlike Sprite, this makes a new clip on every call. The length defaults to 0.3 when not
        /// given.
        /// </summary>
        internal static AudioClip Clip(string name, float length = 0.3f) => new(name, length);

        /// <summary>
        /// Every clip made here has the default length.
        /// </summary>
        internal static AudioClip[] Clips(params string[] names) => System.Array.ConvertAll(names, n => Clip(n));

        /// <summary>
        /// The names must be ones set in Register. For example, Mask("Player", "Enemy") sets bits 6
        /// and 7, giving 64 + 128 = 192.
        /// </summary>
        internal static LayerMask Mask(params string[] layers) => new(LayerMask.GetMask(layers));

        /// <summary>
        /// Registers everything anew, so each run and each test starts from fresh assets.
        /// </summary>
        internal static void Register()
        {
            LayerMask.SetName(0, "Default");
            LayerMask.SetName(PlatformsLayer, "Platforms");
            LayerMask.SetName(PlayerLayer, "Player");
            LayerMask.SetName(EnemyLayer, "Enemy");
            LayerMask.SetName(WindLayer, "Wind");
            LayerMask.SetName(MouseLayer, "Mouse");
            LayerMask.SetName(KillZoneLayer, "KillZone");
            // Layer 9 is also skipped against itself. A Mouse-layer collider therefore touches
            // only Wind-layer colliders.
            for (int layer = 0; layer < 32; layer++)
                if (layer != WindLayer) Physics2D.IgnoreLayerCollision(MouseLayer, layer);

            Actions.Clear();
            // These keys are the words typed after press, release and tap, such as "press Jump".
            foreach (var name in new[] { "Move", "Jump", "Dash", "Attack", "Block", "Throw", "Aim", "ToggleFlick", "Pause", "Restart", "Cancel", "Navigate" })
                Actions[name] = Host.Asset<InputActionReference>(name);

            Mixer = Host.Asset<AudioMixer>("MainMixer");
            Sfx = Host.Asset<AudioMixerGroup>("SFX");
            Music = Host.Asset<AudioMixerGroup>("Music");
            // The mixer is also stored as a resource under the name of its asset.
            Host.Resource("MainMixer", Mixer);

            // NoMedal must exist before MakeLevel runs, because MakeLevel appends it to every
            // level's list.
            NoMedal = MakeMedal("No medal");
            var gold = MakeMedal("Gold");
            var silver = MakeMedal("Silver");
            var bronze = MakeMedal("Bronze");
            Level1 = MakeLevel("Dojo", "Level1", Sprite("Dojo preview"), (gold, 20f), (silver, 40f), (bronze, 60f));
            // Rooftops gets no preview sprite. Its limits are given fastest first, as MakeLevel
            // expects.
            Level2 = MakeLevel("Rooftops", "Level2", null, (gold, 5f), (silver, 10f), (bronze, 20f));

            var gameManager = Host.Prefab("GameManager");
            // Each tuple pairs a field name on the component with the value to put there. The
            // string must match the field's name exactly.
            Host.Add<GameManager>(gameManager, ("pauseAction", Action("Pause")), ("restartAction", Action("Restart")),
                ("cursor", Host.Asset<Texture2D>("Cursor")));
            Host.Resource("GameManager", gameManager);

            var levelManager = Host.Prefab("LevelManager");
            Host.Add<LevelManager>(levelManager, ("noLevelPreviewSprite", Sprite("No preview")),
                ("levelData", new List<LevelData> { Level1, Level2 }));
            Host.Resource("LevelManager", levelManager);

            // The names given here match the sceneName set in MakeLevel, so a level's sceneName
            // leads to its builder.
            Host.Scene("Menu", MenuScene.Build);
            Host.Scene("Level1", LevelScenes.BuildLevel1);
            Host.Scene("Level2", LevelScenes.BuildLevel2);
        }

        private static Medal MakeMedal(string name)
        {
            var medal = Host.Asset<Medal>(name);
            medal.medalName = name;
            // Each medal's sprite is named after the medal plus " medal", for example "Gold
            // medal".
            medal.sprite = Sprite(name + " medal");
            return medal;
        }

        /// <summary>
        /// Medals run fastest first and end with the "no medal" entry of infinite time.
        /// </summary>
        private static LevelData MakeLevel(string name, string scene, Sprite preview, params (Medal medal, float time)[] medals)
        {
            var level = Host.Asset<LevelData>(name);
            level.levelName = name;
            level.sceneName = scene;
            level.levelPreview = preview;
            level.levelMedals = new List<LevelMedal>();
            foreach (var (medal, time) in medals) level.levelMedals.Add(new LevelMedal { medal = medal, time = time });
            // Any finite time is below positive infinity. A time slower than every listed limit
            // still falls under this last entry; in Dojo, for example, 75 is past 20, 40 and 60.
            level.levelMedals.Add(new LevelMedal { medal = NoMedal, time = float.PositiveInfinity });
            return level;
        }
    }
}
