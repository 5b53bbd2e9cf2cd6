// Stand-in for the engine (not the real engine): the data-only and small parts — renderers, meshes, materials,
// sprites, textures, cameras, animators, audio, mixers, events, UI widgets, TextMeshPro, Cinemachine, post
// processing, analytics and global settings. Most of them only store the values the scripts set.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Sprite : Object { public Sprite(string name) { this.name = name; } }
    public class Texture : Object
    {
        public int width, height;
        public Texture(string name, int width, int height) { this.name = name; this.width = width; this.height = height; }
    }
    public class Texture2D : Texture { public Texture2D(string name, int width, int height) : base(name, width, height) { } }
    public class RenderTexture : Texture { public RenderTexture(string name, int width, int height) : base(name, width, height) { } }

    public class Material : Object
    {
        public Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();
        public Material(string name) { this.name = name; }
        public void SetTextureScale(string name, Vector2 scale) => textureScales[name] = scale;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
    }

    public class Renderer : Behaviour
    {
        Material mat;
        [System.NonSerialized] bool ownMaterial;
        public string sortingLayerName = "Default";
        // Reading material gives this renderer its own copy, as the engine does.
        public Material material
        {
            get
            {
                if (!ownMaterial) { mat = new Material(mat ? mat.name + " (Instance)" : "Default-Material") { textureScales = mat ? new Dictionary<string, Vector2>(mat.textureScales) : new Dictionary<string, Vector2>() }; ownMaterial = true; }
                return mat;
            }
            set { mat = value; ownMaterial = true; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size = new Vector2(1, 1);
    }

    public class LineRenderer : Renderer
    {
        public Vector3[] positions = new Vector3[0];
        public Color startColor = Color.white, endColor = Color.white;
        public float startWidth = 1, endWidth = 1;
        public int positionCount { get => positions.Length; set => System.Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position)
        {
            // An index past the end grows the array here; Unity keeps positionCount and reports
            // the index as out of bounds.
            if (index >= positions.Length) System.Array.Resize(ref positions, index + 1);
            positions[index] = position;
        }
        public Vector3 GetPosition(int index) => positions[index];
    }

    public class TrailRenderer : Renderer { public float minVertexDistance = 0.1f; }
    public class MeshRenderer : Renderer { }
    public class MeshFilter : Component { public Mesh mesh; }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5;
        public RenderTexture targetTexture;
        public static Camera main => Engine.Live<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));
        public int pixelWidth => targetTexture ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture ? targetTexture.height : Screen.height;
        float halfWidth => orthographicSize * pixelWidth / pixelHeight;

        /// <summary>
        /// Both conversions treat every camera as orthographic and unrotated, looking along +z,
        /// unlike Unity, which applies the perspective projection and the camera's rotation.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(c.x + (p.x / pixelWidth - 0.5f) * 2 * halfWidth, c.y + (p.y / pixelHeight - 0.5f) * 2 * orthographicSize, c.z + p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = transform.position;
            return new Vector3(((p.x - c.x) / (2 * halfWidth) + 0.5f) * pixelWidth, ((p.y - c.y) / (2 * orthographicSize) + 0.5f) * pixelHeight, p.z - c.z);
        }
    }

    public class Animator : Behaviour
    {
        public Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed = 1;
        public void SetBool(string name, bool value) => parameters[name] = value;
        /// <summary>
        /// Triggers stay true because there is no state machine to consume them, unlike Unity,
        /// which resets a trigger when a transition uses it.
        /// </summary>
        public void SetTrigger(string name) => parameters[name] = true;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
    }

    public class AudioClip : Object
    {
        public float length { get; }
        public AudioClip(string name, float length) { this.name = name; this.length = length; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1, volume = 1;
        [System.NonSerialized] bool playing;
        [System.NonSerialized] float playStart;
        /// <summary>
        /// Playback runs on Time.time and ignores pitch, whereas Unity's audio is not slowed by
        /// timeScale and pitch changes how long a clip plays.
        /// </summary>
        public bool isPlaying => playing && clip != null && Time.time - playStart < clip.length;
        public void Play() { playing = true; playStart = Time.time; }
        public void Stop() => playing = false;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)System.Activator.CreateInstance(typeof(T), true);
    }

    public static class QualitySettings { public static int pixelLightCount { get; set; } = 4; }
    public static class RenderSettings { public static Color ambientLight { get; set; } }
    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}

namespace UnityEngine.Rendering { internal class RenderingNamespace { } }

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public Dictionary<string, float> parameters = new Dictionary<string, float>();
        public AudioMixerSnapshot activeSnapshot;
        public AudioMixer(string name) { this.name = name; }
        /// <summary>
        /// Any name is accepted and true is returned, while Unity returns false for a parameter
        /// that is not exposed.
        /// </summary>
        public bool SetFloat(string name, float value) { parameters[name] = value; return true; }
    }

    public class AudioMixerSnapshot : Object
    {
        public static AudioMixerSnapshot lastTransitioned;
        public AudioMixer audioMixer;
        public AudioMixerSnapshot(string name, AudioMixer audioMixer = null) { this.name = name; this.audioMixer = audioMixer; }
        public void TransitionTo(float timeToReach)
        {
            // The switch is immediate and timeToReach is ignored, whereas Unity blends to the
            // snapshot over that time.
            if (audioMixer) audioMixer.activeSnapshot = this; else lastTransitioned = this;
        }
    }
}

namespace UnityEngine.Events
{
    [System.Serializable]
    public class UnityEvent
    {
        List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void Invoke() { foreach (var call in calls.ToList()) call(); }
    }

    [System.Serializable]
    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void Invoke(T0 arg0) { foreach (var call in calls.ToList()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public float fillAmount = 1;
        public Color color = Color.white;
    }

    public class Slider : Behaviour
    {
        public float minValue = 0, maxValue = 1;
        float current;
        public UnityEvent<float> onValueChanged = new UnityEvent<float>();
        public float value
        {
            get => current;
            set
            {
                float v = System.Math.Min(System.Math.Max(value, minValue), maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
    }

    // Setting text stands for the player typing it and confirming: onValueChanged, then onEndEdit.
    public class TMP_InputField : Behaviour
    {
        string current = "";
        public UnityEvent<string> onValueChanged = new UnityEvent<string>(), onEndEdit = new UnityEvent<string>();
        public string text
        {
            get => current;
            set { current = value ?? ""; onValueChanged.Invoke(current); onEndEdit.Invoke(current); }
        }
    }

    public class TMP_Dropdown : Behaviour
    {
        int current;
        public UnityEvent<int> onValueChanged = new UnityEvent<int>();
        public int value
        {
            get => current;
            set { if (value == current) return; current = value; onValueChanged.Invoke(value); }
        }
    }
}

namespace Cinemachine
{
    using UnityEngine;

    public class CinemachineVirtualCamera : Behaviour
    {
        public int Priority { get; set; } = 10;
        public Transform Follow { get; set; }
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    [System.Serializable]
    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;
        public void Override(T x) { overrideState = true; value = x; }
    }
    [System.Serializable] public class BoolParameter : ParameterOverride<bool> { }
    [System.Serializable] public class FloatParameter : ParameterOverride<float> { }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter { value = true };
    }
    public class Vignette : PostProcessEffectSettings { }
    public class Bloom : PostProcessEffectSettings { }
    public class ColorGrading : PostProcessEffectSettings { }
    public class ChromaticAberration : PostProcessEffectSettings { public FloatParameter intensity = new FloatParameter(); }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        public PostProcessProfile() { }
        public PostProcessProfile(string name) { this.name = name; }
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault();
            return outSetting != null;
        }
        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            var s = CreateInstance<T>();
            s.name = typeof(T).Name;
            settings.Add(s);
            return s;
        }
        public void RemoveSettings<T>() where T : PostProcessEffectSettings
        {
            var s = settings.OfType<T>().FirstOrDefault();
            if (s != null) settings.Remove(s);
        }
    }

    public class PostProcessVolume : Behaviour { public PostProcessProfile profile; }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            // The event is only printed and Ok is always returned; nothing is sent.
            var values = eventData == null ? "" : string.Join(", ", eventData.Select(e => e.Key + ": " + e.Value));
            System.Console.WriteLine("Analytics: " + customEventName + " {" + values + "}");
            return AnalyticsResult.Ok;
        }
    }
}
