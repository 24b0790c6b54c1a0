/*
 * Converts a string to Unicode decomposed form (NFD) when running on macOS or iOS, so "が" becomes
 * "か" plus a combining voiced mark; on other platforms the string is returned unchanged.
 */
using UnityEngine;
using System;
using Assets.Scripts.Core.Utils;
using DebugWindow;

namespace Assets.Scripts.Core.Utils
{
    internal static class StringUnityExtensions
    {
        /// <summary>
        /// Macならstringの正規化形式をNFDにする
        /// </summary>
        public static string ToNfdIfMac(this string src)
        {
            switch (Application.platform)
            {
                // ApplePlatformに該当するなら
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.IPhonePlayer:
                    return src.Normalize(System.Text.NormalizationForm.FormD);

                default:
                    return src;
            }
        }
    }
}
