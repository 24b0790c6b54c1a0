/*
 * Tool display modes: beyond show and hide, variants for the photo wall, seat counting and the
 * treasure hunt.
 */
namespace Assets.Scripts.Core
{
    /// <summary>
    /// ツールの表示モード
    /// </summary>
    public enum ToolShowMode
    {
        None,
        Show,
        Hide,
        Invisible,
        InvisibleEditItemOnly,
        InvisibleThumbnailOnly,
        ActionMode_PhotoWall,
        CountNumberOfSeats,
        PerspectiveNumberOfSeats,
        TreasureHuntMode,
    }
}
