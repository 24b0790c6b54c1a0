/*
 * Solar option buttons learn of SolarSimulator mode changes through ModeChanged.
 */
using Assets.Scripts.Core;

namespace Assets.Scripts.SolarSimulation
{
    /// <summary>
    /// 日照シミュレーションのオプションボタン
    /// </summary>
    public interface ISolarOptionButton
    {
        void ModeChanged(SolarSimulator.MODE mode);
    }
}
