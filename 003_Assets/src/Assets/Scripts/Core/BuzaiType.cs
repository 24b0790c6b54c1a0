/*
 * Values for buzai_type in components.json; None comes first, so it is the default (0).
 */
namespace Assets.Scripts.Core
{
    /// <summary>
    /// 部材タイプ（components.json の buzai_type の値）
    /// </summary>
    public enum BuzaiType
    {
        None,
        外壁,
        内壁,
        外構,
        床,
        天井,
        屋根,
        建具,
        階段,
        部品,
        意匠,
        樋,
        柱,
        基礎,
        添景,
        ガラス,
    }
}
