// Stands in for the parts of Unity that draw, play or simulate (rendering, cameras, audio, animation, particles,
// assets, GUI): they hold their state and do nothing else. Physics is in Physics.cs.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	// ---- assets ----
	public partial class ScriptableObject : Object
	{
	}
	public partial class TextAsset : Object
	{
		public string text { get; set; } = "";
	}
	public partial class AssetBundle : Object
	{
		public Object mainAsset { get; set; }
		/// <summary>
		/// Always gives null in this stub, unlike Unity, which loads the named asset from the
		/// bundle.
		/// </summary>
		public T LoadAsset<T>(string name) where T : Object { return null; }
		public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { return new T[0]; }
		public void Unload(bool unloadAllLoadedObjects) { m_destroyed = true; }
	}
	public partial class AssetBundleManifest : Object
	{
		public string[] GetAllAssetBundles() { return new string[0]; }
	}
	public sealed partial class Resources
	{
		/// <summary>Assets the host or tests register by path (nothing else is loadable: there are no asset files).</summary>
		public static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();
		public static Object Load(string path) { Object o; return Assets.TryGetValue(path, out o) ? o : null; }
		public static Object[] FindObjectsOfTypeAll(Type type) { return Object.FindObjectsOfType(type); }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_isDone = true }; }
	}
	public partial class UnityException : Exception
	{
	}

	// ---- rendering ----
	public partial class Shader : Object
	{
		/// <summary>
		/// Always true in this stub, while Unity reports whether the shader runs on the current
		/// graphics hardware.
		/// </summary>
		public bool isSupported { get { return true; } }
	}
	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}
	public enum TextureFormat { RGBA32 = 4, DXT1 = 10, DXT5 = 12, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34 }
	public partial class Texture2D : Texture
	{
		Color[] m_pixels;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { this.width = width; this.height = height; this.format = format; m_pixels = new Color[Math.Max(0, width * height)]; }
		public TextureFormat format { get; private set; }
		/// <summary>
		/// In this stub no pixels are decoded: only a PNG header's size is read, and any other data
		/// of 24 bytes or more still returns true. Unity decodes the image and returns false on
		/// data it cannot read.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 24) return false;
			if (data[0] == 0x89 && data[1] == 'P') { width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19]; height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23]; }
			return true;
		}
	}
	public partial class RenderTexture : Texture
	{
	}
	public partial class Material : Object
	{
		readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
		public Material(Shader shader) { this.shader = shader; }
		public Shader shader { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get; set; }
		public Vector2 mainTextureScale { get; set; } = Vector2.one;
		public void SetColor(string name, Color c) { m_props[name] = c; }
		public Color GetColor(string name) { object v; return m_props.TryGetValue(name, out v) && v is Color c ? c : Color.white; }
		public void SetFloat(string name, float f) { m_props[name] = f; }
		public void SetTexture(string name, Texture t) { m_props[name] = t; }
		public Texture GetTexture(string name) { object v; return m_props.TryGetValue(name, out v) ? v as Texture : null; }
	}
	public sealed partial class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public void RecalculateNormals() { }
	}
	public partial class Renderer : Component
	{
		Material[] m_materials = new Material[] { new Material((Shader)null) };
		public bool enabled { get; set; } = true;
		public bool isVisible { get; set; } = true;
		public Material material { get { return m_materials.Length > 0 ? m_materials[0] : null; } set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; } }
		/// <summary>
		/// Here material and sharedMaterial are the same instance, unlike Unity, where reading
		/// material gives the renderer its own copy.
		/// </summary>
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Material[] materials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
		public Material[] sharedMaterials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
		/// <summary>
		/// Always zero-sized at the transform in this stub, while Unity gives the world-space box
		/// around the rendered geometry.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public int lightmapIndex { get; set; } = -1;
	}
	public partial class MeshRenderer : Renderer { }
	public partial class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }
	public partial class ParticleRenderer : Renderer { public float maxParticleSize { get; set; } }
	public partial class MeshFilter : Component { public Mesh mesh { get; set; } = new Mesh(); public Mesh sharedMesh { get { return mesh; } set { mesh = value; } } }
	public partial class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public bool autodestruct { get; set; }
	}
	public partial class LineRenderer : Renderer
	{
		public void SetVertexCount(int count) { }
		public void SetPosition(int index, Vector3 position) { }
		public void SetColors(Color start, Color end) { }
	}
	public sealed partial class LightmapData { public Texture2D lightmapFar { get; set; } public Texture2D lightmapNear { get; set; } }
	public sealed partial class LightmapSettings { public static LightmapData[] lightmaps { get; set; } = new LightmapData[0]; }
	public sealed partial class RenderSettings
	{
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static float fogDensity { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; }
		public static Color ambientLight { get; set; }
	}
	public sealed partial class Graphics
	{
		public static void DrawTexture(Rect screenRect, Texture texture) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
	}
	public partial class Camera : Behaviour
	{
		public static Camera main { get { foreach (GameObject go in EngineDriver.AllObjects()) if (go.activeInHierarchy && go.tag == "MainCamera") { Camera c = go.GetComponent<Camera>(); if (c != null && c.enabled) return c; } return null; } }
		public float fieldOfView { get; set; } = 60f;
		public float orthographicSize { get; set; } = 5f;
		/// <summary>
		/// The setter ignores its value here, while Unity lets a script override the aspect ratio.
		/// </summary>
		public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } set { } }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public RenderTexture targetTexture { get; set; }
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		public void Render() { }
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(transform.position, transform.rotation * new Vector3((p.x / Mathf.Max(1, pixelWidth) - 0.5f) * aspect, p.y / Mathf.Max(1, pixelHeight) - 0.5f, 1f)); }
		public Vector3 WorldToScreenPoint(Vector3 p) { Vector3 v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float h = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * Mathf.Max(Mathf.Abs(l.z), 1e-5f);
			return new Vector3(0.5f + l.x / (2f * h * aspect), 0.5f + l.y / (2f * h), l.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 p) { return ScreenPointToRay(p).GetPoint(p.z); }
	}
	public sealed partial class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
	public sealed partial class QualitySettings
	{
		public static string[] names { get; set; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
		static int s_level = 3;
		public static int GetQualityLevel() { return s_level; }
		public static void SetQualityLevel(int index) { s_level = index; }
		public static int vSyncCount { get; set; }
	}

	// ---- audio ----
	public sealed partial class AudioClip : Object { }
	public sealed partial class AudioListener : Behaviour { public static float volume { get; set; } = 1f; }
	public sealed partial class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		/// <summary>
		/// In this stub isPlaying stays true until Stop, while Unity clears it when a clip that
		/// does not loop ends.
		/// </summary>
		public void Play() { isPlaying = clip != null; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop() { isPlaying = false; }
	}

	// ---- animation (legacy) ----
	public enum WrapMode { Once = 1 }
	public sealed partial class AnimationClip : Object
	{
		public float length { get; set; }
	}
	public sealed partial class AnimationState
	{
		public AnimationClip clip { get; set; }
		public string name { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float time { get; set; }
		public float normalizedTime { get; set; }
		public float speed { get; set; } = 1f;
		public float normalizedSpeed { get; set; }
		public int layer { get; set; }
		public WrapMode wrapMode { get; set; }
	}
	public sealed partial class Animation : Behaviour, IEnumerable
	{
		readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
		string m_playing;
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public bool isPlaying { get { return m_playing != null; } }
		public AnimationState this[string name] { get { AnimationState s; return m_states.TryGetValue(name, out s) ? s : null; } }
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string animation) { if (!m_states.ContainsKey(animation)) return false; m_playing = animation; return true; }
		/// <summary>
		/// Switches at once with no fade, unlike Unity, which blends over fadeLength.
		/// </summary>
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }
		public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { AnimationState s = this[animation]; if (s != null) s.weight = targetWeight; }
		public void Stop() { m_playing = null; }
		public void Stop(string name) { if (m_playing == name) m_playing = null; }
		public void Rewind() { foreach (AnimationState s in m_states.Values) s.time = 0f; }
		public void Sample() { }
		public bool IsPlaying(string name) { return m_playing == name; }
		public AnimationClip GetClip(string name) { return this[name]?.clip; }
		public void AddClip(AnimationClip clip, string newName) { m_states[newName] = new AnimationState { clip = clip, name = newName }; }
		public void RemoveClip(AnimationClip clip) { foreach (string k in new List<string>(m_states.Keys)) if (m_states[k].clip == clip) m_states.Remove(k); }
		public void RemoveClip(string clipName) { m_states.Remove(clipName); }
		public IEnumerator GetEnumerator() { return new List<AnimationState>(m_states.Values).GetEnumerator(); }
	}

	// ---- particles ----
	public sealed partial class ParticleEmitter : Component
	{
		public bool enabled { get; set; } = true;
		public bool emit { get; set; } = true;
		public float maxSize { get; set; } = 0.1f;
		public float minEnergy { get; set; } = 3f;
		public float maxEnergy { get; set; } = 3f;
		public Vector3 rndVelocity { get; set; }
		/// <summary>
		/// Always 0 in this stub, since Emit creates no particles, unlike Unity.
		/// </summary>
		public int particleCount { get { return 0; } }
		public void Emit() { }
		public void ClearParticles() { }
	}
	public sealed partial class ParticleAnimator : Component
	{
		public bool autodestruct { get; set; }
	}
	public partial class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	// ---- immediate-mode GUI ----
	public enum EventType { KeyDown = 4, Repaint = 7, Layout = 8 }
	public sealed partial class Event
	{
		public static Event current { get; set; }
		public EventType type { get; set; } = EventType.Layout;
		public char character { get; set; }
	}
	public sealed partial class GUILayoutOption { }
	public partial class GUI
	{
		/// <summary>
		/// Always false in this stub, unlike Unity, which returns true on the frame the button is
		/// clicked.
		/// </summary>
		public static bool Button(Rect position, string text) { return false; }
		public static string TextField(Rect position, string text) { return text; }
		public static string TextArea(Rect position, string text) { return text; }
		public static void DrawTexture(Rect position, Texture image) { }
	}
	public sealed partial class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
	}
	public partial class GUIUtility
	{
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
	}
	public sealed partial class GUIText : Behaviour { }

	// ---- platform ----
	public partial struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
	}
	public sealed partial class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static bool fullScreen { get; set; }
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }
		public static Resolution[] resolutions { get; set; } = { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}
	public sealed partial class SystemInfo
	{
		public static bool supportsImageEffects { get { return true; } }
		public static string deviceUniqueIdentifier { get; set; } = Guid.NewGuid().ToString("N");
	}
	public sealed partial class Cursor { public static bool visible { get; set; } = true; }

	// ---- attributes ----
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed partial class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
	public sealed partial class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed partial class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed partial class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public sealed partial class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed partial class DefaultExecutionOrder : Attribute { public readonly int order; public DefaultExecutionOrder(int order) { this.order = order; } }
	[AttributeUsage(AttributeTargets.Field)] public sealed partial class RangeAttribute : Attribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
	// Unity's built-in networking marks remotely callable methods with [RPC]; uLink finds them by this attribute and by name.
	[AttributeUsage(AttributeTargets.Method)] public sealed partial class RPC : Attribute { }
	// Unity's built-in NetworkView, named only by an alias in the code.
	public sealed partial class NetworkView : Behaviour { }
}

namespace UnityEngine.Cloud.Analytics
{
	// Stands in for the Unity Analytics SDK: calls are accepted and nothing is sent.
	public enum AnalyticsResult { Ok }
	public static partial class UnityAnalytics
	{
		public static AnalyticsResult StartSDK(string appId) { return AnalyticsResult.Ok; }
		public static AnalyticsResult CustomEvent(string customEventName, System.Collections.Generic.IDictionary<string, object> eventData) { return AnalyticsResult.Ok; }
		public static AnalyticsResult Transaction(string productId, decimal amount, string currency) { return AnalyticsResult.Ok; }
	}
}

namespace UnityEngine.Internal
{
	// Stands in for Unity's documentation-only attributes (the namespace is named by `using` lines).
	[System.AttributeUsage(System.AttributeTargets.All)] public sealed partial class ExcludeFromDocsAttribute : System.Attribute { }
}
