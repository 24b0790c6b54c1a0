/*
 * Describes one loaded texture together with its path and whether it is a plain image or an alpha
 * mask. The kind is decided once in the constructor from the path. The path helpers pair an image
 * with its mask by adding or dropping a "_a" suffix on the file name. SetTextureTo then puts the
 * texture into the matching material slot.
 */
using System;
using System.IO;
using UnityEngine;
using Assets.Scripts.Lib.Shader;

namespace Assets.Scripts.Core
{
    public readonly struct Texture2DLoaderLoadedInfo
    {
        public readonly string path;
        public readonly Texture2D texture;
        /// <summary>
        /// Set only from the path: a JPEG whose file name ends in "_a" is AlphaMask, and everything
        /// else is Image.
        /// </summary>
        public readonly Texture2DType textureType;

        public Texture2DLoaderLoadedInfo(string path, Texture2D texture)
        {
            this.path = path;
            this.texture = texture;
            textureType = GetTexture2DType(path);
        }
        private static Texture2DType GetTexture2DType(string path)
        {
            // Returned early because, for a null path, Path.GetExtension returns null and IsJpeg
            // would call ToLower on it.
            if (string.IsNullOrEmpty(path)) {
                return Texture2DType.Image;
            }
            // "roof_a.jpg" and "roof_a.JPEG" are masks, while "roof_a.png" and "roof.jpg" are
            // images.
            return !IsJpeg(path) ? Texture2DType.Image :
                IsAlphaMaskName(path) ? Texture2DType.AlphaMask :
                Texture2DType.Image;

            bool IsAlphaMaskName(string fname)
            {
                return Path.GetFileNameWithoutExtension(fname).EndsWith("_a");
            }
        }
        private static bool IsJpeg(string path)
        {
            var ext = Path.GetExtension(path).ToLower();
            return (ext == ".jpg" || ext == ".jpeg");
        }
        public string GetImagePath()
        {
            // Image returns its own path, a mask returns the paired image path, and any other type
            // value throws.
            return textureType switch
            {
                Texture2DType.Image => path,
                Texture2DType.AlphaMask => GetImagePathFromAlphaMaskPath(path),
                _ => throw new InvalidOperationException($"{path}: {nameof(Texture2DType)}={textureType}"),
            };
        }
        private static string GetImagePathFromAlphaMaskPath(string path)
        {
            var dir = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);
            // Drops the two-character "_a" suffix. Example: "dir\roof_a.jpg" gives "dir\roof.jpg".
            // The path is rejoined with a backslash, when it has a directory.
            return (dir == "" ? "" : dir + @"\") + name.Substring(0, name.Length - 2) + ext;
        }
        public string GetAlphaMaskPath()
        {
            return textureType switch
            {
                Texture2DType.Image => GetAlphaMaskPathFromImagePath(path),
                Texture2DType.AlphaMask => path,
                _ => throw new InvalidOperationException($"{path}: {nameof(Texture2DType)}={textureType}"),
            };
        }
        private static string GetAlphaMaskPathFromImagePath(string path)
        {
            var dir = Path.GetDirectoryName(path);
            var name = Path.GetFileNameWithoutExtension(path);
            var ext = Path.GetExtension(path);
            // Example: "dir\roof.jpg" gives "dir\roof_a.jpg", and "roof.jpg" gives "roof_a.jpg".
            return (dir == "" ? "" : dir + @"\") + name + "_a" + ext;
        }

        public void SetTextureTo(Material mat)
        {
            // Image fills the main texture, while a mask fills the alpha texture and switches the
            // material to Fade mode; other types leave the material unchanged.
            switch (textureType) {
                case Texture2DType.Image:
                    mat.SetMainTex(texture);
                    break;
                case Texture2DType.AlphaMask:
                    mat.SetAlphaTex(texture);
                    mat.SetMode(StandardShaderLib.Mode.Fade);
                    break;
            }
        }
    }
}
