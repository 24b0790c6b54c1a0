/*
 * Danmen tool button contract: a DanmenMode, a button name and an UpdateActive call.
 */
using Assets.Scripts.Core;

namespace Assets.Scripts.Danmen
{
    /// <summary>
    /// 断面表示の視点操作ボタン
    /// </summary>
    public interface IDanmenToolButton
    {
        DanmenMode Mode { get; }
        string ButtonName { get; }
        void UpdateActive();
    }
}
