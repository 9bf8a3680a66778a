// Stands in for Unity's built-in components and assets (UnityEngine): colliders, renderers, camera,
// particles, audio source, textures and attributes. Written for this project; they keep their state and
// draw nothing.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; }
    }

    public class Renderer : Component
    {
        Material sharedMaterial;
        public int sortingOrder { get; set; }
        public Material material { get { return sharedMaterial ?? (sharedMaterial = new Material()); } set { sharedMaterial = value; } }
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        public Shader shader { get; set; }
    }

    public class Shader : Object
    {
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Camera : Behaviour
    {
        /// <summary>The screen maps onto a world 2272 units high around the camera: the game's layout height in pixels.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unit = 2272f / Screen.height;
            return new Vector3(transform.position.x + (position.x - Screen.width / 2f) * unit,
                transform.position.y + (position.y - Screen.height / 2f) * unit, position.z);
        }
    }

    public class ParticleSystem : Component
    {
        bool playing = true;
        internal float emissionRate = 10;
        internal bool emissionEnabled = true;

        public EmissionModule emission { get { return new EmissionModule(this); } }
        public void Play() { playing = true; }
        public void Stop() { playing = false; }
        public void Clear() { }
        public bool IsAlive() { return playing && emissionEnabled && emissionRate > 0; }

        public struct EmissionModule
        {
            readonly ParticleSystem system;
            internal EmissionModule(ParticleSystem system) { this.system = system; }
            public MinMaxCurve rate { get { return new MinMaxCurve(system.emissionRate); } set { system.emissionRate = value.constant; } }
            public bool enabled { get { return system.emissionEnabled; } set { system.emissionEnabled = value; } }
        }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
        }
    }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Reads the size from PNG bytes (big-endian width and height after the IHDR tag); 8x8, Unity's error image, otherwise.</summary>
        internal static Texture2D FromPng(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G') return new Texture2D(8, 8);
            Func<int, int> read = i => bytes[i] << 24 | bytes[i + 1] << 16 | bytes[i + 2] << 8 | bytes[i + 3];
            return new Texture2D(read(16), read(20));
        }
    }

    public class AsyncOperation { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
}

// Namespaces the game imports and uses nothing from; a namespace exists in an assembly through a type.
namespace UnityEngine.UI { class Namespace { } }
namespace UnityEngine.EventSystems { class Namespace { } }
namespace UnityEngine.Networking { class Namespace { } }
