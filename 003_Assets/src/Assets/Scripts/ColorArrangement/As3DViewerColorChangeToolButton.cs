/*
 * Click handler for a color-change button: it applies the pattern named in the text field if that
 * differs from the current one, otherwise steps forward or back, then hides the pattern list.
 */
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.ColorArrangement {
  using UnityEngine;

  /// <summary>
  /// 色変えツールで使うフロアナビのボタンデータ
  /// </summary>
  public sealed class As3DViewerColorChangeToolButton : MonoBehaviour {
    // ボタンの操作用種別
    [SerializeField]
    private ColorChangeToolButton.Operation operation;

    public void OnClick() {
      var forward = this.operation==ColorChangeToolButton.Operation.Forward;
      if(!ColorChange.Instance.currentPatternName.Equals(ColorChange.Instance.currentPatternNameText.text)) {
        // Viewer上での表示を同期+色変え実行
        ColorChange.Instance.SetChangeColorByName(ColorChange.Instance.currentPatternNameText.text, true, true);
      }
      else {
        ColorChange.Instance.ChangeColor(forward, true);
      }
      ColorChange.Instance.ShowColorPatternList(false);
    }
  }
}
