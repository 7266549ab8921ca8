// Stand-in for Unity's audio, particle and rendering components (no Unity here): they keep their state, draw or sound nothing.
using System.Collections.Generic;

namespace UnityEngine;

public class AudioClip : Object { }

public class AudioSource : Behaviour
{
    public AudioClip clip;
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
    public void PlayOneShot(AudioClip clip) => isPlaying = true;
}

public class ParticleSystem : Component
{
    [SerializeField] float duration = 5f;
    public bool isPlaying { get; private set; }
    public void Play() => isPlaying = true;
    public void Stop() => isPlaying = false;
    public MainModule main => new MainModule(this);

    public struct MainModule
    {
        readonly ParticleSystem ps;
        internal MainModule(ParticleSystem ps) => this.ps = ps;
        public float duration { get => ps.duration; set => ps.duration = value; }
    }
}

public class Material : Object
{
    readonly Dictionary<string, float> floats = new Dictionary<string, float>();
    public void SetFloat(string name, float value) => floats[name] = value;
    public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;
}

public class Renderer : Component
{
    public bool enabled = true;
    Material own; // each renderer gets its own material, as Renderer.material does
    public Material material => own ??= new Material();
}

public class MeshRenderer : Renderer { }

public class Animator : Behaviour { }

public class CanvasGroup : Behaviour
{
    public float alpha = 1f;
}
