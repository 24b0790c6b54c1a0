/*
 * Texture kinds of a part; None comes first, so it is the default.
 */
namespace Assets.Scripts.Core
{
    /// <summary>
    /// パーツのテクスチャの種類
    /// </summary>
    public enum TextureType
    {
        None,
        Normal,
        Glass,
    }
}
