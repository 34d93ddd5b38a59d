// A plain stand-in for Unity 6's player loop: message calls found by name, the frame's phases,
// deferred destroys, scene loading and quitting.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> roots = new();
        internal static readonly List<(Object obj, float at)> pendingDestroys = new();
        internal static int building;
        internal static bool quitRequested, quit;
        private static readonly Dictionary<(Type, string, int), MethodInfo> Messages = new();

        internal static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToList())
                foreach (var g in Subtree(child.gameObject))
                    yield return g;
        }

        internal static IEnumerable<GameObject> AllObjects() =>
            roots.ToList().Where(r => !r.destroyed).SelectMany(Subtree).Where(go => !go.destroyed);

        /// <summary>
        /// Live components of type T on active scene objects, in hierarchy order.
        /// </summary>
        internal static IEnumerable<T> Live<T>() =>
            AllObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.components.ToList())
                .Where(c => !c.destroyed).OfType<T>();

        private static MethodInfo Find(Type type, string name, int args)
        {
            if (Messages.TryGetValue((type, name, args), out var found)) return found;
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
                if (found != null) break;
            }
            return Messages[(type, name, args)] = found;
        }

        /// <summary>
        /// Calls the message on the component if it declares it; an exception is logged, as Unity does.
        /// </summary>
        internal static void Call(Component c, string name, params object[] args)
        {
            var m = Find(c.GetType(), name, args.Length);
            if (m == null) return;
            try
            {
                m.Invoke(c, args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine($"Exception in {c.GetType().Name}.{name}: {e.InnerException}");
            }
        }

        /// <summary>
        /// Calls the message on every live component of the object (physics and animation events).
        /// </summary>
        internal static void Send(GameObject go, string name, params object[] args)
        {
            // Disabled components get no message here. Unity, by contrast, also delivers collision
            // and trigger messages to disabled MonoBehaviours.
            foreach (var c in go.components.ToList())
                if (!c.destroyed && c.IsEnabled) Call(c, name, args);
        }

        internal static void Wake(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (c.IsEnabled && !c.destroyed) Enable(c);
        }

        internal static void Enable(Component c)
        {
            if (c.enabledCalled) return;
            c.enabledCalled = true;
            Call(c, "OnEnable");
        }

        internal static void Disable(Component c)
        {
            if (c is MonoBehaviour mb && !c.gameObject.activeInHierarchy) mb.StopAllCoroutines();
            if (!c.enabledCalled) return;
            c.enabledCalled = false;
            Call(c, "OnDisable");
        }

        /// <summary>
        /// Wakes every object of the scene made while building, in hierarchy order.
        /// </summary>
        internal static void WakeAll(IEnumerable<GameObject> objects)
        {
            foreach (var go in objects.SelectMany(Subtree).ToList())
                if (go.activeInHierarchy)
                    foreach (var c in go.components.ToList())
                        Wake(c);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (var g in Subtree(go).Reverse().ToList())
                {
                    foreach (var c in g.components.ToList()) DestroyComponent(c);
                    g.destroyed = true;
                }
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                roots.Remove(go);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c.awoken)
            {
                Disable(c);
                Call(c, "OnDestroy");
            }
            if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            c.destroyed = true;
        }

        private static List<Component> Running() =>
            Live<Component>().Where(c => c.awoken && c.IsEnabled).ToList();

        private static void Phase(string message)
        {
            foreach (var c in Running())
                if (!c.destroyed && c.IsEnabled && c.gameObject.activeInHierarchy && c.started)
                    Call(c, message);
        }

        /// <summary>
        /// One frame of deltaTime seconds, in Unity's order.
        /// </summary>
        internal static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            UnityEngine.InputSystem.InputSystem.RunBeginFrame();
            // Physics advances exactly once per frame, by the whole frame time. Unity instead
            // steps physics on a fixed timestep, which can run zero, one or several times in a
            // single frame.
            if (Time.deltaTime > 0f) Physics2D.RunStep(Time.deltaTime);
            foreach (var c in Running())
            {
                if (c.started || c.destroyed || !c.IsEnabled || !c.gameObject.activeInHierarchy) continue;
                c.started = true;
                Call(c, "Start");
            }
            Phase("Update");
            foreach (var mb in Live<MonoBehaviour>().ToList())
            {
                foreach (var co in mb.coroutines.ToList())
                {
                    if (mb.destroyed || !mb.gameObject.activeInHierarchy) break;
                    co.Advance();
                }
                mb.coroutines.RemoveAll(co => co.done);
            }
            Animator.RunStepAll();
            Phase("LateUpdate");
            EndOfFrame();
        }

        /// <summary>
        /// Destroys that the new scene's Awake calls ask for happen in this frame too.
        /// </summary>
        internal static void EndOfFrame()
        {
            DestroyDue();
            SceneManager.LoadPending();
            DestroyDue();
            if (quitRequested) QuitNow();
        }

        private static void DestroyDue()
        {
            var due = pendingDestroys.Where(p => p.at <= Time.time).ToList();
            pendingDestroys.RemoveAll(p => p.at <= Time.time);
            foreach (var (obj, _) in due) DestroyNow(obj);
        }

        internal static void QuitNow()
        {
            foreach (var root in roots.ToList()) DestroyNow(root);
            quit = true;
        }
    }

    /// <summary>
    /// Deep copies of a GameObject hierarchy whose internal references point at the copies.
    /// </summary>
    internal static class Cloner
    {
        internal static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var objects = Engine.Subtree(sourceGo).ToList();
            foreach (var go in objects)
            {
                map[go] = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(GameObject));
                foreach (var c in go.components) map[c] = Activator.CreateInstance(c.GetType(), true);
            }
            foreach (var pair in map.ToList()) CopyFields(pair.Key, pair.Value, map);
            var rootGo = (GameObject)map[sourceGo];
            rootGo.name = sourceGo.name + " (Clone)";
            rootGo.isPrefab = false;
            rootGo.kept = false;
            var root = rootGo.transform;
            root.parent = null;
            if (parent != null)
            {
                root.parent = parent;
                parent.children.Add(root);
            }
            else
            {
                Engine.roots.Add(rootGo);
            }
            if (position.HasValue) root.position = position.Value;
            if (rotation.HasValue) root.rotation = rotation.Value;
            if (rootGo.InScene && Engine.building == 0) Engine.WakeAll(new[] { rootGo });
            return (T)map[original];
        }

        private static bool Serialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsDefined(typeof(NonSerializedAttribute))) return false;
            if (f.DeclaringType.Assembly == typeof(Object).Assembly) return true;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) return false;
            var t = f.FieldType;
            return !typeof(Delegate).IsAssignableFrom(t) && !(t.IsGenericType &&
                (t.GetGenericTypeDefinition() == typeof(Dictionary<,>) || t.GetGenericTypeDefinition() == typeof(HashSet<>)));
        }

        private static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) f.SetValue(to, Clone(f.GetValue(from), map));
        }

        private static object Clone(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            // The map keeps an object that is reached twice as one shared object in the copy.
            // Unity's serializer writes plain class references inline, so in a Unity clone two
            // fields that shared one object get two separate objects.
            if (map.TryGetValue(value, out var mapped)) return mapped;
            var type = value.GetType();
            if (value is Object || value is string || value is Delegate || type.IsValueType || value is Type) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Clone(array.GetValue(i), map), i);
                return copy;
            }
            if (value is System.Collections.IList list && type.IsGenericType)
            {
                var copy = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(Clone(item, map));
                return copy;
            }
            if (type.GetConstructor(Type.EmptyTypes) == null && !type.Assembly.Equals(typeof(Object).Assembly)) return value;
            var result = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            map[value] = result;
            CopyFields(value, result, map);
            return result;
        }
    }
}
