/*
 * Top-level hunt phases; Stop is the default and means not running.
 */
namespace Assets.Scripts.TreasureHunt
{
    /// <summary>
    /// 宝探しのフェーズ
    /// </summary>
    public enum TreasureHuntPhase
    {
        Stop,
        Config,
        Search,
        Result,
    }
}
