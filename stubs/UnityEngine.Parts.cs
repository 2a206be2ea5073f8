// Stand-in for the rest of the Unity engine that the plug-in touches (UnityEngine math, renderers, particles,
// audio, rigidbodies, asset bundles; UnityEngine.Events; UnityEngine.SceneManagement; Unity.Entities; TMPro).
// Renderers, particles, audio and rigidbodies only hold data: nothing is drawn, simulated or heard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
        public static Vector3 up => new(0, 1, 0);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
        public static float Distance(Vector3 a, Vector3 b) => (float)Math.Sqrt(Dot(a - b, a - b));
        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            var d = target - current;
            var length = Distance(target, current);
            return length <= maxDistanceDelta || length == 0 ? target : current + d / length * maxDistanceDelta;
        }
        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        internal static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        internal static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        internal static Vector3 Divide(Vector3 a, Vector3 b) => new(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z));
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        /// <summary>
        /// Vectors shorter than the floor are still scaled to unit length here, and zero stays
        /// zero. Unity's normalized gives zero for any vector shorter than about 1e-5.
        /// </summary>
        internal Vector3 normalized => this / Math.Max(Distance(this, zero), 1e-12f);
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0, 0, 0, 1);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            return u * (2f * Vector3.Dot(u, v)) + v * (q.w * q.w - Vector3.Dot(u, u)) + Vector3.Cross(u, v) * (2f * q.w);
        }
        internal Quaternion Normalized()
        {
            var n = (float)Math.Sqrt(x * x + y * y + z * z + w * w);
            return n < 1e-9f ? identity : new(x / n, y / n, z / n, w / n);
        }
        internal static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
        internal static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            axis = axis.normalized;
            double h = angle * Math.PI / 360, s = Math.Sin(h);
            return new((float)(axis.x * s), (float)(axis.y * s), (float)(axis.z * s), (float)Math.Cos(h));
        }
        internal static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward.normalized;
            var r = Vector3.Cross(Vector3.up, f);
            r = Vector3.Dot(r, r) < 1e-12f ? new Vector3(1, 0, 0) : r.normalized;
            var u = Vector3.Cross(f, r);
            float trace = r.x + u.y + f.z;
            if (trace > 0)
            {
                var s = (float)Math.Sqrt(trace + 1) * 2;
                return new((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, s / 4);
            }
            if (r.x > u.y && r.x > f.z)
            {
                var s = (float)Math.Sqrt(1 + r.x - u.y - f.z) * 2;
                return new(s / 4, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
            }
            if (u.y > f.z)
            {
                var s = (float)Math.Sqrt(1 + u.y - r.x - f.z) * 2;
                return new((u.x + r.y) / s, s / 4, (f.y + u.z) / s, (f.x - r.z) / s);
            }
            var t = (float)Math.Sqrt(1 + f.z - r.x - u.y) * 2;
            return new((f.x + r.z) / t, (f.y + u.z) / t, t / 4, (r.y - u.x) / t);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1; }
        public static Color black => new(0, 0, 0);
        public static Color white => new(1, 1, 1);
        public static Color cyan => new(0, 1, 1);
        public static Color green => new(0, 1, 0);
        public static Color magenta => new(1, 0, 1);
        public static Color operator *(Color c, float f) => new(c.r * f, c.g * f, c.b * f) { a = c.a * f };
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always returns a new shader with the asked name, never null. Unity returns null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        readonly HashSet<string> keywords = new();
        readonly Dictionary<string, Color> colors = new();
        readonly Dictionary<string, float> floats = new();
        public Material(Shader shader) { name = shader?.name ?? ""; }
        public Color color { get; set; } = Color.white;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : default;
        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public class Sprite : Object { }
    public class AudioClip : Object
    {
        /// <summary>
        /// Always 0 in this stub, since nothing sets it. In Unity it is the clip's duration in
        /// seconds.
        /// </summary>
        public float length { get; }
    }

    public class Renderer : Component
    {
        /// <summary>
        /// Returns and takes the very object that was set. In Unity, reading material makes a
        /// per-renderer copy of a shared material.
        /// </summary>
        public Material material { get; set; }
        /// <summary>A copy, as in Unity: writing into it does not reach the renderer; setting it does (one material kept).</summary>
        public Material[] materials { get => material is null ? new Material[0] : new[] { material }; set => material = value.FirstOrDefault(); }
    }
    public class MeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; internal set; } = new Transform[0];
    }
    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public Vector3 GetPosition(int index) => positions[index];
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
    }

    public class ParticleSystem : Component
    {
        public float emissionRate { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2 }
    public enum PrimitiveType { Sphere = 0 }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        /// <summary>No mass and no simulation: every force changes the velocity by its own amount.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => velocity += force;
        /// <summary>
        /// The mode is passed on but ignored, so Force, Impulse and VelocityChange all add the
        /// vector as it is. In Unity, Force and Impulse divide by the mass, and Force is also
        /// scaled by the physics step.
        /// </summary>
        public void AddForce(float x, float y, float z, ForceMode mode) => AddForce(new Vector3(x, y, z), mode);
    }

    public class Collider : Component { }
    public class BoxCollider : Collider { }
    public class MeshFilter : Component { }

    /// <summary>The host builds one to deliver a contact with SendMessage("OnCollisionEnter", collision).</summary>
    public class Collision
    {
        public Collision(Transform transform) { this.transform = transform; }
        public Transform transform { get; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class GraphicsBuffer { }

    /// <summary>Reads the plain-text bundle format: one line an object, "path[/child path]: Component, Component".
    /// A .png, .mat or .mp3 line makes a blank Sprite, Material or AudioClip; any other line a prefab (an asset
    /// GameObject) with the named children and components.</summary>
    public class AssetBundle : Object
    {
        [NonSerialized] Dictionary<string, Object> assets;

        public string[] GetAllAssetNames() => assets.Keys.Select(k => k.ToLowerInvariant()).ToArray();
        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out var a) ? a as T : null;

        public static AssetBundle LoadFromStream(Stream stream)
        {
            using var reader = new StreamReader(stream);
            return new AssetBundle { assets = Read(reader) };
        }

        internal static Dictionary<string, Object> Read(TextReader reader)
        {
            var assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
            for (string line; (line = reader.ReadLine()?.Trim()) != null;)
            {
                if (line.Length == 0) continue;
                int colon = line.IndexOf(':');
                var parts = (colon < 0 ? line : line[..colon]).Split('/');
                int k = Math.Max(0, Array.FindIndex(parts, p => p.Contains('.')));
                var key = string.Join("/", parts[..(k + 1)]);
                if (!assets.TryGetValue(key, out var asset))
                {
                    asset = Path.GetExtension(key).ToLowerInvariant() switch
                    {
                        ".png" => new Sprite(),
                        ".mat" => new Material(null),
                        ".mp3" => new AudioClip(),
                        _ => new GameObject { isAsset = true },
                    };
                    asset.name = Path.GetFileNameWithoutExtension(parts[k]);
                    assets[key] = asset;
                }
                if (asset is not GameObject go) continue;
                var t = go.transform;
                foreach (var p in parts[(k + 1)..])
                {
                    var child = t.Find(p);
                    if (child is null)
                    {
                        child = new GameObject(p) { isAsset = true }.transform;
                        child.SetParent(t, false);
                    }
                    t = child;
                }
                if (colon >= 0)
                    foreach (var c in line[(colon + 1)..].Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
                        t.gameObject.AddComponent(typeof(Object).Assembly.GetTypes().First(x => (x.FullName == c || x.Name == c) && typeof(Component).IsAssignableFrom(x)));
            }
            foreach (var go in assets.Values.OfType<GameObject>())
                foreach (var skin in go.GetComponentsInChildren<SkinnedMeshRenderer>(true))
                {
                    var armature = go.GetComponentsInChildren<Transform>(true).FirstOrDefault(x => x.name == "Armature");
                    // Bones are the Armature's active descendants in depth-first order, without
                    // the Armature itself. A prefab with no object named Armature gives each of
                    // its skins an empty bone list, whereas in Unity bones come from the asset's
                    // own skin data.
                    skin.bones = armature is null ? new Transform[0] : armature.GetComponentsInChildren<Transform>().Skip(1).ToArray();
                }
            return assets;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new() { name = "" };
        public static Scene GetActiveScene() => active;

        /// <summary>Host side: destroys the scene objects not kept by DontDestroyOnLoad or DontSave, makes the
        /// named scene active and tells every live GameStateListener.</summary>
        public static void LoadScene(string sceneName)
        {
            // Everything happens at once and nothing of the named scene is created. In Unity,
            // LoadScene completes in the next frame and builds that scene's objects.
            foreach (var g in Object.live.OfType<GameObject>().Where(g => g.transform.m_parent is null && !g.isAsset && !g.keep
                && (g.hideFlags & HideFlags.DontSave) == 0).ToArray())
                Object.Kill(g);
            Object.live.RemoveAll(o => o.destroyed);
            active = new Scene { name = sceneName };
            foreach (var listener in Object.FindObjectsOfType<Landfall.TABS.GameStateListener>())
                EngineLoop.Message(listener, nameof(listener.OnEnterNewScene));
        }
    }
}

namespace Unity.Entities
{
    public struct Entity
    {
        public int Index;
    }

    public class GameObjectEntity : UnityEngine.MonoBehaviour
    {
        public Entity Entity { get; internal set; }
    }

    public class World
    {
        readonly Dictionary<Type, object> managers = new();
        public static World Active { get; } = new();
        public T GetOrCreateManager<T>() where T : new()
        {
            if (!managers.TryGetValue(typeof(T), out var m)) managers[typeof(T)] = m = new T();
            return (T)m;
        }
    }
}

namespace TMPro
{
    public class TMP_Text
    {
        public string text { get; set; }
    }
}
