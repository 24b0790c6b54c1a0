/*
 * Material display modes; None comes first, so it is the default.
 */
namespace Assets.Scripts.Core
{
    /// <summary>
    /// マテリアルの表示モード（MaterialModeManager）
    /// </summary>
    public enum MaterialMode
    {
        None,
        標準,
        スケルトン,
        白模型,
    }
}
