// A plain stand-in for Unity 6's rendering and effects: renderers, materials and cameras keep their
// settings and draw nothing; particle systems and visual effects only report a lifetime.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        private Shader(string name)
        {
            this.name = name;
        }

        public static Shader Find(string name) => new(name);

        /// <summary>
        /// A stable id per name, without state, so field initializers may call it.
        /// </summary>
        public static int PropertyToID(string name) => name.GetHashCode();
    }

    public class Material : Object
    {
        private readonly Dictionary<int, float> _floats = new();

        public Material(Shader shader)
        {
        }

        public void SetFloat(int nameID, float value) => _floats[nameID] = value;

        /// <summary>
        /// Host: the value last set for the property id (0 when never set).
        /// </summary>
        internal float GetFloat(int nameID) => _floats.GetValueOrDefault(nameID);
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Host: a blank sprite with a name.
        /// </summary>
        internal Sprite(string name)
        {
            this.name = name;
        }
    }

    public class Texture2D : Object
    {
    }

    /// <summary>
    /// Draws nothing and counts as visible: it sends OnBecameVisible to its object when it first runs.
    /// </summary>
    public class Renderer : Component
    {
        private Material _material;

        public bool enabled { get; set; } = true;

        internal override bool IsEnabled => enabled;

        /// <summary>
        /// This renderer's own material, made from the default sprite shader on first read.
        /// </summary>
        public Material material
        {
            get => _material ??= new Material(Shader.Find("Sprites/Default"));
            set => _material = value;
        }

        private void Start() => Engine.Send(gameObject, "OnBecameVisible");
    }

    public class SpriteRenderer : Renderer
    {
        /// <summary>
        /// Host: the sprite shown, which the screen dump prints.
        /// </summary>
        internal Sprite sprite;

        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        /// <summary>
        /// Host: the points of the line.
        /// </summary>
        internal Vector3[] positions = Array.Empty<Vector3>();

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public bool useWorldSpace { get; set; } = true;
        public float widthMultiplier { get; set; } = 1f;

        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    /// <summary>
    /// An orthographic camera: the main one is the first whose object is tagged "MainCamera".
    /// </summary>
    public class Camera : Component
    {
        /// <summary>
        /// Host: half the view's height in world units; then the screen's size in pixels.
        /// </summary>
        internal float orthographicSize = 5f;

        internal int pixelWidth = 1920, pixelHeight = 1080;

        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unit = orthographicSize / (pixelHeight / 2f);
            return transform.position +
                   new Vector3((position.x - pixelWidth / 2f) * unit, (position.y - pixelHeight / 2f) * unit, position.z);
        }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Host: the length of the system in seconds.
        /// </summary>
        internal float duration = 1f;

        public MainModule main => new(this);

        public void Play()
        {
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public float duration => _system.duration;
        }
    }
}

namespace UnityEngine.VFX
{
    /// <summary>
    /// A played effect has one live particle for 1 s of scaled time, then none.
    /// </summary>
    public class VisualEffect : Behaviour
    {
        [NonSerialized] private float _aliveUntil;
        [NonSerialized] private readonly Dictionary<string, Vector3> _vectors = new();

        public int aliveParticleCount => Time.time < _aliveUntil ? 1 : 0;

        public void Play() => _aliveUntil = Time.time + 1f;

        public void SetVector3(string name, Vector3 v) => _vectors[name] = v;
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unused: it only makes the namespace exist, as PlayerHealthSystem imports it.
    /// </summary>
    internal enum ShadowCastingMode
    {
        Off,
        On
    }
}
