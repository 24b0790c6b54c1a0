/*
 * Sub-phases within Search, from countdown through result; None is the default.
 */
namespace Assets.Scripts.TreasureHunt
{
    /// <summary>
    /// 探索フェーズ中のサブフェーズ
    /// </summary>
    public enum TreasureHuntSearchPhase
    {
        None,
        CountDown,
        Search,
        FoundAll,
        TimeOver,
        Result,
    }
}
