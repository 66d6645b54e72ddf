// Stand-in for the Unity engine (UnityEngine, UnityEngine.Audio). It holds only the members that the
// plug-in and the example call, keeps their state so that it can be read back, and renders, plays and
// simulates nothing. FrameRunner is the stand-in's own: it plays frames the way Unity's player loop does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.Audio;
using N = System.Numerics;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        DontUnloadUnusedAsset = 32,
        HideAndDontSave = 61,
    }

    public class Object
    {
        private static readonly List<Object> live = new List<Object>();
        private bool destroyed;

        public Object()
        {
            live.Add(this);
        }

        public string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        private static bool IsNull(Object o) => o is null || o.destroyed;

        internal static T[] FindAll<T>() => live.OfType<T>().ToArray();

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = Clone(original);
            copy.transform.SetParent(parent, false);
            copy.Wake();
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Clone(original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.Wake();
            return copy;
        }

        // The stand-in destroys at once rather than at the end of the frame.
        public static void Destroy(Object target) => DestroyImmediate(target);

        public static void DestroyImmediate(Object target)
        {
            if (IsNull(target))
            {
                return;
            }
            if (target is GameObject gameObject)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                {
                    DestroyImmediate(child.gameObject);
                }
                foreach (Component component in gameObject.components.Skip(1).ToArray())
                {
                    DestroyImmediate(component);
                }
                gameObject.transform.SetParent(null, false);
            }
            else if (target is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            target.destroyed = true;
            live.Remove(target);
            // This sends OnDestroy to every destroyed behaviour, even one whose object was never
            // active; Unity sends it only to behaviours whose object has been active.
            if (target is MonoBehaviour || target is ScriptableObject)
            {
                Messages.Call(target, "OnDestroy");
            }
        }

        // Copies the hierarchy and its components, then points references inside the copy at the copies.
        private static GameObject Clone(GameObject original)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original, map);
            copy.name = original.name + "(Clone)";
            foreach (Object clone in map.Values.Where(value => value is Component))
            {
                for (Type type = clone.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.GetValue(clone) is Object value && map.TryGetValue(value, out Object replacement))
                        {
                            field.SetValue(clone, replacement);
                        }
                    }
                }
            }
            return copy;
        }

        private static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name) { layer = original.layer, tag = original.tag };
            copy.SetActive(original.activeSelf);
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component component in original.components.Skip(1))
            {
                // The member-wise copy shares arrays, lists and other reference fields between the
                // original and the clone. Unity's Instantiate gives the clone its own copies of
                // serialized fields.
                var clone = (Component)component.MemberwiseClone();
                live.Add(clone);
                clone.gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour.awoken = behaviour.started = false;
                }
                copy.components.Add(clone);
                map[component] = clone;
            }
            foreach (Transform child in original.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            }
            return copy;
        }
    }

    // Unity calls its messages (Awake, Start, Update, LateUpdate, OnDestroy) by name, private or not.
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> found = new Dictionary<(Type, string), MethodInfo>();

        internal static void Call(Object target, string message)
        {
            if (!found.TryGetValue((target.GetType(), message), out MethodInfo method))
            {
                for (Type type = target.GetType(); method == null && type != null; type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                found[(target.GetType(), message)] = method;
            }
            method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
        }

        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only Awake follows activation here. Unity also sends OnEnable and OnDisable when the
        /// object's active state changes.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
            Wake();
        }

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T));
            component.gameObject = this;
            components.Add(component);
            Wake();
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        // Awake runs once, when a behaviour's object is first active in the hierarchy.
        internal void Wake()
        {
            foreach (MonoBehaviour behaviour in GetComponentsInChildren<MonoBehaviour>())
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Messages.Call(behaviour, "Awake");
                }
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parent == null ? local : parent.localToWorldMatrix * local;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = parent == null ? value : parent.localToWorldMatrix.inverse.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);
        public Vector3 forward => rotation * Vector3.forward;

        /// <summary>
        /// When worldPositionStays is true, this keeps only world position and rotation. Unity also
        /// adjusts localScale so that the world scale stays the same.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public float magnitude => MathF.Sqrt(x * x + y * y);
        public Vector2 normalized => magnitude > 1e-5f ? new Vector2(x / magnitude, y / magnitude) : zero;

        public static float Angle(Vector2 from, Vector2 to)
        {
            float lengths = from.magnitude * to.magnitude;
            return lengths < 1e-15f ? 0f : MathF.Acos(Mathf.Clamp((from.x * to.x + from.y * to.y) / lengths, -1f, 1f)) * Mathf.Rad2Deg;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);

        internal N.Vector3 Numerics => new N.Vector3(x, y, z);
        internal static Vector3 From(N.Vector3 v) => new Vector3(v.X, v.Y, v.Z);

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Min(Vector3 a, Vector3 b) => From(N.Vector3.Min(a.Numerics, b.Numerics));
        public static Vector3 Max(Vector3 a, Vector3 b) => From(N.Vector3.Max(a.Numerics, b.Numerics));
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F4}, {1:F4}, {2:F4}, {3:F4})", x, y, z, w);
    }

    public struct Quaternion
    {
        internal N.Quaternion value;

        private Quaternion(N.Quaternion value)
        {
            this.value = value;
        }

        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);

        // Unity turns about z, then x, then y: the order of roll (z), pitch (x) and yaw (y) here.
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * Mathf.Deg2Rad, x * Mathf.Deg2Rad, z * Mathf.Deg2Rad));

        public static Quaternion Inverse(Quaternion rotation) => new Quaternion(N.Quaternion.Inverse(rotation.value));

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            N.Vector3 from = N.Vector3.Normalize(fromDirection.Numerics);
            N.Vector3 to = N.Vector3.Normalize(toDirection.Numerics);
            float dot = N.Vector3.Dot(from, to);
            if (dot < -0.999999f)
            {
                // Opposite directions: half a turn about any axis at right angles to them.
                N.Vector3 axis = N.Vector3.Cross(N.Vector3.UnitX, from);
                axis = axis.LengthSquared() > 1e-6f ? axis : N.Vector3.Cross(N.Vector3.UnitY, from);
                return new Quaternion(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis), MathF.PI));
            }
            return new Quaternion(N.Quaternion.Normalize(new N.Quaternion(N.Vector3.Cross(from, to), 1f + dot)));
        }

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.value * b.value);
        public static Vector3 operator *(Quaternion rotation, Vector3 point) => Vector3.From(N.Vector3.Transform(point.Numerics, rotation.value));
    }

    public struct Matrix4x4
    {
        // System.Numerics multiplies row vectors and Unity column vectors, so this holds Unity's matrix
        // transposed.
        internal N.Matrix4x4 value;

        public static Matrix4x4 identity => new Matrix4x4 { value = N.Matrix4x4.Identity };

        public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) => new Matrix4x4
        {
            value = N.Matrix4x4.CreateScale(scale.Numerics) * N.Matrix4x4.CreateFromQuaternion(rotation.value) * N.Matrix4x4.CreateTranslation(position.Numerics),
        };

        public Matrix4x4 inverse
        {
            get
            {
                N.Matrix4x4.Invert(value, out N.Matrix4x4 result);
                return new Matrix4x4 { value = result };
            }
        }

        public float this[int row, int column] => value[column, row];

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4 { value = b.value * a.value };

        public Vector3 MultiplyPoint3x4(Vector3 point) => Vector3.From(N.Vector3.Transform(point.Numerics, value));

        public override string ToString()
        {
            Matrix4x4 matrix = this;
            return string.Join("; ", Enumerable.Range(0, 4).Select(row =>
                string.Join(" ", Enumerable.Range(0, 4).Select(column => matrix[row, column].ToString("F3", CultureInfo.InvariantCulture)))));
        }
    }

    public struct Bounds
    {
        public Vector3 center;
        public Vector3 size;

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 min => center - size * 0.5f;
        public Vector3 max => center + size * 0.5f;

        public void Encapsulate(Vector3 point)
        {
            Vector3 low = Vector3.Min(min, point);
            Vector3 high = Vector3.Max(max, point);
            center = (low + high) * 0.5f;
            size = high - low;
        }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
        public static float MoveTowards(float current, float target, float maxDelta) =>
            Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; private set; } = Array.Empty<Vector3>();
        public Vector3[] normals { get; private set; } = Array.Empty<Vector3>();
        public Vector2[] uv { get; private set; } = Array.Empty<Vector2>();
        public int[] triangles { get; private set; } = Array.Empty<int>();
        public Bounds bounds { get; private set; }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();

        // Only the first UV channel is kept.
        public void SetUVs(int channel, List<Vector2> uvs) => uv = uvs.ToArray();

        /// <summary>
        /// The submesh argument is ignored, so each call replaces the whole triangle list. Unity
        /// keeps separate triangle lists for each submesh.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh) => triangles = inTriangles.ToArray();

        public void RecalculateBounds()
        {
            var result = vertices.Length > 0 ? new Bounds(vertices[0], Vector3.zero) : default;
            foreach (Vector3 vertex in vertices)
            {
                result.Encapsulate(vertex);
            }
            bounds = result;
        }

        // Tangents only feed the renderer, which the stand-in does not have.
        public void RecalculateTangents()
        {
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = Array.Empty<Material>();

        public Material sharedMaterial
        {
            get => sharedMaterials.FirstOrDefault();
            set => sharedMaterials = new[] { value };
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal readonly string[] properties;

        // Stand-in only: a shader as the game's build holds it, with the properties it declares.
        public Shader(string name, params string[] properties)
        {
            this.name = name;
            this.properties = properties;
        }

        public static Shader Find(string name) => FindAll<Shader>().FirstOrDefault(shader => shader.name == name);

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id))
            {
                ids[name] = id = ids.Count + 1;
            }
            return id;
        }

        internal static string NameOf(int id) => ids.First(pair => pair.Value == id).Key;
    }

    public class Material : Object
    {
        // Stand-in only: the values set on the material, by property name.
        public readonly Dictionary<string, object> values;
        private HashSet<string> keywords;

        public Material(Shader shader)
        {
            this.shader = shader;
            values = new Dictionary<string, object>();
            keywords = new HashSet<string>();
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; }

        public string[] shaderKeywords
        {
            get => keywords.ToArray();
            set => keywords = new HashSet<string>(value);
        }

        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        public bool HasProperty(string name) => shader.properties.Contains(name);
        /// <summary>
        /// A property that was never set reads back as 0 here. Unity returns the default value that
        /// the shader declares for the property.
        /// </summary>
        public float GetFloat(string name) => Get<float>(name);
        public Texture GetTexture(string name) => Get<Texture>(name);
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetTexture(string name, Texture value) => values[name] = value;
        public void SetTextureScale(string name, Vector2 value) => values[name + "_Scale"] = value;
        public void SetTextureOffset(string name, Vector2 value) => values[name + "_Offset"] = value;
        public void SetFloat(int nameID, float value) => values[Shader.NameOf(nameID)] = value;
        public void SetVector(int nameID, Vector4 value) => values[Shader.NameOf(nameID)] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => values[Shader.NameOf(nameID)] = value;

        private T Get<T>(string name) => values.TryGetValue(name, out object value) ? (T)value : default;
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
    }

    public enum FilterMode
    {
        Point,
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color32[width * height];
        }

        public static Texture2D whiteTexture { get; } = White();

        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();

        // The stand-in keeps what was uploaded, so the pixels stay readable after Apply.
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();

        /// <summary>
        /// Both arguments are ignored, so the pixels stay readable. In Unity, makeNoLongerReadable
        /// set to true makes later GetPixels32 calls fail.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        private static Texture2D White()
        {
            var texture = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" };
            texture.SetPixels32(Enumerable.Repeat(new Color32(255, 255, 255, 255), 16).ToArray());
            return texture;
        }
    }

    public class Sprite : Object
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    public class Rigidbody : Component
    {
    }

    public class Camera : Behaviour
    {
        public Matrix4x4 projectionMatrix { get; set; } = Matrix4x4.identity;
    }

    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom,
    }

    public enum AudioSourceCurveType
    {
        CustomRolloff,
    }

    public class AnimationCurve
    {
    }

    public class AudioClip : Object
    {
        private float[] data;

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip
        {
            name = name,
            samples = lengthSamples,
            channels = channels,
            frequency = frequency,
            data = new float[lengthSamples * channels],
        };

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, this.data, offsetSamples * channels, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(this.data, offsetSamples * channels, data, 0, Math.Min(data.Length, this.data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        private AnimationCurve customRolloff;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying { get; private set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public bool bypassReverbZones { get; set; }
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float spread { get; set; }
        public int priority { get; set; } = 128;
        public float reverbZoneMix { get; set; } = 1f;

        // Stand-in only: the clip of the last PlayOneShot.
        public AudioClip lastOneShot { get; private set; }

        /// <summary>
        /// Nothing is played. isPlaying stays true until Stop is called, and loop and playOnAwake
        /// are never used. Unity clears isPlaying when a clip that does not loop ends, and starts
        /// playOnAwake sources on its own.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip) => lastOneShot = clip;
        public AnimationCurve GetCustomCurve(AudioSourceCurveType type) => customRolloff;
        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve) => customRolloff = curve;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

        /// <summary>
        /// string.GetHashCode can change from one process to the next, so these ids are not stable
        /// between runs. Unity's hash for a name is always the same.
        /// </summary>
        public static int StringToHash(string name) => name.GetHashCode();

        public void SetBool(int id, bool value) => bools[id] = value;
        public bool GetBool(int id) => bools.TryGetValue(id, out bool value) && value;
    }

    public struct LayerMask
    {
        // The game's layer settings, as far as the plug-in looks them up.
        private static readonly Dictionary<int, string> names = new Dictionary<int, string> { [0] = "Default", [6] = "Props", [22] = "ScanNode" };

        public static int NameToLayer(string layerName) => names.Where(pair => pair.Value == layerName).Select(pair => pair.Key).DefaultIfEmpty(-1).First();
        public static string LayerToName(int layer) => names.TryGetValue(layer, out string name) ? name : "";
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindAll<T>();
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// System.Random throws if minInclusive is greater than maxExclusive. Unity's Random.Range
        /// does not throw in that case.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    // Stand-in only: plays frames as Unity's player loop does. Each frame sets Time, calls Start once and
    // then Update and LateUpdate on every live, enabled behaviour, then renders the main camera.
    public static class FrameRunner
    {
        public const float FrameTime = 1f / 60f;

        public static void Run(float seconds)
        {
            for (int frame = (int)MathF.Round(seconds / FrameTime); frame > 0; frame--)
            {
                Step();
            }
        }

        public static void Step()
        {
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            Time.frameCount++;
            MonoBehaviour[] running = Object.FindAll<MonoBehaviour>().Where(behaviour => behaviour.enabled && behaviour.awoken && behaviour.gameObject.activeInHierarchy).ToArray();
            foreach (MonoBehaviour behaviour in running.Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                Messages.Call(behaviour, "Start");
            }
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour behaviour in running.Where(behaviour => behaviour))
                {
                    Messages.Call(behaviour, message);
                }
            }
            Camera camera = Object.FindAll<Camera>().FirstOrDefault(candidate => candidate.enabled && candidate.gameObject.activeInHierarchy);
            if (camera != null)
            {
                Rendering.HighDefinition.RenderStep.Render(camera);
            }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}
