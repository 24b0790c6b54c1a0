// Stands in for the Unity engine's modules: UnityWebRequest (real HTTP), XR subsystems (plain), the Post-Processing stack v2 (plain settings) and Standard Assets' CrossPlatformInputManager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task task;
        public override bool isDone { get => task.IsCompleted; internal set { } }
    }
    public class UnityWebRequest : IDisposable
    {
        Dictionary<string, string> headers;
        public string url { get; set; }
        public string method { get; set; } = "GET";
        public static UnityWebRequest Head(string uri) => new UnityWebRequest { url = uri, method = "HEAD" };
        /// <summary>
        /// Each call starts the request on a thread-pool task; if no response arrives at all, the
        /// headers stay null and nothing records an error, where Unity would report a connection
        /// error.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation { task = Task.Run(Send) };
        void Send()
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            HttpWebResponse res;
            try { res = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e) { res = e.Response as HttpWebResponse; }
            if (res == null) return;
            using (res)
            {
                headers = res.Headers.AllKeys.ToDictionary(k => k, k => res.Headers[k]);
            }
        }
        public Dictionary<string, string> GetResponseHeaders() => headers;
        public string GetResponseHeader(string name) => headers?.FirstOrDefault(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
        /// <summary>
        /// Dispose does nothing here, unlike Unity, which frees the native request.
        /// </summary>
        public void Dispose() { }
    }
}

namespace UnityEngine
{
    public interface ISubsystem { bool running { get; } void Start(); void Stop(); }
    public abstract class IntegratedSubsystem : ISubsystem
    {
        public bool running { get; private set; }
        /// <summary>
        /// Start and Stop only flip the flag here; Unity's integrated subsystems also start and
        /// stop their native code.
        /// </summary>
        public void Start() => running = true;
        public void Stop() => running = false;
    }
    // No headset: the list holds what a host or a test registers.
    public static class SubsystemManager
    {
        public static readonly List<ISubsystem> subsystems = new List<ISubsystem>();
        public static void GetSubsystems<T>(List<T> subsystems) where T : ISubsystem { subsystems.Clear(); subsystems.AddRange(SubsystemManager.subsystems.OfType<T>()); }
    }
}

namespace UnityEngine.XR
{
    public class XRDisplaySubsystem : IntegratedSubsystem { }
}

namespace UnityEngine.Rendering.PostProcessing
{
    [Serializable]
    public class ParameterOverride<T> { public T value; }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    public class PostProcessEffectSettings : ScriptableObject { public BoolParameter enabled = new BoolParameter { value = true }; }
    public sealed class AmbientOcclusion : PostProcessEffectSettings { }
    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        public T GetSetting<T>() where T : PostProcessEffectSettings => settings.OfType<T>().FirstOrDefault();
    }
    public sealed class PostProcessVolume : MonoBehaviour { public PostProcessProfile sharedProfile; }
}

namespace UnityStandardAssets.CrossPlatformInput
{
    // With no virtual joystick registered, Standard Assets reads the input manager's axes.
    public static class CrossPlatformInputManager
    {
        public static float GetAxis(string name) => UnityEngine.Input.GetAxis(name);
    }
}

namespace UnityEngine.SceneManagement
{
    // Named only in the scripts' using lines.
    public static class SceneManager { }
}
