/*
 * Keeps a process-wide cache of Texture2D objects keyed by path, shared by every caller through
 * static members. Textures are added with Register and looked up with GetTexture or TryGetTexture;
 * Reset destroys them all and empties the cache.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Core
{

    /// <summary><para>Texture2Dをリソースパスごとに保持するデータベースクラス</para>
    /// ゲーム開始時にTextureDB.Register(リソースパス,Texture2D)を宣言しておきます
    /// </summary>
    public static class TextureDB
    {
        private static Dictionary<string, Texture2D> textureDic = new Dictionary<string, Texture2D>();

        /// <summary>
        /// パスをキーにしてTexture2Dを辞書に保持する。
        /// </summary>
        /// <param name="path">リソースのパス</param>
        public static void Register(string path, Texture2D tex)
        {
            // Dictionary.Add throws ArgumentException when the path is already registered, and a
            // null texture may be stored.
            textureDic.Add(path, tex);
        }
        /// <summary>
        /// 登録されたTexture2Dを取得する
        /// </summary>
        /// <param name="path">リソースを登録したパス</param>
        public static Texture2D GetTexture(string path)
        {
            // Returns null both for an unknown path and for a path registered with a null texture;
            // TryGetTexture tells the two apart.
            if (!textureDic.TryGetValue(path, out var tex)) {
                return null;
            }
            return tex;
        }
        public static bool TryGetTexture(string path, out Texture2D tex)
        {
            return textureDic.TryGetValue(path, out tex);
        }

        /// <summary>
        /// Textureのインスタンスを破棄して、辞書をリセットする
        /// </summary>
        public static void Reset()
        {
            // Destroys every stored texture before clearing, so references handed out earlier
            // point at destroyed objects afterwards.
            foreach (var tex in textureDic.Values) {
                UnityEngine.Object.Destroy(tex);
            }
            textureDic.Clear();
        }
    }
}
