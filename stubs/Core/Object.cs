// A plain stand-in for Unity 6's object model: Object, GameObject, Component, Behaviour and
// MonoBehaviour, with Unity's null semantics, lifecycle messages, Destroy and Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Example")]
[assembly: InternalsVisibleTo("Tests")]

namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object. A destroyed object equals null.
    /// </summary>
    public class Object
    {
        private string _name = "";
        [NonSerialized] internal bool destroyed;

        public string name
        {
            get => this is Component c && c.gameObject_ != null ? c.gameObject_.name : _name;
            // Setting the name on a component changes only its own private field, and the getter
            // ignores that field while the component has a GameObject; Unity renames the
            // GameObject instead.
            set => _name = value;
        }

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x), yNull = IsNull(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.pendingDestroys.Add((obj, Time.time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.Root.kept = true;
        }

        public static T FindFirstObjectByType<T>() where T : Object => Engine.Live<T>().FirstOrDefault();

        /// <summary>
        /// sortMode is ignored, so the order is always the order of Engine.Live; Unity sorts by
        /// instance ID when InstanceID is given.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Engine.Live<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Cloner.Instantiate(original, parent, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Cloner.Instantiate(original, null, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Cloner.Instantiate(original, parent, position, rotation);
    }

    public enum FindObjectsSortMode
    {
        None = 0,
        InstanceID = 1
    }

    /// <summary>
    /// An object in a scene (or, flagged as a prefab, in no scene) holding a Transform and components.
    /// </summary>
    public class GameObject : Object
    {
        internal List<Component> components = new();
        internal bool activeSelf = true;
        internal bool isPrefab;
        internal bool kept;
        internal string tag = "Untagged";
        private int _layer;

        public GameObject(string name) : this(name, false)
        {
        }

        /// <summary>
        /// Host: a new object, with a RectTransform when asked, in the scene being built or as a prefab.
        /// </summary>
        internal GameObject(string name, bool rectTransform, bool prefab = false)
        {
            this.name = name;
            isPrefab = prefab;
            var t = rectTransform ? new RectTransform() : new Transform();
            t.gameObject = this;
            components.Add(t);
            if (!prefab) Engine.roots.Add(this);
        }

        public int layer
        {
            get => _layer;
            // Any int is stored here; Unity accepts only layers 0 to 31 and logs an error for any
            // other value.
            set => _layer = value;
        }

        public Transform transform => (Transform)components[0];

        internal GameObject Root
        {
            get
            {
                var t = transform;
                while (t.parent != null) t = t.parent;
                return t.gameObject;
            }
        }

        internal bool InScene => !Root.isPrefab;

        internal bool activeInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only a whole-name match counts here; Unity also accepts a path that uses slashes between
        /// parent and child names.
        /// </summary>
        public static GameObject Find(string name) =>
            Engine.AllObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);

        public static GameObject FindWithTag(string tag) =>
            Engine.AllObjects().FirstOrDefault(go => go.activeInHierarchy && go.tag == tag);

        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            if (InScene && activeInHierarchy && Engine.building == 0) Engine.Wake(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => transform.GetComponent<T>();

        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was == activeInHierarchy || !InScene || Engine.building > 0) return;
            foreach (var go in Engine.Subtree(this).Where(g => g.activeSelf || g == this).ToList())
            {
                if (value && !go.activeInHierarchy) continue;
                foreach (var c in go.components.ToList())
                {
                    if (value) Engine.Wake(c);
                    else Engine.Disable(c);
                }
            }
        }
    }

    /// <summary>
    /// Base of everything attached to a GameObject.
    /// </summary>
    public class Component : Object
    {
        internal GameObject gameObject_;
        [NonSerialized] internal bool awoken, started, enabledCalled;

        public GameObject gameObject
        {
            get => gameObject_;
            internal set => gameObject_ = value;
        }

        public Transform transform => gameObject_.transform;

        internal virtual bool IsEnabled => true;

        public T GetComponent<T>()
        {
            foreach (var c in gameObject_.components)
                if (c is T t && !c.destroyed) return t;
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            foreach (var go in Engine.Subtree(gameObject_))
            {
                if (go != gameObject_ && !go.activeInHierarchy) continue;
                foreach (var c in go.components)
                    if (c is T t && !c.destroyed) return t;
            }
            return default;
        }

        public T GetComponentInParent<T>()
        {
            for (var tr = transform; tr != null; tr = tr.parent)
                foreach (var c in tr.gameObject.components)
                    if (c is T t && !c.destroyed) return t;
            return default;
        }

        public T[] GetComponentsInChildren<T>() =>
            Engine.Subtree(gameObject_).Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components).Where(c => !c.destroyed).OfType<T>().ToArray();
    }

    /// <summary>
    /// A component that can be enabled and disabled.
    /// </summary>
    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!awoken || !gameObject.activeInHierarchy || Engine.building > 0) return;
                if (value) Engine.Enable(this);
                else Engine.Disable(this);
            }
        }

        internal override bool IsEnabled => _enabled;

        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Base of the game's scripts: messages by name and coroutines.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal List<Coroutine> coroutines = new();

        public MonoBehaviour()
        {
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(routine);
            coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in coroutines) co.done = true;
            coroutines.Clear();
        }
    }

    /// <summary>
    /// A running coroutine; waits on null (a frame), WaitForSeconds (scaled time) or WaitUntil.
    /// </summary>
    public class Coroutine
    {
        private readonly IEnumerator _routine;
        private object _wait;
        private int _lastFrame = -1;
        internal bool done;

        internal Coroutine(IEnumerator routine)
        {
            _routine = routine;
        }

        internal void Advance()
        {
            if (done || _lastFrame == Time.frameCount) return;
            switch (_wait)
            {
                case WaitForSeconds w when Time.time < w.until:
                case WaitUntil u when !u.predicate():
                    return;
            }
            _lastFrame = Time.frameCount;
            if (!_routine.MoveNext())
            {
                done = true;
                return;
            }
            _wait = _routine.Current;
            if (_wait is WaitForSeconds s) s.until = Time.time + s.seconds;
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        internal float until;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public class ScriptableObject : Object
    {
        public ScriptableObject()
        {
        }
    }
}
