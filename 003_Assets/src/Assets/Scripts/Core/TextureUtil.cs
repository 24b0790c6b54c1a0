/*
 * Classifies a part's texture as None, Glass or Normal, based on the part name and the texture
 * file name.
 */
using Assets.Scripts.Core.StructData;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.Core
{
    public static class TextureUtil
    {
        public static TextureType GetTextureType(ref Part part)
        {
            var name = GetTextureNameFromPath(part.texture_url);
            // None when either the part name or the file name is null or empty, for example a
            // texture_url ending in a slash.
            if (string.IsNullOrEmpty(part.name) || string.IsNullOrEmpty(name)) {
                return TextureType.None;
            }
            // Glass needs the phrase in both names; a match in only one gives Normal.
            if (part.name.ContainsPhrase("ガラス") && name.ContainsPhrase("ガラス")) {
                return TextureType.Glass;
            }
            return TextureType.Normal;
        }

        /// <summary>
        /// パスからファイル名を取得 
        /// </summary>
        /// <param name="tex_url">元のパス</param>
        private static string GetTextureNameFromPath(string tex_url)
        {
            return System.IO.Path.GetFileName(tex_url);
        }
    }
}
