// Stands in for the Unity engine: input, screen, camera devices, audio, animation and the Android bridge: plain state that a host or a test sets; no device behind it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode { Space = 32 }
    public enum TouchPhase { Began }
    public struct Touch { public TouchPhase phase { get; set; } }
    public enum DeviceOrientation { LandscapeLeft = 3, LandscapeRight }
    public class Gyroscope { public bool enabled { get; set; } public Quaternion attitude { get; set; } = Quaternion.identity; }

    public static class Input
    {
        public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static readonly HashSet<int> mouseHeld = new HashSet<int>(), mouseDown = new HashSet<int>(), mouseUp = new HashSet<int>();
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        public static readonly List<Touch> touches = new List<Touch>();
        public static Vector3 mousePosition { get; set; }
        public static Gyroscope gyro { get; } = new Gyroscope();
        public static DeviceOrientation deviceOrientation { get; set; }
        /// <summary>
        /// An axis missing from axes reads 0 here, whereas Unity throws an ArgumentException for an
        /// axis not defined in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;
        public static bool GetMouseButton(int button) => mouseHeld.Contains(button);
        public static bool GetMouseButtonDown(int button) => mouseDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => mouseUp.Contains(button);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
        public static bool anyKeyDown => keysDown.Count > 0 || mouseDown.Count > 0;
        public static int touchCount => touches.Count;
        public static Touch GetTouch(int index) => touches[index];
        // Down/Up last one frame, as in Unity.
        internal static void EndFrame() { mouseDown.Clear(); mouseUp.Clear(); keysDown.Clear(); keysUp.Clear(); }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        /// <summary>
        /// The refresh rate is fixed at 60 in this stub; Unity reports the display's actual rate.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
    }

    public struct WebCamDevice { public string name { get; set; } }
    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices { get; set; } = new WebCamDevice[0];
        public bool isPlaying { get; private set; }
        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS) { Size(requestedWidth, requestedHeight); }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public Color GetPixel(int x, int y) => px[y * width + x];
    }

    public class AudioClip : Object { }
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool isPlaying { get; private set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        /// <summary>
        /// isPlaying stays true until Stop, even for a clip that does not loop, and PlayOneShot is
        /// silent; in Unity playback ends with the clip.
        /// </summary>
        public void Play() => isPlaying = clip != null;
        public void PlayOneShot(AudioClip clip) { }
        public void Stop() => isPlaying = false;
    }

    public class Animation : Behaviour
    {
        public bool isPlaying { get; private set; }
        public bool Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
    }
    [System.Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        // Hermite curve through the keys, clamped outside them.
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0f;
            var k = keys.OrderBy(x => x.time).ToArray();
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0; while (k[i + 1].time < time) i++;
            Keyframe a = k[i], b = k[i + 1]; float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent + (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
        }
    }

    public class AndroidJavaObject : System.IDisposable
    {
        protected readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        public AndroidJavaObject(string className, params object[] args) { }
        public T Get<T>(string fieldName) => fields.TryGetValue(fieldName, out var v) ? (T)v : default;
        public T GetStatic<T>(string fieldName) => Get<T>(fieldName);
        /// <summary>
        /// Call and CallStatic reach no Java code and return the type's default, unlike Unity on
        /// Android.
        /// </summary>
        public void Call(string methodName, params object[] args) { }
        public T Call<T>(string methodName, params object[] args) => default;
        public T CallStatic<T>(string methodName, params object[] args) => default;
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }
}
