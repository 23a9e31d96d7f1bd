// Stand-in for the Unity engine (UnityEngine): only the members the plug-in calls, with their real
// vector, rotation and transform maths and box-collider physics, plus the stand-in's own frame loop
// (Frames) that calls Awake when a component is added and Update, then LateUpdate, on each frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }
    public enum QueryTriggerInteraction { Ignore, Collide }
    public enum PrimitiveType { Cube }

#pragma warning disable CS0660, CS0661
    public class Object
    {
        private static int lastId;
        private readonly int id = ++lastId;
        internal bool destroyed, keep;
        public virtual string name { get; set; }
        public int GetInstanceID() => id;

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Live(a), Live(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        private static Object Live(Object o) => o is null || o.destroyed ? null : o;

        // Takes effect at the end of the frame.
        public static void Destroy(Object o) => Frames.doomed.Add(o);

        internal static void DestroyImmediate(Object o)
        {
            if (o.destroyed) return;
            o.destroyed = true;
            if (o is Component c) c.gameObject.components.Remove(c);
            if (!(o is GameObject g)) return;
            foreach (var child in g.transform.children.ToArray()) DestroyImmediate(child.gameObject);
            foreach (var part in g.components) part.destroyed = true;
            g.transform.SetParent(null, false);
            GameObject.scene.Remove(g);
        }

        public static void DontDestroyOnLoad(Object o) => o.keep = true;

        /// <summary>
        /// Only components are searched, so FindObjectsByType&lt;GameObject&gt; finds nothing here,
        /// while Unity returns the scene's game objects.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode mode) where T : Object =>
            GameObject.scene.SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            scene.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = Attach(new T());
            (c as MonoBehaviour)?.Call("Awake");
            return c;
        }

        private T Attach<T>(T c) where T : Component
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Unity's primitive also gets a MeshFilter; this one has only a renderer and a box
        /// collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var g = new GameObject(type.ToString());
            g.AddComponent<MeshRenderer>();
            g.AddComponent<BoxCollider>();
            return g;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class MonoBehaviour : Component
    {
        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : parent.rotation.Inverse() * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;
        internal Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (!worldPositionStays) return;
            position = pos;
            rotation = rot;
        }

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 local = rotation.Inverse() * (p - position), s = lossyScale;
            return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
        }

        public bool IsChildOf(Transform t)
        {
            for (Transform x = this; x != null; x = x.parent)
                if (x == t) return true;
            return false;
        }
    }

    /// <summary>
    /// A plain class here that is attached to nothing; in Unity RectTransform derives from
    /// Transform.
    /// </summary>
    public class RectTransform
    {
        public Vector2 pivot, sizeDelta;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public float sqrMagnitude => Dot(this, this);
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized => magnitude > 1e-5f ? this * (1f / magnitude) : new Vector3();
        public void Normalize() => this = normalized;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        public static Vector3 operator *(float f, Vector3 a) => a * f;

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 normal) => v - normal * (Dot(v, normal) / Dot(normal, normal));

        public string ToString(string format) => "(" + string.Join(", ",
            new[] { x, y, z }.Select(f => f.ToString(format, CultureInfo.InvariantCulture))) + ")";
        internal N.Vector3 Numerics => new N.Vector3(x, y, z);
    }

    public struct Quaternion
    {
        private const float Rad = (float)(Math.PI / 180.0);
        private readonly N.Quaternion q;
        private Quaternion(N.Quaternion q) { this.q = q; }

        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        // The engine turns about z, then x, then y: the same order as yaw-pitch-roll.
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Rad, x * Rad, z * Rad));

        public static Quaternion AngleAxis(float angle, Vector3 axis) =>
            new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis.Numerics), angle * Rad));

        public static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 f = forward.normalized;
            return Euler((float)Math.Asin(-f.y) / Rad, (float)Math.Atan2(f.x, f.z) / Rad, 0f);
        }

        public Vector3 eulerAngles
        {
            get
            {
                Vector3 f = this * Vector3.forward, u = this * Vector3.up, r = this * new Vector3(1f, 0f, 0f);
                return new Vector3(Degrees(Math.Asin(Math.Clamp(-f.y, -1f, 1f))), Degrees(Math.Atan2(f.x, f.z)), Degrees(Math.Atan2(r.y, u.y)));
            }
        }

        private static float Degrees(double radians)
        {
            float d = (float)radians / Rad % 360f;
            return d < 0f ? d + 360f : d;
        }

        internal Quaternion Inverse() => new Quaternion(N.Quaternion.Inverse(q));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.q * b.q);

        public static Vector3 operator *(Quaternion a, Vector3 v)
        {
            N.Vector3 r = N.Vector3.Transform(v.Numerics, a.q);
            return new Vector3(r.X, r.Y, r.Z);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);

        public static float DeltaAngle(float current, float target)
        {
            float d = ((target - current) % 360f + 360f) % 360f;
            return d > 180f ? d - 360f : d;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public class Camera : Component
    {
        /// <summary>
        /// Returns the first camera of any kind; Unity's Camera.main is the first enabled camera
        /// tagged MainCamera, or null.
        /// </summary>
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault();
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always makes a shader; Unity's Shader.Find gives null for a name it does not know.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Color color;
        public Material(Shader shader) { name = shader?.name; }
    }

    public class MeshRenderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial;
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Fixed to the object's position; in Unity it follows the body's centre of mass.
        /// </summary>
        public Vector3 worldCenterOfMass => transform.position;
    }

    public class Collider : Component
    {
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = new Vector3(1f, 1f, 1f);

        // The box in world space: its centre, its three axes and the half size along each.
        internal Vector3 Box(out Vector3[] axes, out float[] half)
        {
            Quaternion r = transform.rotation;
            axes = new[] { r * new Vector3(1f, 0f, 0f), r * Vector3.up, r * Vector3.forward };
            Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            half = new[] { Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z) };
            return transform.TransformPoint(center);
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point, normal;
    }

    public static class Physics
    {
        private static IEnumerable<BoxCollider> Boxes(QueryTriggerInteraction triggers) =>
            Object.FindObjectsByType<BoxCollider>(FindObjectsSortMode.None)
                .Where(c => !c.isTrigger || triggers != QueryTriggerInteraction.Ignore);

        // Every box the ray enters within maxDistance; a box that holds the origin is not hit.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            Vector3 dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (BoxCollider c in Boxes(triggers))
            {
                Vector3 from = origin - c.Box(out Vector3[] axes, out float[] half), normal = new Vector3();
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    float p = Vector3.Dot(axes[i], from), d = Vector3.Dot(axes[i], dir);
                    if (Math.Abs(d) < 1e-6f)
                    {
                        if (Math.Abs(p) > half[i]) near = float.PositiveInfinity;
                        continue;
                    }
                    float t1 = (-half[i] - p) / d, t2 = (half[i] - p) / d;
                    if (Math.Min(t1, t2) > near)
                    {
                        near = Math.Min(t1, t2);
                        normal = d > 0f ? -axes[i] : axes[i];
                    }
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near <= far && near >= 0f && near <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = near, point = origin + dir * near, normal = normal });
            }
            return hits.ToArray();
        }

        // Every box that overlaps the turned query box, found by separating axes.
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction triggers)
        {
            Vector3[] a = { orientation * new Vector3(1f, 0f, 0f), orientation * Vector3.up, orientation * Vector3.forward };
            float[] ha = { halfExtents.x, halfExtents.y, halfExtents.z };
            return Boxes(triggers).Where(c =>
            {
                Vector3 d = c.Box(out Vector3[] b, out float[] hb) - center;
                foreach (Vector3 axis in a.Concat(b).Concat(a.SelectMany(x => b.Select(y => Vector3.Cross(x, y)))))
                {
                    if (axis.sqrMagnitude < 1e-6f) continue;
                    if (Math.Abs(Vector3.Dot(d, axis)) > Reach(axis, a, ha) + Reach(axis, b, hb)) return false;
                }
                return true;
            }).ToArray<Collider>();
        }

        private static float Reach(Vector3 axis, Vector3[] axes, float[] half) =>
            half[0] * Math.Abs(Vector3.Dot(axes[0], axis)) + half[1] * Math.Abs(Vector3.Dot(axes[1], axis)) + half[2] * Math.Abs(Vector3.Dot(axes[2], axis));
    }

    // The stand-in's own frame loop; the engine runs it in the game.
    public static class Frames
    {
        public const float Length = 0.1f;
        internal static readonly List<Object> doomed = new List<Object>();

        // Runs frames for that long (one at least), calling afterFrame after each.
        public static void Run(float seconds, Action afterFrame = null)
        {
            for (int n = Math.Max(1, (int)Math.Round(seconds / Length)); n > 0; n--)
            {
                Time.frameCount++;
                // Every frame lasts exactly 0.1 s of game time, with no real time passing; in the
                // engine deltaTime follows the real frame time.
                Time.deltaTime = Length;
                Time.time += Length;
                MonoBehaviour[] live = Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);
                foreach (MonoBehaviour m in live) m.Call("Update");
                foreach (MonoBehaviour m in live) m.Call("LateUpdate");
                foreach (Object o in doomed.ToArray()) Object.DestroyImmediate(o);
                doomed.Clear();
                afterFrame?.Invoke();
            }
        }

        // Unloads the scene: every object but those kept across loads (all: those too).
        public static void Unload(bool all)
        {
            foreach (GameObject g in GameObject.scene.ToArray())
                if (all || !g.keep) Object.DestroyImmediate(g);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic { }
}
