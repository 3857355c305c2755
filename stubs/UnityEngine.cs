// Stand-in for the Unity engine (UnityEngine): objects, components, transforms, math types,
// resources, asset bundles and a physics step. No rendering; the world is a ground plane at y = 0.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return (T)(Object)go.Copy(go.name + "(Clone)", true);
            var copy = (T)original.MemberwiseClone();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            original.Copy(original.name + "(Clone)", true, position, rotation);

        /// <summary>
        /// Destruction takes effect during the call here: components leave the lists and OnDestroy
        /// runs at once. Unity delays Destroy until the end of the current frame.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (!o) return;
            if (o is GameObject go)
            {
                foreach (var t in go.GetComponentsInChildren<Transform>()) t.gameObject.DestroyComponents();
                go.transform.SetParent(null);
                return;
            }
            if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                Physics.live.Remove(c);
                Component.Call(c, "OnDestroy");
            }
            o.destroyed = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Component => Physics.live.OfType<T>().Where(c => c).ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool live = !prefabMode;
        internal static bool prefabMode;
        public Transform transform;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public GameObject gameObject => this;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            // Only Awake runs on a new component here, and only on a live object; Unity also calls
            // OnEnable and, before the first frame update, Start.
            if (live) Component.Start(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>())).ToArray();

        internal void DestroyComponents()
        {
            foreach (var c in components.ToArray()) Destroy(c);
            destroyed = true;
        }

        /// <summary>A deep copy of this object and its children, with references inside the copy remapped.</summary>
        internal GameObject Copy(string newName, bool makeLive, Vector3? position = null, Quaternion? rotation = null)
        {
            var map = new Dictionary<object, object>();
            var copy = CopyTree(map);
            copy.name = newName;
            foreach (var c in copy.GetComponentsInChildren<Component>()) Remap(c, map);
            if (position.HasValue) copy.transform.position = position.Value;
            if (rotation.HasValue) copy.transform.rotation = rotation.Value;
            if (makeLive) foreach (var c in copy.GetComponentsInChildren<Component>()) { c.gameObject.live = true; Component.Start(c); }
            return copy;
        }

        private GameObject CopyTree(Dictionary<object, object> map)
        {
            var copy = (GameObject)MemberwiseClone();
            copy.components = new List<Component>();
            copy.live = false;
            map[this] = copy;
            foreach (var c in components)
            {
                var cc = (Component)c.MemberwiseCloneComponent();
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
            }
            copy.transform = (Transform)map[transform];
            copy.transform.children = transform.children.Select(t => t.gameObject.CopyTree(map).transform).ToList();
            foreach (var t in copy.transform.children) t.parent = copy.transform;
            return copy;
        }

        private static void Remap(Component c, Dictionary<object, object> map)
        {
            for (var type = c.GetType(); type != typeof(Object); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(c);
                    if (value != null && map.TryGetValue(value, out var mapped)) f.SetValue(c, mapped);
                    else if (value is IList list && !(value is Array) && f.Name != nameof(Transform.children))
                    {
                        var fresh = (IList)Activator.CreateInstance(value.GetType());
                        foreach (var item in list) fresh.Add(item != null && map.TryGetValue(item, out var m) ? m : item);
                        f.SetValue(c, fresh);
                    }
                    else if (value is IDictionary dictionary)
                    {
                        var fresh = (IDictionary)Activator.CreateInstance(value.GetType());
                        foreach (DictionaryEntry e in dictionary) fresh.Add(e.Key, e.Value);
                        f.SetValue(c, fresh);
                    }
                }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        internal object MemberwiseCloneComponent() => MemberwiseClone();

        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(Component c, string method)
        {
            var key = (c.GetType(), method);
            if (!methods.TryGetValue(key, out var m))
            {
                for (var t = c.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            m?.Invoke(c, null);
        }

        internal static void Start(Component c)
        {
            Physics.live.Add(c);
            Call(c, "Awake");
        }
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        /// <summary>
        /// Each transform keeps its own position here, so moving a parent does not move its
        /// children; in Unity, position is the world position worked out through the hierarchy.
        /// </summary>
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent;
        internal List<Transform> children = new List<Transform>();

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Only direct children are matched here, by exact name; Unity's Find also takes a path
        /// such as a/b to reach deeper children.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(t => t.gameObject.name == n);
    }

    public class Sprite : Object { }
    public class Animator : Component { }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string property, Color color) => colors[property] = color;
    }

    public class LineRenderer : Component
    {
        public Color startColor, endColor;
        public Material material = new Material();
        public float startWidth = 1f, endWidth = 1f;
    }

    public class AnimationCurve
    {
        public float startTime, startValue, endTime, endValue;
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { startTime = timeStart, startValue = valueStart, endTime = timeEnd, endValue = valueEnd };
        /// <summary>
        /// This stub gives a straight line; Unity's EaseInOut curve is smoothed at both ends.
        /// </summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            Linear(timeStart, valueStart, timeEnd, valueEnd);
    }

    public class AssetBundle : Object
    {
        private Stream stream;

        /// <summary>
        /// The bundle is a list of asset names, one a line; each loads as a blank sprite. As in
        /// Unity, assets are read from the stream when loaded, so it must stay open.
        /// </summary>
        public static AssetBundle LoadFromStream(Stream stream) => new AssetBundle { stream = stream };

        public T LoadAsset<T>(string assetName) where T : Object, new()
        {
            stream.Position = 0;
            var names = new StreamReader(stream, System.Text.Encoding.UTF8, true, 1024, true).ReadToEnd().Split('\n').Select(s => s.Trim());
            return typeof(T) == typeof(Sprite) && names.Contains(assetName) ? new T { name = assetName } : null;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Time
    {
        public static float fixedTime;
        public static float fixedDeltaTime = 0.02f;
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        public static float value => (float)random.NextDouble();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Clamp01(float f) => f < 0f ? 0f : f > 1f ? 1f : f;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public float sqrMagnitude => x * x + y * y + z * z;
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : zero;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static float Angle(Vector3 a, Vector3 b) =>
            (float)(Math.Acos(Math.Max(-1f, Math.Min(1f, Dot(a.normalized, b.normalized)))) * 180.0 / Math.PI);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;
        public static Vector3 operator /(Vector3 a, float f) => new Vector3(a.x / f, a.y / f, a.z / f);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-9f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
        public override string ToString() => $"({x}, {y}, {z})";
    }

    /// <summary>A rotation kept as the direction it turns forward into.</summary>
    public struct Quaternion
    {
        internal Vector3 facing;
        public static Quaternion identity => new Quaternion { facing = Vector3.forward };
        public static Quaternion LookRotation(Vector3 forward) => new Quaternion { facing = forward.normalized };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color cyan => new Color(0, 1, 1);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + direction * distance;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
    }

    public static class Physics
    {
        internal static readonly List<Component> live = new List<Component>();

        /// <summary>Only the world's ground plane at y = 0 is hit.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            // The layerMask argument is ignored here, while Unity reports only hits on the layers
            // it selects.
            if (ray.direction.y >= 0f) return false;
            float distance = -ray.origin.y / ray.direction.y;
            if (distance > maxDistance) return false;
            hitInfo = new RaycastHit { point = ray.GetPoint(distance), distance = distance };
            return true;
        }

        /// <summary>Advances time by one step and runs FixedUpdate on every live component.</summary>
        public static void Simulate(float step)
        {
            // Unity's Physics.Simulate only steps the physics scene: it neither calls FixedUpdate
            // nor moves Time.fixedTime. This stub does both.
            Time.fixedDeltaTime = step;
            Time.fixedTime += step;
            foreach (var c in live.ToArray())
                if (c) Component.Call(c, "FixedUpdate");
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>One shared asset a path, built by the game's content on first load; null where the game has none.</summary>
        public static T Load<T>(string path) where T : Object
        {
            path = path.ToLowerInvariant();
            if (!loaded.TryGetValue(path, out var asset))
            {
                GameObject.prefabMode = true;
                try { asset = RoR2.GameContent.Build(path); } finally { GameObject.prefabMode = false; }
                if (asset == null) return null;
                loaded[path] = asset;
            }
            return asset as T;
        }
    }
}
