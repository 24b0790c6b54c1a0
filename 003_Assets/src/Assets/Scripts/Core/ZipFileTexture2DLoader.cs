/*
 * Loads textures listed by path from one zip file as a coroutine, yielding a
 * Texture2DLoaderLoadedInfo for each texture and for its paired alpha mask when one exists.
 * Textures already in TextureDB are reused, and others are read from the zip's "textures/" folder
 * and registered there. The zip stays open until the enumeration ends or is disposed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Ionic.Zip;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.Core
{
    public class ZipFileTexture2DLoader : ITexture2DLoader
    {
        public string ZipPath { get; }

        public ZipFileTexture2DLoader(string zipPath)
        {
            ZipPath = zipPath;
        }

        public IEnumerator LoadAsync(IEnumerable<string> pathes, bool compress, CancellationToken token)
        {
            DebugWindow.Logging.Info($"Loading: '{ZipPath}'");

            using var zip = DotNetZipUtils.GetZipFileFromLocalStorage(ZipPath);
            if (zip == null) {
                DebugWindow.Logging.Error($"ZipFile not found: '{ZipPath}'");
                yield break;
            }

            foreach (var path in pathes) {
                // Checked before each path, so cancellation ends the enumeration between textures,
                // which also disposes the zip.
                if (token.IsCancellationRequested)
                    yield break;
                if (path == "") {
                    DebugWindow.Logging.Warning($"Set empty texture_url");
                    continue;
                }
                var texture = Tex(path);

                var texInfo = new Texture2DLoaderLoadedInfo(path, texture);
                // Yielded even when the texture is null, so consumers must handle a missing
                // texture.
                yield return texInfo;

                // 対になる alphaMask が見つかった時
                var alphaMaskPath = texInfo.GetAlphaMaskPath();
                var alphaMaskTex = Tex(alphaMaskPath);
                // For a path that is itself a mask, GetAlphaMaskPath returns the same path, so Tex
                // hands back the same cached texture, and this check keeps it from being yielded
                // twice.
                if (alphaMaskTex != null && alphaMaskTex != texture) {
                    yield return new Texture2DLoaderLoadedInfo(alphaMaskPath, alphaMaskTex);
                }
            }

            UnityEngine.Texture2D Tex(string path)
            {
                if (TextureDB.TryGetTexture(path, out var texture)) {
                    DebugWindow.Logging.Debug($"Texture has been registerd: '{path}'");
                }
                else {
                    var zipFilePath = "textures/" + path;
                    texture = Texture2DLoaderUtils.LoadTexture(zip, zipFilePath, compress);
                    if (texture == null) {
                        DebugWindow.Logging.Warning($"TextureFile not found: '{path}'");
                    }
                    // A missing file is registered as null too, so it is not read from the zip
                    // again, and because lookup comes first, Register never sees a duplicate path.
                    TextureDB.Register(path, texture);
                }
                return texture;
            }
        }
    }
}
