// 엔진(Unity)의 대역: UnityEngine, UnityEngine.Events, UnityEngine.Rendering.
// 엔진은 이 기계에 없어서, 스크립트가 부르는 멤버만 그 호출에서 짐작해 평범하게 흉내 낸다.
// 화면과 스피커는 없다: 그리지 않고, 소리는 클립마다 한 줄을 찍는다.
// 호스트(예제·테스트)가 부르는 것은 EngineHost의 Reset, Step, Run뿐이다.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Sin(float f) => (float)Math.Sin(f);
        public static float Cos(float f) => (float)Math.Cos(f);
        public static float Tan(float f) => (float)Math.Tan(f);
        public static float Exp(float f) => (float)Math.Exp(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
        public static float Abs(float f) => Math.Abs(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float InverseLerp(float a, float b, float v) => a != b ? Clamp01((v - a) / (b - a)) : 0f;

        public static float SmoothStep(float from, float to, float t)
        {
            t = Clamp01(t);
            t = -2f * t * t * t + 3f * t * t;
            return to * t + from * (1f - t);
        }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta) return target;
            return current + Math.Sign(target - current) * maxDelta;
        }

        public static bool Approximately(float a, float b)
            => Math.Abs(b - a) < Max(1e-6f * Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) { t = Mathf.Clamp01(t); return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t); }
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0f) { }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);

        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public void Normalize() => this = normalized;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && v == this;
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Cross(Vector3 a, Vector3 b)
            => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp01(t);

        public static float Angle(Vector3 from, Vector3 to)
        {
            float d = (float)Math.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
            if (d < 1e-15f) return 0f;
            return (float)Math.Acos(Mathf.Clamp(Dot(from, to) / d, -1f, 1f)) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// Internal here, while Unity's Vector3.SignedAngle is public.
        /// </summary>
        internal static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis)
            => Angle(from, to) * (Dot(axis, Cross(from, to)) < 0f ? -1f : 1f);

        public static Vector3 ProjectOnPlane(Vector3 v, Vector3 normal)
        {
            float n = normal.sqrMagnitude;
            if (n < 1e-15f) return v;
            return v - normal * (Dot(v, normal) / n);
        }

        // 방향은 각도로, 길이는 직선으로 보간한다
        public static Vector3 Slerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            float ma = a.magnitude, mb = b.magnitude;
            if (ma < 1e-6f || mb < 1e-6f) return Lerp(a, b, t);
            Vector3 na = a / ma, nb = b / mb;
            float dot = Mathf.Clamp(Dot(na, nb), -1f, 1f);
            Vector3 side = nb - na * dot;
            if (side.sqrMagnitude < 1e-10f)
            {
                if (dot > 0f) return Lerp(a, b, t);
                side = Cross(na, Math.Abs(na.y) < 0.99f ? up : right);
            }
            float angle = (float)Math.Acos(dot) * t;
            return (na * Mathf.Cos(angle) + side.normalized * Mathf.Sin(angle)) * (ma + (mb - ma) * t);
        }
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var u = new Vector3(q.x, q.y, q.z);
            Vector3 t = Vector3.Cross(u, v) * 2f;
            return v + t * q.w + Vector3.Cross(u, t);
        }

        public static Quaternion Inverse(Quaternion q)
        {
            float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
            if (n < 1e-12f) return identity;
            return new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
        }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            axis = axis.normalized;
            if (axis.sqrMagnitude < 1e-12f) return identity;
            float h = angle * Mathf.Deg2Rad * 0.5f, s = Mathf.Sin(h);
            return new Quaternion(axis.x * s, axis.y * s, axis.z * s, Mathf.Cos(h));
        }

        // 엔진과 같은 순서: z축, x축, y축 차례로 돈다
        public static Quaternion Euler(float x, float y, float z)
            => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            // A zero forward gives identity silently here; Unity also returns identity but logs
            // that the look rotation viewing vector is zero.
            if (f.sqrMagnitude < 1e-10f) return identity;
            Vector3 r = Vector3.Cross(upwards, f);
            if (r.sqrMagnitude < 1e-10f)
            {
                // 위쪽과 앞이 나란하면 앞 방향만 맞춘다
                Vector3 axis = Vector3.Cross(Vector3.forward, f);
                if (axis.sqrMagnitude < 1e-10f) return f.z > 0f ? identity : AngleAxis(180f, Vector3.up);
                return AngleAxis(Vector3.Angle(Vector3.forward, f), axis);
            }
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            return FromBasis(r, u, f);
        }

        public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

        static Quaternion FromBasis(Vector3 X, Vector3 Y, Vector3 Z)
        {
            float m00 = X.x, m01 = Y.x, m02 = Z.x, m10 = X.y, m11 = Y.y, m12 = Z.y, m20 = X.z, m21 = Y.z, m22 = Z.z;
            float trace = m00 + m11 + m22;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                return new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                return new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                return new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            float s2 = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
            return new Quaternion((m02 + m20) / s2, (m12 + m21) / s2, 0.25f * s2, (m10 - m01) / s2);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (dot < 0f) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); dot = -dot; }
            float ka, kb;
            if (dot > 0.9995f) { ka = 1f - t; kb = t; }
            else
            {
                float th = (float)Math.Acos(dot), s = Mathf.Sin(th);
                ka = Mathf.Sin((1f - t) * th) / s; kb = Mathf.Sin(t * th) / s;
            }
            var q = new Quaternion(a.x * ka + b.x * kb, a.y * ka + b.y * kb, a.z * ka + b.z * kb, a.w * ka + b.w * kb);
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color yellow => new Color(1f, 0.92f, 0.016f);
        public static Color Lerp(Color x, Color y, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
        }
        public override string ToString() => $"({r:0.00}, {g:0.00}, {b:0.00}, {a:0.00})";
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }
        public Vector3 size => extents * 2f;
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;

        // 전체 크기가 amount만큼 커진다 (양쪽에 절반씩)
        public void Expand(float amount) => extents += Vector3.one * (amount * 0.5f);

        public bool Contains(Vector3 p)
        {
            Vector3 lo = min, hi = max;
            return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
        }

        public void Encapsulate(Vector3 p) => SetMinMax(Min(min, p), Max(max, p));
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }

        void SetMinMax(Vector3 lo, Vector3 hi) { extents = (hi - lo) * 0.5f; center = lo + extents; }
        static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    }

    public static class Random
    {
        static readonly System.Random rng = new System.Random();
        /// <summary>
        /// NextDouble never returns 1, whereas Unity's Random.value can return both 0 and 1.
        /// </summary>
        public static float value => (float)rng.NextDouble();
    }

    // 시작·끝에서 기울기 0인 곡선 (EaseInOut)
    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// A curve made with new runs from key (0, 0) to (1, 1) here; Unity's new AnimationCurve
        /// has no keys and evaluates to 0.
        /// </summary>
        float t0, v0, t1 = 1f, v1 = 1f;

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
            => new AnimationCurve { t0 = timeStart, v0 = valueStart, t1 = timeEnd, v1 = valueEnd };

        public float Evaluate(float time)
        {
            float s = t1 != t0 ? Mathf.Clamp01((time - t0) / (t1 - t0)) : 1f;
            return v0 + (v1 - v0) * (3f * s * s - 2f * s * s * s);
        }
    }
}

namespace UnityEngine
{
    // ------------------------------------------------------------------ 속성 (에디터 표시용, 하는 일 없음)
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// Only one required type is kept; Unity's RequireComponent also takes two or three types.
        /// </summary>
        public readonly Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    public enum RuntimeInitializeLoadType { SubsystemRegistration }

    // 플레이가 시작될 때(EngineHost.Reset) 불리는 정적 메서드
    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { }
    }

    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }
    public enum PrimitiveType { Sphere, Quad }
    public enum LightType { Point }
    public enum LightShadows { None }
    public enum RenderMode { WorldSpace }

    // ------------------------------------------------------------------ 시간, 로그
    public static class Time
    {
        internal static double now;
        /// <summary>
        /// deltaTime is whatever Step was given, 1/60 s by default, rather than measured frame
        /// time.
        /// </summary>
        public static float deltaTime { get; internal set; } = EngineHost.DefaultStep;
        public static float time => (float)now;
        /// <summary>
        /// There is no timeScale here, so unscaledTime always equals time.
        /// </summary>
        public static float unscaledTime => (float)now;
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        public static bool isPlaying { get; internal set; }
    }

    // 화면이 없으니 콘솔에 단계와 함께 찍는다
    public static class Debug
    {
        /// <summary>
        /// These write to standard output with a prefix rather than to Unity's log, so a host that
        /// redirects Console captures them.
        /// </summary>
        public static void Log(object message) => Console.WriteLine("[Log] " + message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    }

    // ------------------------------------------------------------------ 오브젝트
    public class Object
    {
        internal bool destroyed;
        string objectName;
        public virtual string name { get => objectName ?? ""; set => objectName = value; }

        // 파괴된 오브젝트는 null과 같고 거짓이다
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();

        // 프레임이 끝날 때 없어진다
        public static void Destroy(Object obj) => EngineHost.DestroyLater(obj);

        public static T FindAnyObjectByType<T>() where T : Object
        {
            var all = FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// Results come in GameObject creation order, then component order within each object;
        /// Unity makes no order promise with FindObjectsSortMode.None.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var found = new List<T>();
            foreach (var go in EngineHost.objects.ToArray())
            {
                if (findObjectsInactive == FindObjectsInactive.Exclude && !go.activeInHierarchy) continue;
                foreach (var c in go.components) if (c is T t && t) found.Add(t);
            }
            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; internal set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parentTransform is null || transform.parentTransform.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { go = this };
            components.Add(transform);
            EngineHost.objects.Add(this);
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value || destroyed) return;
            bool was = activeInHierarchy;
            activeSelf = value;
            EngineHost.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // [RequireComponent]가 요구하는 컴포넌트를 먼저 단다
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);

            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is UI.Graphic || c is Canvas) RectTransform.Replace(this);
            EngineHost.FillSerialized(c, 0);
            if (c is Behaviour b && activeInHierarchy) EngineHost.Awaken(b);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);

        internal Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        /// <summary>
        /// A Quad gets no collider here, while Unity's quad primitive comes with a MeshCollider;
        /// the material has no shader and is named Default-Material.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = type == PrimitiveType.Sphere ? Mesh.Sphere() : Mesh.Quad();
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null);
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            return go;
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }

        public T GetComponent<T>() => go.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        // 자기 자신부터 자식까지. includeInactive가 아니면 계층에서 켜진 것만
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (var c in t.gameObject.components) if (c is T x && !c.destroyed) found.Add(x);
            foreach (var child in t.children.ToArray()) Collect(child, includeInactive, found);
        }
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Quaternion localRotation { get => localRot; set => localRot = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Transform parent => parentTransform;

        public Vector3 position
        {
            get => parentTransform is null ? localPos : parentTransform.TransformPoint(localPos);
            set => localPos = parentTransform is null ? value : parentTransform.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRot : parentTransform.rotation * localRot;
            set => localRot = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 lossyScale => parentTransform is null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl);
        public Vector3 forward => rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

        /// <summary>
        /// Internal here, while Unity's Transform.TransformPoint is public.
        /// </summary>
        internal Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = localPos + localRot * Vector3.Scale(localScl, p);
            return parentTransform is null ? q : parentTransform.TransformPoint(q);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = parentTransform is null ? p : parentTransform.InverseTransformPoint(p);
            q = Quaternion.Inverse(localRot) * (q - localPos);
            return new Vector3(Div(q.x, localScl.x), Div(q.y, localScl.y), Div(q.z, localScl.z));
        }

        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        static float Div(float a, float b) => Math.Abs(b) < 1e-12f ? 0f : a / b;

        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = p is null ? Vector3.one : p.lossyScale;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            EngineHost.ActiveChanged(gameObject, was);
        }

        // 바로 아래 자식만 (꺼진 것도)
        public Transform Find(string n)
        {
            foreach (var c in children) if (c.name == n && !c.destroyed) return c;
            return null;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t is not null; t = t.parentTransform) if (ReferenceEquals(t, p)) return true;
            return false;
        }
    }

    // UI 컴포넌트를 달면 Transform 자리에 들어선다. 앵커가 가운데라 anchoredPosition = localPosition의 xy
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        public Vector2 anchoredPosition
        {
            get => new Vector2(localPos.x, localPos.y);
            set => localPos = new Vector3(value.x, value.y, localPos.z);
        }

        // 자세와 계층의 자리를 그대로 두고 바꿔 끼운다
        internal static void Replace(GameObject go)
        {
            var old = go.transform;
            if (old is RectTransform) return;
            var rt = new RectTransform { go = go, parentTransform = old.parentTransform, localPos = old.localPos, localRot = old.localRot, localScl = old.localScl };
            if (old.parentTransform is not null) old.parentTransform.children[old.parentTransform.children.IndexOf(old)] = rt;
            foreach (var c in old.children) { c.parentTransform = rt; rt.children.Add(c); }
            go.components[go.components.IndexOf(old)] = rt;
            go.transform = rt;
            old.destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        internal bool awoken, started, live;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (!awoken || !go.activeInHierarchy) return;
                if (value) EngineHost.Enable(this);
                else EngineHost.Disable(this);
            }
        }

        public bool isActiveAndEnabled => isEnabled && !destroyed && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        // 첫 yield까지 바로 돌린다. 계층에서 꺼진 오브젝트에서는 시작하지 않는다
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = this, steppedFrame = Time.frameCount };
            c.stack.Push(routine);
            EngineHost.routines.Add(c);
            EngineHost.Advance(c);
            return c;
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }

        public void StopAllCoroutines()
        {
            foreach (var c in EngineHost.routines) if (ReferenceEquals(c.owner, this)) c.done = true;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal double resumeAt;
        internal Coroutine waitFor;
        internal int steppedFrame;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // ------------------------------------------------------------------ 카메라, 빛, 물리
    public sealed class Camera : Behaviour
    {
        public float nearClipPlane = 0.3f;

        // 계층에서 켜진 첫 번째 켜진 카메라
        public static Camera main
        {
            get
            {
                foreach (var go in EngineHost.objects)
                    if (go.activeInHierarchy && go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }
    }

    public sealed class Light : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
        public LightType type;
        public float range = 10f;
        public LightShadows shadows;
    }

    public class Collider : Component { public bool enabled { get; set; } = true; }
    public sealed class SphereCollider : Collider { }
    public sealed class CharacterController : Collider { }

    // 물리 시뮬레이션은 없다: 위치·회전은 Transform 그대로
    public sealed class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
    }

    public static class Physics
    {
        // 물리 장면이 따로 없으니 맞출 것이 없다
        public static void SyncTransforms() { }
    }

    // 그리는 장치가 없어 아무것도 그리지 않는다
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    // ------------------------------------------------------------------ 렌더링
    public sealed class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; }
        public Vector3[] normals { get; set; }
        public int[] triangles { get; set; }
        public Bounds bounds { get; set; }

        public void RecalculateBounds()
        {
            if (vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(vertices[0], Vector3.zero);
            foreach (var v in vertices) b.Encapsulate(v);
            bounds = b;
        }

        // 지름 1의 구 (위도 8줄, 경도 12칸)
        internal static Mesh Sphere()
        {
            var verts = new List<Vector3>();
            for (int i = 0; i <= 8; i++)
                for (int j = 0; j < 12; j++)
                {
                    float lat = Mathf.PI * i / 8f, lon = 2f * Mathf.PI * j / 12f;
                    verts.Add(new Vector3(Mathf.Sin(lat) * Mathf.Cos(lon), Mathf.Cos(lat), Mathf.Sin(lat) * Mathf.Sin(lon)) * 0.5f);
                }
            // Only vertices are set, with no triangles, normals or UVs, unlike Unity's sphere
            // mesh.
            var m = new Mesh { name = "Sphere", vertices = verts.ToArray() };
            m.RecalculateBounds();
            return m;
        }

        // 1 x 1 사각형 (xy 평면)
        internal static Mesh Quad()
        {
            var m = new Mesh
            {
                name = "Quad",
                vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) },
                triangles = new[] { 0, 3, 1, 3, 0, 2 },
            };
            m.RecalculateBounds();
            return m;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        MaterialPropertyBlock block;
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
        }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;

        // 메시 경계 상자의 여덟 꼭짓점을 월드로 옮겨 감싼 상자
        public Bounds bounds
        {
            get
            {
                var mf = GetComponent<MeshFilter>();
                Bounds local = mf && mf.sharedMesh ? mf.sharedMesh.bounds : default;
                var b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.values.Clear();
            if (block != null) foreach (var kv in block.values) properties.values[kv.Key] = kv.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            foreach (var kv in properties.values) block.values[kv.Key] = kv.Value;
        }
    }

    public sealed class MeshRenderer : Renderer { }

    // 넣은 값을 그대로 갖고 있다가 돌려준다
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void SetColor(int nameID, Color value) => values[Shader.NameOf(nameID)] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) ? (Color)v : default;
    }

    // 이름이 같은 .shader 파일(빌드 옆에 복사된 것)이나 TMP 대역이 등록한 셰이더만 찾는다
    public sealed class Shader : Object
    {
        static Dictionary<string, Shader> shipped;
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> idNames = new List<string>();
        internal readonly Dictionary<string, object> defaults = new Dictionary<string, object>();

        public static Shader Find(string name)
        {
            Load();
            return name != null && shipped.TryGetValue(name, out var s) ? s : null;
        }

        public static int PropertyToID(string name)
        {
            // IDs are handed out from 0 in the order names are first asked for, so the first name
            // requested gets 0; Unity's IDs are not sequential.
            if (!ids.TryGetValue(name, out int id)) { id = idNames.Count; ids[name] = id; idNames.Add(name); }
            return id;
        }

        internal static string NameOf(int id) => idNames[id];

        internal static Shader Register(string name)
        {
            Load();
            if (!shipped.TryGetValue(name, out var s)) shipped[name] = s = new Shader { name = name };
            return s;
        }

        static void Load()
        {
            if (shipped != null) return;
            shipped = new Dictionary<string, Shader>();
            var nameRx = new Regex("^\\s*Shader\\s+\"([^\"]+)\"", RegexOptions.Multiline);
            // _Name ("표시 이름", 종류) = 기본값
            var propRx = new Regex("^\\s*(_\\w+)\\s*\\(\\s*\"[^\"]*\"\\s*,\\s*(\\w+)[^)]*\\)\\s*\\)?\\s*=\\s*([-\\d.]+)?", RegexOptions.Multiline);
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.shader", SearchOption.AllDirectories))
            {
                string text = File.ReadAllText(file);
                var m = nameRx.Match(text);
                if (!m.Success) continue;
                var s = new Shader { name = m.Groups[1].Value };
                // Properties { ... } 블록: 괄호 짝을 세어 끝을 찾는다
                int start = text.IndexOf("Properties", StringComparison.Ordinal);
                if (start >= 0)
                {
                    // In "Properties { _A ("A", Float) = 1 }" the count goes to 1 at the first
                    // brace and back to 0 at the last, and the text from the opening brace up to
                    // there is searched.
                    int open = text.IndexOf('{', start), close = open, depth = 0;
                    for (; close < text.Length; close++)
                        if (text[close] == '{') depth++;
                        else if (text[close] == '}' && --depth == 0) break;
                    // Only numeric defaults are read; a Color, Vector or texture property is
                    // stored with a null value, so HasProperty reports it but GetFloat gives 0,
                    // whereas a Unity material knows every default.
                    foreach (Match p in propRx.Matches(text.Substring(open, close - open)))
                        s.defaults[p.Groups[1].Value] = float.TryParse(p.Groups[3].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : null;
                }
                shipped[s.name] = s;
            }
        }
    }

    // 셰이더가 선언한 속성의 기본값으로 시작하고, 넣은 값을 그대로 돌려준다
    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader ? shader.name : "Default-Material";
            if (shader) foreach (var kv in shader.defaults) values[kv.Key] = kv.Value;
        }

        public bool HasProperty(string name) => values.ContainsKey(name);
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public Vector4 GetVector(int nameID) => values.TryGetValue(Shader.NameOf(nameID), out var v) && v is Vector4 x ? x : default;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetFloat(int nameID, float value) => values[Shader.NameOf(nameID)] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetVector(int nameID, Vector4 value) => values[Shader.NameOf(nameID)] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetColor(int nameID, Color value) => values[Shader.NameOf(nameID)] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        static Texture2D gray;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public static Texture2D grayTexture => gray ??= new Texture2D(4, 4) { name = "UnityGrey" };
    }

    // Resources 폴더로 나가는 것은 셰이더 파일뿐이라 머터리얼이나 그림은 찾을 것이 없다
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => null;
    }

    // ------------------------------------------------------------------ 소리 (스피커가 없어 시작한 클립마다 한 줄을 찍는다)
    public sealed class AudioClip : Object
    {
        float[] data;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? samples / (float)frequency : 0f;

        /// <summary>
        /// The stream flag is ignored; the clip just holds its samples in memory.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] values, int offsetSamples)
        {
            Array.Copy(values, 0, data, offsetSamples * channels, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] values, int offsetSamples)
        {
            Array.Copy(data, offsetSamples * channels, values, 0, Math.Min(values.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool playOnAwake = true;
        public float spatialBlend;

        public void Play() { if (clip) Print(clip, volume); }
        /// <summary>
        /// Stop does nothing, since Play only prints a line and nothing keeps sounding.
        /// </summary>
        public void Stop() { }

        /// <summary>
        /// The position is ignored, while Unity plays the clip from a temporary AudioSource placed
        /// there; the volume prints with up to two decimals, so 0.5 shows as 0.5 and 1 as 1.
        /// </summary>
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f) { if (clip) Print(clip, volume); }

        static void Print(AudioClip c, float v) => Console.WriteLine($"[Sound] {c.name} ({v:0.##})");
    }

    // ------------------------------------------------------------------ 월드 캔버스
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        // 에디터가 없어 에디터에서 연결한 리스너는 없다. 코드의 AddListener는 여기에 들지 않는다
        public int GetPersistentEventCount() => 0;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (var c in calls.ToArray()) c(arg0); }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine
{
    // 엔진이 하던 일: 장면의 오브젝트를 들고, 프레임을 한 번씩 돌린다.
    // 호스트(예제·테스트)는 Reset, Step, Run만 부른다.
    public static class EngineHost
    {
        public const float DefaultStep = 1f / 60f;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>장면을 비우고 플레이를 새로 시작한다: 모든 오브젝트를 없애고, 시간·키보드를 0으로, [RuntimeInitializeOnLoadMethod]를 다시 부른다</summary>
        public static void Reset()
        {
            // Every object is marked destroyed without OnDisable or OnDestroy calls, unlike Unity
            // unloading a scene, and RuntimeInitializeOnLoadMethod methods run again on every
            // Reset.
            foreach (var go in objects)
                foreach (var t in Subtree(go)) { t.gameObject.destroyed = true; foreach (var c in t.gameObject.components) c.destroyed = true; }
            objects.Clear();
            routines.Clear();
            pendingDestroy.Clear();
            Time.now = 0;
            Time.frameCount = 0;
            Time.deltaTime = DefaultStep;
            InputSystem.Keyboard.current = null;
            Application.isPlaying = true;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm != typeof(EngineHost).Assembly && !asm.GetReferencedAssemblies().Any(a => a.Name == typeof(EngineHost).Assembly.GetName().Name)) continue;
                foreach (var type in asm.GetTypes())
                    foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))) m.Invoke(null, null);
            }
        }

        /// <summary>한 프레임: 새 컴포넌트의 Start, Update, 코루틴, LateUpdate, 미뤄 둔 Destroy</summary>
        public static void Step(float deltaTime = DefaultStep)
        {
            Application.isPlaying = true;
            Time.deltaTime = deltaTime;
            Time.now += deltaTime;
            Time.frameCount++;

            // There is no FixedUpdate step in this frame order.
            foreach (var b in Behaviours())
                if (!b.started && b.awoken && b.isActiveAndEnabled)
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator routine) ((MonoBehaviour)b).StartCoroutine(routine);
                }
            foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "Update");

            foreach (var c in routines.ToArray())
            {
                if (c.done || c.steppedFrame == Time.frameCount) continue;
                if (c.waitFor != null && !c.waitFor.done) continue;
                // The small tolerance lets WaitForSeconds(0.5) started at t = 1 resume on the step
                // where time reaches 1.5 despite float rounding.
                if (Time.now < c.resumeAt - 1e-6) continue;
                c.waitFor = null;
                c.steppedFrame = Time.frameCount;
                Advance(c);
            }
            routines.RemoveAll(c => c.done);

            foreach (var b in Behaviours()) if (b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");

            while (pendingDestroy.Count > 0)
            {
                var o = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(o);
            }
        }

        /// <summary>seconds 동안 deltaTime 간격으로 프레임을 돌린다</summary>
        public static void Run(float seconds, float deltaTime = DefaultStep)
        {
            // The 0.001 slack keeps rounding error from adding a frame: Run(1) at 1/60 s is 60
            // steps, and Run(0.01) is 1 step.
            int frames = Mathf.CeilToInt(seconds / deltaTime - 1e-3f);
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        static List<Behaviour> Behaviours()
        {
            var list = new List<Behaviour>();
            foreach (var go in objects.ToArray())
                foreach (var c in go.components.ToArray())
                    if (c is Behaviour b && !b.destroyed) list.Add(b);
            return list;
        }

        // 엔진처럼 이름으로 찾아 부른다. 스크립트의 예외는 로그로 남기고 계속 간다
        static object Call(Behaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = b.GetType(); m == null && t != typeof(Behaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return null;
            try { return m.Invoke(b, null); }
            catch (TargetInvocationException e) { LogException(e.InnerException); return null; }
        }

        static void LogException(Exception e) => Debug.LogError("Exception: " + e);

        // ------------------------------------------------------------------ 코루틴
        // 다음 yield까지 돌린다. IEnumerator를 내면 그것을 바로 끝까지 먼저 돌린다
        internal static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { LogException(e); c.done = true; return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; return; }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator inner: c.stack.Push(inner); continue;
                    case WaitForSeconds w: c.resumeAt = Time.now + w.seconds; return;
                    case Coroutine other: c.waitFor = other; return;
                    default: c.resumeAt = 0; return;
                }
            }
        }

        // ------------------------------------------------------------------ 켜기, 끄기, 없애기
        internal static void Awaken(Behaviour b)
        {
            if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            if (b.enabled && b.go.activeInHierarchy) Enable(b);
        }

        internal static void Enable(Behaviour b)
        {
            if (b.live || b.destroyed) return;
            b.live = true;
            Call(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.live) return;
            b.live = false;
            Call(b, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was == now) return;
            if (now) Activate(go);
            else Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c is Behaviour b && !b.destroyed) Awaken(b);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        // 꺼지면 OnDisable을 부르고, 코루틴은 모두 멈춘다
        static void Deactivate(GameObject go)
        {
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b)
                {
                    if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                    Disable(b);
                }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
        }

        internal static void DestroyLater(Object obj)
        {
            if (obj && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                var all = Subtree(go);
                foreach (var t in all)
                    foreach (var c in t.gameObject.components.ToArray())
                        if (c is Behaviour b && b.awoken) Call(b, "OnDestroy");
                go.transform.parentTransform?.children.Remove(go.transform);
                foreach (var t in all)
                {
                    t.gameObject.destroyed = true;
                    foreach (var c in t.gameObject.components) c.destroyed = true;
                    objects.Remove(t.gameObject);
                }
            }
            else if (obj is Component comp && !(obj is Transform))
            {
                if (comp is Behaviour b)
                {
                    if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                    Disable(b);
                    if (b.awoken) Call(b, "OnDestroy");
                }
                comp.go.components.Remove(comp);
                comp.destroyed = true;
            }
            else if (!(obj is Transform)) obj.destroyed = true;
        }

        static List<Transform> Subtree(GameObject go)
        {
            var list = new List<Transform> { go.transform };
            for (int i = 0; i < list.Count; i++) list.AddRange(list[i].children);
            return list;
        }

        // ------------------------------------------------------------------ 직렬화 필드
        // 엔진의 직렬화처럼 public·[SerializeField] 필드의 UnityEvent, [Serializable] 클래스, 배열, 문자열을 null로 두지 않는다
        internal static void FillSerialized(object target, int depth)
        {
            // Filling stops after five levels of nested classes here, while Unity's serializer
            // allows ten.
            if (depth > 4) return;
            for (var t = target.GetType(); t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                    var type = f.FieldType;
                    var value = f.GetValue(target);
                    if (value == null)
                    {
                        if (type == typeof(string)) value = "";
                        else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                        else if (typeof(Events.UnityEventBase).IsAssignableFrom(type) || IsSerializableClass(type)) value = Activator.CreateInstance(type);
                        else continue;
                        f.SetValue(target, value);
                    }
                    if (IsSerializableClass(type)) FillSerialized(value, depth + 1);
                }
        }

        static bool IsSerializableClass(Type t)
            => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
               && !typeof(Events.UnityEventBase).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray && t.GetConstructor(Type.EmptyTypes) != null;
    }
}
