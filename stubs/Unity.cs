// A stand-in for the Unity engine: the members that src/ calls, and no renderer. Not the real engine.
using System.Buffers.Binary;
using System.Reflection;

namespace UnityEngine {
#pragma warning disable CS0660, CS0661
    public class Object {
        public string name = "";
        bool destroyed;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object? a, Object? b) =>
            a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object? a, Object? b) => !(a == b);

        // Destroying a GameObject also destroys its components and children, and takes it off its parent.
        public static void Destroy(Object obj) {
            // This stub destroys at once and in the same call, while Unity delays destruction
            // until the end of the current frame.
            obj.destroyed = true;
            if (obj is not GameObject go) return;
            go.transform.SetParent(null, false);
            foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
            foreach (var component in go.components) component.destroyed = true;
        }
    }
#pragma warning restore CS0660, CS0661

    public class GameObject : Object {
        internal readonly List<Component> components = new();
        public int layer;
        public Transform transform;

        public GameObject(string name, params Type[] components) {
            this.name = name;
            // Of the listed types this stub adds only the Transform or RectTransform, unlike
            // Unity, which adds every listed component.
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Runs the component's Awake, as the engine does when a component is added.
        public Component AddComponent(Type type) {
            var component = (Component)Activator.CreateInstance(type)!;
            component.gameObject = this;
            components.Add(component);
            type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
            return component;
        }
    }

    public class Component : Object {
        public GameObject gameObject = null!;
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component {
        internal readonly List<Transform> children = new();
        Transform? parent;
        public Vector3 localEulerAngles;

        public void SetParent(Transform? to, bool worldPositionStays) {
            parent?.children.Remove(this);
            parent = to;
            to?.children.Add(this);
        }

        /// <summary>
        /// Matches only a direct child's exact name, unlike Unity, which also follows
        /// slash-separated paths.
        /// </summary>
        public Transform? Find(string name) => children.Find(child => child.gameObject.name == name);
    }

    public class RectTransform : Transform {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition, sizeDelta, offsetMin, offsetMax;
    }

    public class Texture2D : Object {
        public int width, height;
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) => (this.width, this.height) = (width, height);
    }

    public enum TextureFormat { RGBA32 }

    public static class ImageConversion {
        static readonly byte[] Signature = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 };

        // Reads the size from the PNG's header; false for data that is not a PNG.
        public static bool LoadImage(Texture2D texture, byte[] data, bool markNonReadable) {
            // Unity decodes the pixels too and also accepts JPG data, which this stub rejects.
            if (data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(Signature)) return false;
            texture.width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            texture.height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class Sprite : Object {
        public Texture2D texture = null!;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
    }

    public record struct Vector2(float x, float y) {
        public static Vector2 zero => new(0, 0);
        public static Vector2 one => new(1, 1);
    }

    public record struct Vector3(float x, float y, float z);

    public record struct Rect(float x, float y, float width, float height);

    public static class Mathf {
        public static float Repeat(float t, float length) => t - MathF.Floor(t / length) * length;
    }

    // The graphics device: Null when started with -nographics, as a dedicated server is.
    public static class SystemInfo {
        /// <summary>
        /// Settable here so tests can pick a device; in Unity this property is read-only.
        /// </summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType { get; set; } =
            Environment.GetCommandLineArgs().Contains("-nographics") ? Rendering.GraphicsDeviceType.Null : Rendering.GraphicsDeviceType.Vulkan;
    }
}

namespace UnityEngine.Rendering {
    public enum GraphicsDeviceType { Null, Vulkan }
}

namespace UnityEngine.UI {
    public class Graphic : MonoBehaviour {
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic {
        public Sprite? sprite;
    }

    public class RawImage : Graphic { }
}
