// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement): the host's objects, components and maths, no renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; } = "";
        internal bool destroyed, asset;
        internal virtual bool alive => !destroyed;

        public static implicit operator bool(Object o) => o != null && o.alive;
        public override string ToString() => $"{name} ({GetType().Name})";

        // Copies the object with its children and components; references inside the copy point at the copies.
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            // Unlike Unity, the copy gets no Awake or OnEnable, worldPositionStays is ignored, and
            // arrays and other references that are not Objects stay shared with the original.
            var map = new Dictionary<Object, Object>();
            foreach (var t in original.transform.GetComponentsInChildren<Transform>(true))
            {
                map[t.gameObject] = (Object)t.gameObject.MemberwiseClone();
                foreach (var c in t.gameObject.components) map[c] = (Object)c.MemberwiseClone();
            }
            foreach (var o in map.Values)
                for (var type = o.GetType(); type != null; type = type.BaseType)
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = f.GetValue(o);
                        if (value is Object k && map.TryGetValue(k, out var copy)) f.SetValue(o, copy);
                        if (!(value is IList list) || !typeof(Object).IsAssignableFrom(f.FieldType.GetGenericArguments().FirstOrDefault())) continue;
                        var copies = (IList)Activator.CreateInstance(f.FieldType);
                        foreach (var item in list) copies.Add(map.TryGetValue((Object)item, out var n) ? n : item);
                        f.SetValue(o, copies);
                    }
            var clone = (GameObject)map[original];
            clone.asset = false;
            clone.name += "(Clone)";
            clone.transform.parent = parent;
            return clone;
        }

        /// <summary>
        /// Acts at once, where Unity waits until the frame ends; a component gets OnDisable but
        /// never OnDestroy, and a GameObject's components get neither.
        /// </summary>
        public static void Destroy(Object o)
        {
            if (o is Component c)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                (c as MonoBehaviour)?.Call("OnDisable");
            }
            else if (o is GameObject g)
            {
                foreach (var t in g.transform.GetComponentsInChildren<Transform>(true)) t.gameObject.destroyed = true;
                g.transform.parent = null;
            }
        }

        // Like Unity, refuses to destroy a loaded asset, or a part of one, unless told to.
        public static void DestroyImmediate(Object o, bool allowDestroyingAssets = false)
        {
            if (!allowDestroyingAssets && (o.asset || o is Component c && c.gameObject.asset))
                Console.WriteLine($"[Error:Unity] Not destroying asset {o}: assets are destroyed only with allowDestroyingAssets");
            else Destroy(o);
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public Transform transform;
        public bool activeSelf = true;

        public GameObject(string name = "")
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public GameObject gameObject => this;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets the flag; Unity also calls OnEnable or OnDisable on the components.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            // Runs even on an inactive GameObject; Unity waits until it becomes active.
            c.Call("Awake");
            c.Call("OnEnable");
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal override bool alive => !destroyed && gameObject;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return new T[0];
            return gameObject.GetComponents<T>().Concat(transform.children.SelectMany(t => t.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }

        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field: changing it calls no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        // Runs the routine through at once: the stand-in host has no frames to wait for.
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext()) { }
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        private Transform _parent;
        public Vector3 localPosition;
        public Vector3 localEulerAngles;
        /// <summary>
        /// Not composed with the parent's rotation, unlike Unity's world rotation.
        /// </summary>
        public Quaternion rotation = Quaternion.identity;

        public Transform parent
        {
            get => _parent;
            set
            {
                var worldPosition = position;
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
                position = worldPosition;
            }
        }

        public Vector3 position
        {
            // Ignores the parent's rotation and scale, which Unity applies.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }
    }

    public class Camera : Behaviour { }

    // No renderer: playing shows nothing.
    public class ParticleSystem : Component
    {
        public void Play() { }
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
    }

    public class WaitUntil
    {
        /// <summary>
        /// The predicate is ignored; in Unity a coroutine yielding this waits until it returns
        /// true.
        /// </summary>
        public WaitUntil(Func<bool> predicate) { }
    }

    // Only named by the plugin's using alias.
    public static class Debug { }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);

        public float magnitude => (float)Math.Sqrt(Dot(this, this));
        public Vector3 normalized => magnitude > 0 ? this / magnitude : zero;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

        public static float Angle(Vector3 from, Vector3 to)
        {
            var m = from.magnitude * to.magnitude;
            return m == 0 ? 0 : (float)(Math.Acos(Mathf.Clamp(Dot(from, to) / m, -1, 1)) * 180 / Math.PI);
        }

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Yaw about y, then pitch about x, so that the forward axis points along the direction.
        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward.normalized;
            var yaw = Math.Atan2(f.x, f.z) / 2;
            var pitch = -Math.Asin(f.y) / 2;
            float sy = (float)Math.Sin(yaw), cy = (float)Math.Cos(yaw), sp = (float)Math.Sin(pitch), cp = (float)Math.Cos(pitch);
            return new Quaternion(cy * sp, sy * cp, -sy * sp, cy * cp);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            var t = Vector3.Cross(u, v) * 2;
            return v + t * q.w + Vector3.Cross(u, t);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp(float v, float min, float max) => Math.Max(min, Math.Min(max, v));
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0, 1);
        public static float InverseLerp(float a, float b, float v) => a == b ? 0 : Clamp((v - a) / (b - a), 0, 1);
    }

    // Xorshift generator: the same seed gives the same sequence.
    public static class Random
    {
        [Serializable]
        public struct State { public uint a, b, c, d; }

        public static State state = Seeded(0);

        private static State Seeded(int seed)
        {
            var s = (uint)seed;
            return new State { a = s = s * 1812433253u + 1, b = s = s * 1812433253u + 1, c = s = s * 1812433253u + 1, d = s * 1812433253u + 1 };
        }

        public static void InitState(int seed) => state = Seeded(seed);

        private static uint Next()
        {
            var t = state.a ^ (state.a << 11);
            state.a = state.b;
            state.b = state.c;
            state.c = state.d;
            return state.d = state.d ^ (state.d >> 19) ^ t ^ (t >> 8);
        }

        /// <summary>
        /// Never returns 1: the result stays below 1, in steps of 1/16777216, while Unity's can be
        /// 1.
        /// </summary>
        public static float value => (Next() >> 8) / 16777216f;
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : (int)(minInclusive + Next() % ((long)maxExclusive - minInclusive));
    }

    public struct Plane
    {
        public Vector3 normal;
        public float distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            normal = inNormal.normalized;
            distance = -Vector3.Dot(normal, inPoint);
        }
    }

    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
    }

    // Plain stand-in for the renderer's frustum test: a box is seen when it lies in front of the camera.
    public static class GeometryUtility
    {
        /// <summary>
        /// One plane where Unity builds six, so the field of view is ignored.
        /// </summary>
        public static Plane[] CalculateFrustumPlanes(Camera camera) => new[] { new Plane(camera.transform.forward, camera.transform.position) };
        /// <summary>
        /// Only the box's centre is tested, not its size, unlike Unity, which counts a box as seen
        /// when any part of it is inside all planes.
        /// </summary>
        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) => planes.All(p => Vector3.Dot(p.normal, bounds.center) + p.distance > 0);
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
    }

    // The stand-in world has no colliders.
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // The host's part: loading a scene raises sceneLoaded.
        public static void LoadScene(string sceneName) => sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
    }
}
