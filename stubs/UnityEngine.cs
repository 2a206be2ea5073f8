// Stand-in for the Unity engine core (UnityEngine): objects, GameObjects, components, the transform hierarchy,
// Instantiate/Destroy with Unity's semantics, messages, coroutines and the frame loop (EngineLoop, host side).
// There is no rendering, physics or sound: see UnityEngine.Parts.cs for the data-holding components.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        [NonSerialized] internal static readonly List<Object> live = new();
        [NonSerialized] static readonly List<Object> pending = new();
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string m_name = "";

        public Object() { live.Add(this); }

        public string name
        {
            get => this is Component c && c.m_go is not null ? c.m_go.name : m_name;
            set { if (this is Component c && c.m_go is not null) c.m_go.name = value; else m_name = value; }
        }
        public HideFlags hideFlags { get; set; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.destroyed, bn = b is null || b.destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null || o.destroyed);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj) { if (obj) pending.Add(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            var g = target as GameObject ?? (target as Component)?.m_go;
            // Marks the root, so the whole hierarchy survives LoadScene. Unity only honours
            // DontDestroyOnLoad on root objects and warns on others.
            if (g is not null) g.transform.root.gameObject.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => live.OfType<T>().Where(InScene).ToArray();

        /// <summary>Active scene objects only: no assets, nothing whose hideFlags hold DontSave.</summary>
        internal static bool InScene(Object o)
        {
            var g = o as GameObject ?? (o as Component)?.m_go;
            return g is not null && !o.destroyed && !g.isAsset && g.activeInHierarchy
                && ((g.hideFlags | g.transform.root.gameObject.hideFlags) & HideFlags.DontSave) == 0;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>Copies the whole hierarchy: references inside it point to the copies, plain data is copied,
        /// runtime event listeners are not. The copies are scene objects and awake after parenting.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            if (original is not GameObject source)
            {
                // Makes a lone copy of the object or component, with no GameObject. In Unity,
                // instantiating a component copies its whole GameObject and returns the copy's
                // matching component.
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var made = new List<(Component from, Component to)>();
            var root = CopyTree(source, map, made);
            foreach (var (from, to) in made) CopyFields(from, to, map);
            root.name = source.name + "(Clone)";
            root.transform.SetParent(parent, false);
            // Only Awake is sent here. Unity also sends OnEnable to active copies.
            foreach (var (_, c) in made) if (c.m_go.activeInHierarchy) EngineLoop.Message(c, "Awake");
            return (T)(Object)root;
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> made)
        {
            var g = new GameObject(src.name) { activeSelf = src.activeSelf };
            map[src] = g;
            map[src.transform] = g.transform;
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localRotation = src.transform.localRotation;
            g.transform.localScale = src.transform.localScale;
            foreach (var c in src.components.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(n);
                map[c] = n;
                made.Add((c, n));
            }
            foreach (var child in src.transform.children) CopyTree(child.gameObject, map, made).transform.SetParent(g.transform, false);
            return g;
        }

        static readonly Type[] engineTypes = { typeof(Object), typeof(Component), typeof(GameObject), typeof(Transform) };

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            // Private fields are copied too unless marked NonSerialized, whereas Unity copies only
            // public or SerializeField ones. Core-library objects, delegates and classes not
            // marked Serializable are shared by reference between original and copy, where Unity
            // would not carry them over.
            for (var t = from.GetType(); t != null && !engineTypes.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized) f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Events.UnityEvent: return new Events.UnityEvent();
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(CopyValue(e, map));
                    return list;
            }
            var type = v.GetType();
            if (!type.IsClass || !type.IsSerializable || v is Delegate || type.Assembly == typeof(object).Assembly) return v;
            var copy = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(v, copy, map);
            return copy;
        }

        /// <summary>End of frame: the destroys asked for take effect.</summary>
        internal static void Flush()
        {
            while (pending.Count > 0)
            {
                var now = pending.ToArray();
                pending.Clear();
                foreach (var o in now) Kill(o);
            }
            live.RemoveAll(o => o.destroyed);
        }

        /// <summary>
        /// No OnDisable or OnDestroy message is sent. Unity sends both when a component is
        /// destroyed.
        /// </summary>
        internal static void Kill(Object o)
        {
            if (o.destroyed || o is Transform) return;
            if (o is GameObject g)
            {
                foreach (var child in g.transform.children.ToArray()) Kill(child.gameObject);
                foreach (var c in g.components) c.destroyed = true;
                g.transform.m_parent?.children.Remove(g.transform);
            }
            else if (o is Component c) c.m_go?.components.Remove(c);
            o.destroyed = true;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_go;
        public GameObject gameObject => m_go;
        public Transform transform => m_go?.transform;
        public T GetComponent<T>() => m_go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_go.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;
        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.Start(this, routine);
        public Coroutine StartCoroutine(string methodName) =>
            StartCoroutine((IEnumerator)EngineLoop.FindMessage(GetType(), methodName).Invoke(this, null));
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new();
        [NonSerialized] internal bool isAsset, keep;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) { this.name = name; Attach(new Transform()); }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf { get; internal set; } = true;
        internal bool activeInHierarchy => activeSelf && (transform.m_parent is null || transform.m_parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes: no Awake, OnEnable or OnDisable runs. So components added while
        /// the object was inactive never awake here, unlike in Unity.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetActive(bool value) { activeSelf = value; }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>On an active scene object Awake runs at once; on an asset nothing runs.</summary>
        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (!isAsset && activeInHierarchy) EngineLoop.Message(c, "Awake");
            return c;
        }

        internal void Attach(Component c) { c.m_go = this; components.Add(c); }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }
        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeSelf) return;
            foreach (var c in components) if (c is T t) found.Add(t);
            foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        /// <summary>
        /// Matches the name only. Unity also accepts a path with '/' separators.
        /// </summary>
        public static GameObject Find(string name) => FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == name);

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            // Unlike Unity, no collider is added.
            g.AddComponent<MeshFilter>();
            g.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
            return g;
        }

        /// <summary>Calls the named message on every MonoBehaviour of this object (the host delivers collisions so).</summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in components.OfType<MonoBehaviour>().ToArray()) EngineLoop.Message(c, methodName, value);
        }
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> children = new();
        [NonSerialized] Quaternion m_rotation = Quaternion.identity;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get => m_rotation; set => m_rotation = value.Normalized(); }
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root => m_parent is null ? this : m_parent.root;

        internal void SetParent(Transform p, bool keepWorld)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            m_parent?.children.Remove(this);
            m_parent = p;
            p?.children.Add(this);
            if (!keepWorld) return;
            position = pos;
            rotation = rot;
            localScale = p is null ? scale : Vector3.Divide(scale, p.lossyScale);
        }

        internal Vector3 lossyScale => m_parent is null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);

        public Vector3 position
        {
            get => m_parent is null ? localPosition : m_parent.position + m_parent.rotation * Vector3.Scale(m_parent.lossyScale, localPosition);
            set => localPosition = m_parent is null ? value
                : Vector3.Divide(Quaternion.Inverse(m_parent.rotation) * (value - m_parent.position), m_parent.lossyScale);
        }
        public Quaternion rotation
        {
            get => m_parent is null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent is null ? value : Quaternion.Inverse(m_parent.rotation) * value.Normalized();
        }
        public Vector3 forward => rotation * new Vector3(0, 0, 1);
        public Vector3 right => rotation * new Vector3(1, 0, 0);
        public Vector3 up => rotation * Vector3.up;

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) is null) return null;
            return t;
        }

        public void LookAt(Vector3 worldPosition)
        {
            var d = worldPosition - position;
            if (Vector3.Dot(d, d) > 1e-12f) rotation = Quaternion.LookRotation(d);
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float seconds;
        double until = -1;
        public WaitForSecondsRealtime(float time) { seconds = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realNow + seconds;
                return Time.realNow < until - 1e-6;
            }
        }
    }

    public static class Time
    {
        internal static double now, realNow;
        public static float deltaTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        internal static void Advance(float dt) { deltaTime = dt * timeScale; now += deltaTime; realNow += dt; }
    }

    public static class Input
    {
        static readonly HashSet<int> down = new();
        public static bool GetMouseButtonDown(int button) => down.Contains(button);
        /// <summary>Host side: the button counts as pressed during the next frame only.</summary>
        public static void SetMouseButtonDown(int button) => down.Add(button);
        internal static void Clear() => down.Clear();
    }

    public static class Random
    {
        static readonly System.Random rng = new();
        /// <summary>
        /// The maximum is never returned here, since NextDouble stays below 1. Unity's float Range
        /// can return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)rng.NextDouble() * (maxInclusive - minInclusive);
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().Where(o => !o.destroyed).ToArray();
    }

    /// <summary>Host side: drives frames. Tick runs Start, FixedUpdate, Update, the coroutines, the posted
    /// continuations and the end-of-frame destroys, with a SynchronizationContext whose posts run on the loop.</summary>
    public static class EngineLoop
    {
        sealed class Routine
        {
            internal MonoBehaviour owner;
            internal IEnumerator steps;
            internal object wait;
            internal double until;
            internal int frame;
            internal bool done;
        }

        sealed class LoopContext : SynchronizationContext
        {
            internal readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new();
            public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
        }

        static int frame;
        static readonly List<Routine> routines = new();
        static readonly LoopContext context = new();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new();

        public static void Run(float seconds, float dt = 0.02f)
        {
            for (int i = 0, n = (int)Math.Round(seconds / dt); i < n; i++) Tick(dt);
        }

        public static void Tick(float dt)
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                frame++;
                Time.Advance(dt);
                var behaviours = Object.live.OfType<MonoBehaviour>().Where(Runs).ToList();
                foreach (var b in behaviours)
                    if (!b.started) { b.started = true; Message(b, "Start"); }
                // FixedUpdate runs exactly once a tick, with the same step as Update. Unity runs
                // it zero or more times a frame on its own fixed step.
                foreach (var b in behaviours) if (Runs(b)) Message(b, "FixedUpdate");
                foreach (var b in behaviours) if (Runs(b)) Message(b, "Update");
                foreach (var r in routines.ToArray())
                {
                    if (r.done) continue;
                    // Only a destroyed owner ends a routine. Unity also stops coroutines when
                    // their GameObject is deactivated.
                    if (r.owner == null) r.done = true;
                    else if (Ready(r)) Step(r);
                }
                routines.RemoveAll(r => r.done);
                while (context.posted.TryDequeue(out var post))
                {
                    try { post.Item1(post.Item2); }
                    catch (Exception e) { Debug.Log(e); }
                }
                Object.Flush();
            }
            finally
            {
                Input.Clear();
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        static bool Runs(MonoBehaviour b) => !b.destroyed && b.enabled && b.m_go is { isAsset: false, activeInHierarchy: true };

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator steps)
        {
            var r = new Routine { owner = owner, steps = steps };
            routines.Add(r);
            Step(r);
            return new Coroutine();
        }

        static bool Ready(Routine r)
        {
            if (r.frame >= frame) return false;
            try
            {
                // Any other yielded value, a Coroutine or a nested IEnumerator included, just
                // waits one frame. Unity waits for a yielded coroutine to finish and runs a
                // yielded IEnumerator as a nested coroutine.
                return r.wait switch
                {
                    WaitForSeconds => Time.now >= r.until - 1e-6,
                    CustomYieldInstruction c => !c.keepWaiting,
                    _ => true,
                };
            }
            catch (Exception e) { Debug.Log(e); r.done = true; return false; }
        }

        static void Step(Routine r)
        {
            r.frame = frame;
            try
            {
                if (!r.steps.MoveNext()) { r.done = true; return; }
            }
            catch (Exception e) { Debug.Log(e); r.done = true; return; }
            r.wait = r.steps.Current;
            if (r.wait is WaitForSeconds w) r.until = Time.now + w.seconds;
        }

        /// <summary>A message is found by name in the class and its base classes, private ones included.</summary>
        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
            return messages[(type, name)] = m;
        }

        /// <summary>A message that throws is logged and the engine goes on, as Unity does.</summary>
        internal static void Message(Component c, string name, object arg = null)
        {
            var m = FindMessage(c.GetType(), name);
            if (m == null) return;
            try { m.Invoke(c, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
        }
    }
}
