/*
 * A hunt phase: TreasureHunt ends and starts the components whose Phase matches the old and the
 * new phase.
 */
using UnityEngine;

namespace Assets.Scripts.TreasureHunt
{
    /// <summary>
    /// 宝探しの各フェーズ（TreasureHunt の子に置く）
    /// </summary>
    public interface ITreasureHuntPhase
    {
        TreasureHuntPhase Phase { get; }
        GameObject gameObject { get; }
        void OnPhaseStart();
        void OnPhaseEnd();
    }
}
