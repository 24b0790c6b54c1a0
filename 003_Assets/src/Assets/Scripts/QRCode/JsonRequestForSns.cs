using System;

namespace Assets.Scripts.QRCode
{
    /// <summary>
    /// JSONリクエスト　SNSトークン用
    /// </summary>
    [Serializable]
    public class JsonRequestForSns
    {
        /// <summary>
        /// The field name is the JSON key sent with an SNS token.
        /// </summary>
        public string snscode = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="token"></param>
        public JsonRequestForSns(string token)
        {
            snscode = token;
        }
    }
}
