/*
 * Handles the Stop phase by swapping the tool display mode. Leaving the phase saves the current
 * mode and hides the heavier UI, and entering it restores the saved mode once and then clears the
 * backup.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;

namespace Assets.Scripts.TreasureHunt
{
    public sealed class TreasureHuntStop : SingletonMonoBehaviour<TreasureHuntStop>, ITreasureHuntPhase
    {
        public TreasureHuntPhase Phase => TreasureHuntPhase.Stop;
        GameObject ITreasureHuntPhase.gameObject => gameObject;

        public void OnPhaseStart()
        {
            // None doubles as "nothing saved", so a start before any OnPhaseEnd, or a second
            // start, leaves the mode untouched.
            var common = TreasureHuntCommonData.Instance;

            // configから復帰時に再表示
            if (common.ToolShowModeBackup != ToolShowMode.None)
            {
                ToolShowModeManager.Instance.SetToolShowMode(common.ToolShowModeBackup);
                common.ToolShowModeBackup = ToolShowMode.None;
            }
        }

        public void OnPhaseEnd()
        {
            TreasureHuntCommonData.Instance.ToolShowModeBackup = ToolShowModeManager.Instance.Mode;

            // バックグラウンドでの動作が重くなる各種UIを非表示
            ToolShowModeManager.Instance.SetToolShowMode(ToolShowMode.InvisibleThumbnailOnly);
        }
    }
}
