// A plain stand-in for Unity 6's runtime services: Time, scenes, Resources, Application,
// PlayerPrefs, JsonUtility, Debug, Gizmos and the script attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Time
    {
        private static float _timeScale = 1f;
        internal static float time, unscaledTime, unscaledDeltaTime;
        internal static int frameCount;

        public static float deltaTime { get; private set; }

        public static float timeScale
        {
            get => _timeScale;
            set => _timeScale = value;
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * _timeScale;
            time += deltaTime;
        }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> assets = new();

        public static Object Load(string path) => assets.TryGetValue(path, out var asset) ? asset : null;
    }

    public static class Application
    {
        internal static string dataPath = Path.GetTempPath();

        /// <summary>
        /// This always gives the system temporary folder, unlike Unity, which gives a folder set
        /// aside for the user and the application.
        /// </summary>
        public static string persistentDataPath => dataPath;

        /// <summary>
        /// Ends the loop at the end of the frame and destroys every object.
        /// </summary>
        public static void Quit() => Engine.quitRequested = true;
    }

    /// <summary>
    /// Floats kept in a file in persistentDataPath.
    /// </summary>
    public static class PlayerPrefs
    {
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, float> Load() =>
            File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, float>>(File.ReadAllText(FilePath))
                : new Dictionary<string, float>();

        public static float GetFloat(string key, float defaultValue) =>
            Load().TryGetValue(key, out var value) ? value : defaultValue;

        /// <summary>
        /// The file is rewritten on every call; Unity keeps the value in memory and writes it on
        /// Save or on quitting.
        /// </summary>
        public static void SetFloat(string key, float value)
        {
            var prefs = Load();
            prefs[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs));
        }
    }

    public static class JsonUtility
    {
        private static JsonSerializerOptions Options(bool pretty) => new() { IncludeFields = true, WriteIndented = pretty };

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options(false));

        /// <summary>
        /// System.Text.Json writes public fields and public properties and skips private fields
        /// even when they are marked SerializeField; Unity writes serializable fields, including
        /// private ones marked SerializeField, and no properties.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) => JsonSerializer.Serialize(obj, obj.GetType(), Options(prettyPrint));
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);

        /// <summary>
        /// Nothing is drawn here; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }

    /// <summary>
    /// Editor drawing; does nothing here.
    /// </summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawRay(Vector3 from, Vector3 direction)
        {
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute
    {
        protected PropertyAttribute()
        {
        }
    }

    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    public class MinAttribute : PropertyAttribute
    {
        public MinAttribute(float min)
        {
        }
    }

    public class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is ignored, so AddComponent never adds the required component here, unlike
        /// Unity, which adds it too.
        /// </summary>
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        public int buildIndex { get; internal set; }
        internal string name { get; set; }
    }

    public static class SceneManager
    {
        internal static readonly List<(string name, Action build)> scenes = new();
        private static Scene _active = new() { buildIndex = -1 };
        private static int? _pending;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => _active;

        public static void LoadScene(int sceneBuildIndex) => _pending = sceneBuildIndex;

        public static void LoadScene(string sceneName) => _pending = scenes.FindIndex(s => s.name == sceneName);

        internal static void LoadPending()
        {
            if (_pending is not int index) return;
            _pending = null;
            foreach (var root in Engine.roots.Where(r => !r.kept).ToList()) Engine.DestroyNow(root);
            _active = new Scene { buildIndex = index, name = scenes[index].name };
            var before = Engine.roots.ToList();
            Engine.building++;
            try
            {
                scenes[index].build();
            }
            finally
            {
                Engine.building--;
            }
            Engine.WakeAll(Engine.roots.Except(before).ToList());
            foreach (var handler in sceneLoaded?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    ((UnityAction<Scene, LoadSceneMode>)handler)(_active, LoadSceneMode.Single);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Exception in sceneLoaded: {e}");
                }
            }
        }

        internal static void Reset()
        {
            sceneLoaded = null;
            scenes.Clear();
            _pending = null;
            _active = new Scene { buildIndex = -1 };
        }
    }
}
