// Stand-in for the Unity engine, written from its callers in src/ and in the game stand-in: objects that
// read as null once destroyed, game objects with components and a transform tree, copies made by
// Instantiate, frames that run LateUpdate, sprites, textures with PNG decoding, and Resources.Load.
using System;
using System.Collections.Generic;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    public class Object
    {
        bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        // Destroys at once, where the engine waits for the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                obj.OnDestroyed();
            }
        }

        internal virtual void OnDestroyed()
        {
            destroyed = true;
        }

        // Copies the object, its children and components; references inside the copy point at the copies.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, copies);
            copy.name = original.name + "(Clone)";
            copy.transform.parent = parent;

            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                if (pair.Value is Component component && !(component is Transform))
                {
                    CopyFields(pair.Key, component, copies);
                }
            }

            // Awake reaches every copied behaviour here, inactive objects included, where Unity
            // holds Awake back until the object is first active.
            foreach (Object made in copies.Values)
            {
                (made as MonoBehaviour)?.Send("Awake");
            }

            return copy;
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            copy.transform.position = original.transform.position;
            copies[original] = copy;
            copies[original.transform] = copy.transform;

            foreach (Component component in original.components)
            {
                if (!(component is Transform))
                {
                    copies[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
                }
            }

            foreach (Transform child in original.transform.children)
            {
                Copy(child.gameObject, copies).transform.parent = copy.transform;
            }

            return copy;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> copies)
        {
            for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                           BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(from);

                    // Values, strings and objects are copied; other references (lists, events) stay the
                    // ones the copy's constructor made.
                    if (value is Object obj)
                    {
                        field.SetValue(to, copies.TryGetValue(obj, out Object mapped) ? mapped : obj);
                    }
                    else if (value == null || value is string || field.FieldType.IsValueType)
                    {
                        field.SetValue(to, value);
                    }
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
        }

        public Transform transform => (Transform)components[0];

        public bool activeInHierarchy =>
            this && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable is sent, unlike Unity.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// Awake is sent even when the object is inactive, unlike Unity.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            T component = Attach(new T());
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }

            return default;
        }

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        // Children first, then the components, the transform last.
        internal override void OnDestroyed()
        {
            transform.parent = null;

            foreach (Transform child in transform.children.ToArray())
            {
                Destroy(child.gameObject);
            }

            Component[] parts = components.ToArray();
            Array.Reverse(parts);

            foreach (Component part in parts)
            {
                Destroy(part);
            }

            base.OnDestroyed();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void OnDestroyed()
        {
            gameObject.components.Remove(this);
            base.OnDestroyed();
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        /// <summary>
        /// Stored as given: it does not follow the parent when the parent moves, unlike Unity's
        /// world position.
        /// </summary>
        public Vector3 position { get; set; }

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Transform Find(string path)
        {
            Transform found = this;

            foreach (string part in path.Split('/'))
            {
                found = found.children.Find(child => child.name == part);

                if (found == null)
                {
                    return null;
                }
            }

            return found;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => this && enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        protected MonoBehaviour()
        {
            Live.Add(this);
        }

        // The engine calls its messages by name, private ones too, the most derived first.
        internal void Send(string message)
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public |
                    BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);

                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }

        internal override void OnDestroyed()
        {
            Send("OnDestroy");
            Live.Remove(this);
            base.OnDestroyed();
        }
    }

    public static class Time
    {
        public static float time { get; private set; }

        // The host's frame: the clock moves on, then every live, enabled behaviour of an active object
        // gets its LateUpdate.
        public static void Frame(float seconds)
        {
            // Update and Start are never sent here, unlike Unity, which runs Update before
            // LateUpdate each frame.
            time += seconds;

            foreach (MonoBehaviour behaviour in MonoBehaviour.Live.ToArray())
            {
                if (behaviour.isActiveAndEnabled)
                {
                    behaviour.Send("LateUpdate");
                }
            }
        }
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class Sprite : Object
    {
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            // The sprite keeps nothing of the texture, rect, pivot or pixels per unit it is given,
            // unlike Unity's sprite.
            return new Sprite();
        }
    }

    public sealed class Texture2D : Object
    {
        /// <summary>
        /// The format and mipChain arguments are ignored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; internal set; }
        public int height { get; internal set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public static class ImageConversion
    {
        // Decodes the image into the texture and resizes the texture to it; false for bytes that are no image.
        public static bool LoadImage(Texture2D texture, byte[] data, bool markNonReadable)
        {
            ImageResult image;

            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }

            // Only the size reaches the texture. The decoded pixels are dropped and
            // markNonReadable is ignored, where Unity fills the texture with the pixels.
            texture.width = image.Width;
            texture.height = image.Height;
            return true;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        // The game registers what it ships under its path.
        public static void Register(string path, Object asset)
        {
            Assets[path] = asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            return Assets.TryGetValue(path, out Object asset) ? asset as T : null;
        }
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
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height)
        {
            this.x = x; this.y = y; this.width = width; this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
        public static Color red => new Color(1, 0, 0, 1);
    }

    public class RectOffset { }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point }
    public enum TextureWrapMode { Clamp }
}
