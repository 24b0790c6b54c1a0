/*
 * Image is the first member, so it is the default value of this type.
 */
namespace Assets.Scripts.Core
{
    /// <summary>
    /// 読み込んだテクスチャの種類
    /// </summary>
    public enum Texture2DType
    {
        Image,
        AlphaMask,
    }
}
