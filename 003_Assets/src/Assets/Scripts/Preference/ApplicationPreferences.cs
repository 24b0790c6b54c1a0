/*
 * Holds app-wide settings as serialized string fields of a ScriptableObject asset, together with
 * the asset paths and key names. GetPreferencePath and GetPreferenceResourcePath both return the
 * PC variants on every call; the mobile paths are declared but are not returned by either.
 */
using UnityEngine;

namespace Assets.Scripts.Preference
{
    [System.Serializable]public class ApplicationPreferences : ScriptableObject
    {
        /// <summary>
        /// Full project-relative asset paths; the _RESOURCE_ variants name the same assets relative
        /// to a Resources folder and without the extension, which is the form Resources.Load takes.
        /// </summary>
        public static readonly string PREF_FULL_PATH_FOR_PC = "Assets/Resources/Preferences/PCAppPrefs.asset";
        public static readonly string PREF_FULL_PATH_FOR_MOBILE = "Assets/Resources/Preferences/MobileAppPrefs.asset";
        public static readonly string PREF_RESOURCE_PATH_FOR_PC = "Preferences/PCAppPrefs";
        public static readonly string PREF_RESOURCE_PATH_FOR_MOBILE = "Preferences/MobileAppPrefs";

        public static string GetPreferencePath()
        {
            return PREF_FULL_PATH_FOR_PC;
        }
        public static string GetPreferenceResourcePath()
        {
            return PREF_RESOURCE_PATH_FOR_PC;
        }

        /// <summary>
        /// Plain key strings; nothing in this class reads them.
        /// </summary>
        public static readonly string KEY_LOWER_COMPATIBILITY = "LowerCompatibility";
        public static readonly string KEY_SERVER_URL = "ServerUrl";
        public static readonly string KEY_SERVER_URL_SNS = "ServerUrl_SNS";
        public static readonly string KEY_DEEP_LINK_URL = "DeepLinkUrl";
        public static readonly string KEY_API_KEY = "ApiKey";
        public static readonly string KEY_API_DATA_PASSWORD = "DataPassword";
        public static readonly string KEY_DATA_SAMPLE1 = "Sample1";
        public static readonly string KEY_DATA_SAMPLE2 = "Sample2";
        public static readonly string KEY_DATA_SAMPLE3 = "Sample3";

        [Header("互換性があるデータバージョン")]
        public string LowerCompatibility = string.Empty;

        [Header("リクエスト送信先サーバURL")]
        public string ServerUrl = string.Empty;

        [Header("リクエスト送信先サーバURL（SNS連携）")]
        public string ServerUrl_sns = string.Empty;

        [Header("アプリ起動URL")]
        public string DeepLinkUrl = string.Empty;

        [Header("リクエスト送信先サーバAPI Key")]
        public string ApiKey = string.Empty;

        [Header("データ参照パスワード")]
        public string DataPassword = string.Empty;

        /// <summary>
        /// An empty sample URL leaves its button unwired in SampleDownloadButtons.
        /// </summary>
        [Header("サンプル住宅データ1 URL")]
        public string DataSample1 = string.Empty;

        [Header("サンプル住宅データ2 URL")]
        public string DataSample2 = string.Empty;

        [Header("サンプル住宅データ3 URL")]
        public string DataSample3 = string.Empty;
    }
}
