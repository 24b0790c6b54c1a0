/*
 * Singleton that keeps the latest deep-link URI and announces it through the static
 * OnLinkActivated event. IsPrepared stays true until ClearDeepLink empties the URI. A null or
 * empty URI is ignored, so it neither overwrites the stored value nor raises the event.
 */
using System;
using UnityEngine;
using Assets.Scripts.Core.Utils;
using UnityEngine.Networking;
using Debug = DebugWindow.Logging;

namespace Assets.Scripts
{
    public class DeepLinkProvider : SingletonMonoBehaviour<DeepLinkProvider>
    {
        public static Action<string> OnLinkActivated;
        public string URL { get => this._URL; }
        public bool IsPrepared { get => !string.IsNullOrEmpty(this._URL); }
        private string _URL = "";

        private void OnDeepLink(string uri)
        {
            DebugWindow.Logging.Debug("Deep Link detected: " + uri);
            if (string.IsNullOrEmpty(uri))
            {
                return;
            }
            this.HandleDeepLink(uri);
        }

        private void HandleDeepLink(string uri)
        {
            // The URI is stored before the event fires, so handlers can already read URL and
            // IsPrepared.
            this._URL = uri;
            OnLinkActivated?.Invoke(this._URL);
        }

        public void ClearDeepLink()
        {
            this._URL = "";
        }
    }
}
