using System;

namespace Assets.Scripts.QRCode
{
    /// <summary>
    /// JSONリクエスト　QRトークン用
    /// </summary>
    [Serializable]
    public class JsonRequest
    {
        /// <summary>
        /// The field name is the JSON key sent with a QR token.
        /// </summary>
        public string qrcode = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="token"></param>
        public JsonRequest(string token)
        {
            qrcode = token;
        }
    }
}
