/*
 * Reads one texture file out of a password-protected zip archive and returns it as a Texture2D, or
 * null when the entry can't be opened. BMP entries go through Bitmap.LoadImage and every other
 * file through Texture2D.LoadImage. With compress set, that result is passed to
 * ImageProcessor.BilinearTexture with texSizeMax.
 */
using System;
using System.IO;
using Ionic.Zip;
using Ionic.Zlib;
using UnityEngine;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.Core
{
    internal static class Texture2DLoaderUtils
    {
        public static Texture2D LoadTexture(
            ZipFile zip, string zipFilePath, bool compress = false, int texSizeMax = 256)
        {
            var texStream = DotNetZipUtils.OpenReader(zip, zipFilePath, SingletonMonoBehaviour<Main>.Instance.appPrefs.DataPassword);

            Texture2D LoadBmp() => Bitmap.LoadImage(texStream);
            Texture2D Load()
            {
                var texData = new byte[texStream.Length];
                texStream.Read(texData, 0, texData.Length);

                Texture2D tex0 = new Texture2D(2, 2); // 2,2は仮のサイズでHight,Widthは画像データから自動的に読み込まれる
                tex0.LoadImage(texData); // 画像データでテクスチャを埋める
                if (!compress)
                    return tex0;

                ImageProcessor.BilinearTexture(zipFilePath, tex0, out var tex1, texSizeMax);
                // When no resized texture comes back, the unresized one is returned; otherwise the
                // original is destroyed so only one texture survives.
                if (tex1 == null) {
                    return tex0;
                }
                UnityEngine.Object.Destroy(tex0);
                return tex1;
            }

            try {
                if (texStream == null)
                    return null;
                // The .bmp check ignores case, so ".BMP" entries also take the bitmap path.
                return Path.GetExtension(zipFilePath).Equals(".bmp", StringComparison.OrdinalIgnoreCase) ? LoadBmp() : Load();
            }
            finally {
                // Runs after either loader has finished reading, and also when one throws.
                texStream?.Dispose();
            }
        }
    }
}
