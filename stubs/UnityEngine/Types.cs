// Stand-in for the Unity engine (UnityEngine): value types, textures, sprites, plain components and
// the inspector attributes.
using System;

namespace UnityEngine {
    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        /// <summary>
        /// Prints as "4x2", unlike Unity's Vector2, which prints "(4.00, 2.00)".
        /// </summary>
        public override string ToString() { return x + "x" + y; }
    }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public override string ToString() { return "RGBA(" + r + ", " + g + ", " + b + ", " + a + ")"; }
    }

    public struct Rect {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class Texture : Object {
        public int width, height;
    }

    /// <summary>RGBA32: four bytes a pixel.</summary>
    public class Texture2D : Texture {
        byte[] data;
        public Texture2D(int width, int height) { this.width = width; this.height = height; data = new byte[width * height * 4]; }
        public byte[] GetRawTextureData() { return (byte[])data.Clone(); }
        public void LoadRawTextureData(byte[] bytes) {
            if (bytes.Length < data.Length) throw new ArgumentException("LoadRawTextureData: not enough data provided");
            Array.Copy(bytes, data, data.Length);
        }
        public void Apply() { }
    }

    public class Sprite : Object {
        public Texture2D texture;
        /// <summary>
        /// Keeps only the texture; the rect, pivot and pixelsPerUnit that Unity's Sprite stores are
        /// dropped.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return new Sprite { texture = texture }; }
    }

    public class Canvas : Behaviour {
        public bool overrideSorting;
        public int sortingOrder;
    }

    public class CanvasGroup : Component {
        public float alpha = 1;
        public bool interactable = true;
    }

    public class AudioSource : Behaviour {
        public bool playOnAwake = true;
        public bool isPlaying;
        void Awake() { if (playOnAwake) Play(); }
        /// <summary>
        /// Only flags the source and logs its name; isPlaying stays true until Stop, whereas in
        /// Unity it turns false when the clip ends.
        /// </summary>
        public void Play() { isPlaying = true; Debug.Log("sound: " + name); }
        public void Stop() { isPlaying = false; }
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class SerializeField : Attribute { }
    public class HideInInspector : Attribute { }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}

namespace UnityEngine.UI {
    public class Text : Component { public string text; }
    public class InputField : Component { public string text; }
    public class Toggle : Component { public bool isOn; }
    public class Image : Behaviour { public Sprite sprite, overrideSprite; }
    public class Scrollbar : Component { public float value; }
    public class AspectRatioFitter : Component { public float aspectRatio; }
    public class GraphicRaycaster : Behaviour { }
}

// The scripts import these namespaces and use nothing from them.
namespace UnityEngine.SceneManagement { public static class SceneManager { } }
namespace UnityEngine.Events { public delegate void UnityAction(); }
