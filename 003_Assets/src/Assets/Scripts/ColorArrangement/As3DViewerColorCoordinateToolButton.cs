using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.ColorArrangement {
  using UnityEngine;

  /// <summary>
  /// カラーコーディネートで使うフロアナビのボタンデータ
  /// </summary>
  public sealed class As3DViewerColorCoordinateToolButton : MonoBehaviour {
    //ボタンの操作用種別
    [SerializeField]
    private ColorCoordinateToolButton.Operation operation;

    //ボタンの色用の内外どちらかを決めるデータ
    [SerializeField]
    private ColorCoordinateToolButton.Side side;

    public void OnClick() {
      var forward = this.operation==ColorCoordinateToolButton.Operation.Forward;
      // None (屋内外共用) steps both sides together; any other side changes only inside or outside.
      if(side==ColorCoordinateToolButton.Side.None)
      {
        ColorCoordinate.Instance.ChangeCoordinate(forward);
      }
      else
      {
        ColorCoordinate.Instance.ChangeCoordinate_Naigai(forward, side==ColorCoordinateToolButton.Side.Outside);
      }
    }
  }
}
