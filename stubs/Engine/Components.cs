// Stand-in for the Unity engine's data components and assets: audio, renderers, meshes, materials,
// lights, particle systems, canvases and sprites. Not Unity: each keeps what the game sets and reads
// it back; nothing is drawn or heard.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }
    public class Sprite : Object { }
    public class Mesh : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }
        public void SetColor(string property, Color color) => colors[property] = color;
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : Color.white;
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        /// <summary>The last clip that PlayOneShot played.</summary>
        public AudioClip lastPlayed { get; private set; }
        public void PlayOneShot(AudioClip clip) => lastPlayed = clip;
        public void Stop() { }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material sharedMaterial = new Material();
        [NonSerialized] Material own;

        /// <summary>This renderer's own copy of its material.</summary>
        public Material material
        {
            get => own ??= new Material(sharedMaterial);
            set => own = value;
        }

        public Material[] materials { get => new[] { material }; set => own = value.Length > 0 ? value[0] : null; }
        public bool isVisible => enabled && gameObject.activeInHierarchy;
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class TrailRenderer : Renderer { public Color startColor = Color.white; }
    public class MeshFilter : Component { public Mesh mesh; }
    public class Light : Behaviour { public float intensity = 1; }
    public class Canvas : Behaviour { }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }

    public class ParticleSystem : Component
    {
        bool looping = true;
        public MainModule main => new MainModule(this);
        public void Play() { }
        public void Stop() { }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public bool loop { get => system.looping; set => system.looping = value; }
        }
    }
}
