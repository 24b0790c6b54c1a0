/*
 * Serializable holder for five string fields read from JSON, including a content url.
 */
using System;

namespace Assets.Scripts.QRCode
{
    /// <summary>
    /// JSON から取得したプロパティを保持する
    /// </summary>
    [Serializable]
    public class JsonProperty
    {
        public string url;
        public string thumbnail;
        public string name;
        public string name_suffix;
        public string message;
    }
}
