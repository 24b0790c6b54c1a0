/*
 * Shows the found count as found/total, for example "3/5", each time the treasure manager reports
 * an update, then resizes the padding area one frame later. The text is blanked whenever the
 * component is enabled.
 */
using UniRx;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// 宝箱発見数表示
namespace Assets.Scripts.TreasureHunt
{
    public sealed class TreasureNumView : MonoBehaviour
    {
        [SerializeField] private TMP_Text treasureNumText = default;
        [SerializeField] private SizeFitterOnChildren paddingArea = default;
        [SerializeField] private TreasureObjectManager treasureObjectManager = default;

        private void OnEnable()
        {
            treasureObjectManager.UpdateTreasureFound += OnUpdateTreasureFound;

            treasureNumText.text = string.Empty;
        }
        private void OnDisable()
        {
            treasureObjectManager.UpdateTreasureFound -= OnUpdateTreasureFound;
        }

        /// <summary>
        /// Each update schedules its own one-shot resize: NextFrame completes a frame later,
        /// DoOnCompleted then calls paddingArea.UpdateSize, and AddTo(this) cancels it if this
        /// component is destroyed first.
        /// </summary>
        private void OnUpdateTreasureFound(object sender, TreasureObjectManager.UpdateTreasureFoundEventArgs e)
        {
            treasureNumText.text = string.Format("{0}/{1}", e.FoundNum, e.AllNum);

            // treasureNumText.textについて、CanvasSizeFitterは即座に再アタッチしても正常に反映できない
            // 値の更新と同時に参照すると遅れて更新
            Observable.NextFrame()
                .DoOnCompleted(paddingArea.UpdateSize)
                .Subscribe()
                .AddTo(this)
                ;
        }
    }
}
