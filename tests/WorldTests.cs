/*
 * Checks the environmental systems by reading back their outputs: grass sway from the
 * "_ExternalInfluence" material float, parallax from layer positions, sound from each
 * AudioSource's played clip, and the cursor from Cursor state. Some tests boot and play Dojo
 * through the menus. Others build a minimal scene with Host.Build, advance it with Host.Step and
 * read private fields through Host.Get. Prefab instances are found by their "(Clone)" names.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Wind;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Wind, parallax, sound, one-shot effects, cursor and pads.
    /// </summary>
    public class WorldTests : GameTest
    {
        /// <summary>
        /// Returns the sway written into the grass material: 0 at rest, with the sign giving the
        /// direction.
        /// </summary>
        private static float Wind(GameObject grass) =>
            grass.GetComponent<SpriteRenderer>().material.GetFloat(Shader.PropertyToID("_ExternalInfluence"));

        private static GameObject[] Grass() => Engine.Live<WindController>().Select(w => w.gameObject).ToArray();

        private void PlayDojo() => Run("click Start", "click Dojo", "wait 1");

        [Fact]
        public void RunningThroughGrassSwaysItUntilItSettles()
        {
            Boot();
            PlayDojo();
            Run("move 1 0", "wait 50");
            // Running right pushes the first grass patch positive and disturbs the second. After
            // 150 idle frames the first is back to exactly 0.
            Assert.True(Wind(Grass()[0]) > 0f);
            Assert.True(Wind(Grass()[1]) != 0f);
            Run("move 0 0", "wait 150");
            Assert.Equal(0f, Wind(Grass()[0]));
        }

        [Fact]
        public void MouseMovedLeftThroughGrassSwaysItLeft()
        {
            Boot();
            PlayDojo();
            // A mouse sweep leftward in screen coordinates across the grass sways it to the
            // negative side.
            Run("mouse 1518 315", "wait 5", "mouse 1410 315", "wait 1", "mouse 1347 315", "wait 1");
            Assert.True(Wind(Grass()[0]) < 0f);
        }

        [Fact]
        public void SwayBrakesToZeroUnregistersAndSkipsRestingControllers()
        {
            GameObject moving = null, resting = null;
            WindManager manager = null;
            Host.Build(() =>
            {
                manager = Host.Add<WindManager>(new GameObject("Wind manager"));
                moving = LevelScenes.Grass(Vector2.zero, new Vector2(1f, 1f));
                resting = LevelScenes.Grass(new Vector2(5f, 0f), new Vector2(1f, 1f));
            });
            // One step lets the manager start before any influence is added.
            Host.Step();
            var updated = Host.Get<List<WindController>>(manager, "_updatableController");
            // An influence of 0 does not register a controller, while 120 adds the moving one to
            // the update list straight away.
            resting.GetComponent<WindController>().AddInfluence(0f);
            moving.GetComponent<WindController>().AddInfluence(120f);
            Assert.Equal(new[] { moving.GetComponent<WindController>() }, updated);
            Host.Step();
            float first = Wind(moving);
            Host.Step(30);
            // Sway decays: smaller but not zero after 30 frames, exactly 0 after 600, and the
            // settled controller has left the update list.
            Assert.InRange(Wind(moving), 0.01f, first - 0.01f);
            Host.Step(600);
            Assert.Equal(0f, Wind(moving));
            Assert.Empty(updated);
        }

        [Fact]
        public void NothingIsWrittenWhileInvisible()
        {
            GameObject grass = null;
            Host.Build(() =>
            {
                Host.Add<WindManager>(new GameObject("Wind manager"));
                grass = LevelScenes.Grass(Vector2.zero, new Vector2(1f, 1f));
                grass.GetComponent<SpriteRenderer>().enabled = false;
            });
            Host.Step();
            grass.GetComponent<WindController>().AddInfluence(120f);
            Host.Step(10);
            Assert.Equal(0f, Wind(grass));
            // While the renderer is disabled the material stays at 0, yet the controller's
            // velocity is still tracked above 1.
            Assert.True(Host.Get<float>(grass.GetComponent<WindController>(), "_currentVelocity") > 1f);
        }

        [Fact]
        public void ParallaxLayersFollowTheCameraByTheirAmountsPerAxis()
        {
            Boot();
            PlayDojo();
            Run("move 1 0", "wait 60", "press Jump", "wait 10");
            var cam = Camera.main.transform.position;
            Assert.True(cam.x > 2f && cam.y > 3.2f);
            var hills = GameObject.Find("Far hills").transform.position;
            var trees = GameObject.Find("Near trees").transform.position;
            // Each axis has its own factor. The hills follow 0.8 of camera x and 0.8 of camera y
            // measured from 5 (a camera y of 6 gives 5.8). The trees follow 0.4 of x and stay
            // fixed at y 2.
            Assert.Equal(0.8f * cam.x, hills.x, 3);
            Assert.Equal(5f + (cam.y - 5f) * 0.8f, hills.y, 3);
            Assert.Equal((0.4f * cam.x, 2f), (trees.x, trees.y));
        }

        [Fact]
        public void OneShotSoundsPlayAtTheirPointAndFootstepsFollowTheRun()
        {
            Boot();
            PlayDojo();
            Run("tap Jump");
            // Exactly one source played the jump clip. It sits on a temporary "One shot audio"
            // object at the player's position, with volume and pitch varied by no more than 5%.
            var jump = Engine.Live<AudioSource>().Single(s => s.played?.name == "Jump");
            Assert.Equal("One shot audio", jump.name);
            Assert.InRange(Vector2.Distance(GameObject.Find("Player").transform.position, jump.transform.position), 0f, 0.5f);
            Assert.InRange(jump.volume, 0.95f, 1.05f);
            Assert.InRange(jump.pitch, 0.95f, 1.05f);
            Run("wait 20");
            // Unity's bool conversion is false for a destroyed object, so the temporary source is
            // gone after 20 frames.
            Assert.False(jump);
            var feet = GameObject.Find("Footsteps").GetComponent<AudioSource>();
            Run("wait 60");
            // Standing still plays no footstep. Running plays a clip whose name starts with
            // "Step".
            Assert.Null(feet.played);
            Run("move 1 0", "wait 20");
            Assert.StartsWith("Step", feet.played.name);
        }

        [Fact]
        public void FootstepClipsDoNotRepeatInsideARound()
        {
            Boot();
            PlayDojo();
            var steps = GameObject.Find("Footsteps").GetComponent<PseudoRandomAudioPlayer>();
            var played = new List<string>();
            for (int i = 0; i < 9; i++)
            {
                steps.PlayOneShot();
                played.Add(steps.GetComponent<AudioSource>().played.name);
            }
            for (int round = 0; round < 3; round++)
                Assert.Equal(3, played.Skip(round * 3).Take(3).Distinct().Count());
            var silent = new GameObject("Silent");
            var source = silent.AddComponent<AudioSource>();
            // With an empty clip array, PlayOneShot plays nothing.
            Host.Add<PseudoRandomAudioPlayer>(silent, ("_audioClips", new AudioClip[0])).PlayOneShot();
            Assert.Null(source.played);
        }

        [Fact]
        public void MusicPlayerSurvivesLoadsAndItsCopyDestroysItself()
        {
            Boot();
            var music = MusicPlayer.Instance;
            PlayDojo();
            Run("tap Pause", "click MainMenu", "wait 1");
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
            // Returning to the main menu leaves only the first MusicPlayer alive, the same
            // instance captured at boot.
            Assert.Equal(new[] { music }, Engine.Live<MusicPlayer>());
        }

        [Fact]
        public void MusketeerFireAndTrailEffectsRemoveThemselves()
        {
            Host.Build(() =>
            {
                LevelScenes.Ground(-10f, 34f);
                LevelScenes.Player(new Vector3(20f, 1f, 0f));
                LevelScenes.Musketeer(new Vector3(30f, 1f, 0f), false, false);
            });
            // The musketeer is polled for up to 300 frames until it fires.
            for (int i = 0; i < 300 && !GameObject.Find("Musket fire (Clone)"); i++) Host.Step();
            Assert.True(GameObject.Find("Musket fire (Clone)") && GameObject.Find("Musket trail (Clone)"));
            // The fire effect is gone after 31 frames, while the trail lasts until 62.
            Host.Step(31);
            Assert.False(GameObject.Find("Musket fire (Clone)"));
            Assert.True(GameObject.Find("Musket trail (Clone)"));
            Host.Step(31);
            Assert.False(GameObject.Find("Musket trail (Clone)"));
        }

        [Fact]
        public void MouseShowsTheCursorAndAMovedStickHidesIt()
        {
            Boot();
            PlayDojo();
            Run("pad", "move 1 0", "wait 1");
            // Stick input hides and locks the cursor, and mouse movement shows and unlocks it.
            // With no mouse device present, stick input still hides it.
            Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
            Run("move 0 0", "mouse 100 100", "wait 1");
            Assert.Equal((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));
            Mouse.current = null;
            Run("move 1 0", "wait 1");
            Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
        }

        [Fact]
        public void PadAtStartHidesTheCursorAndButtonsSwitchIt()
        {
            Assets.Register();
            // The pad is connected before boot, so the cursor is hidden from the first frame. A
            // mouse click then shows it, and a pad button press hides it again.
            Gamepad.Connect();
            Host.Boot(typeof(GameManager).Assembly);
            Host.Step();
            Assert.False(Cursor.visible);
            Mouse.current.Click();
            Assert.Equal((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));
            Assets.Action("Jump").action.Press(Gamepad.current);
            Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
        }
    }
}
