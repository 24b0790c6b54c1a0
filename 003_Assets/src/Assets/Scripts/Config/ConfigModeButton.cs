/*
 * Button that toggles the config window and tints itself with the selected color while that window
 * is shown, restoring the image's starting color when it hides. It subscribes to window-visibility
 * and tool-show-mode events in Awake and unsubscribes in OnDestroy.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;

namespace Assets.Scripts.Config {
  using Assets.Scripts.Core;
  using Assets.Scripts.Core.Utils;
  using UnityEngine;
  using UnityEngine.UI;

  public class ConfigModeButton : MonoBehaviour {
    [SerializeField]
    private Color selectedColor = Color.white; // 選択時の色
    private Button button;
    private Image image;
    private Color orgColor; // 初期ベースカラー

    void Awake( ) {
      this.button = GetComponent<Button>();
      this.image = this.GetComponent<Image>();
      this.orgColor = this.image.color;
      ConfigWindow.OnSetWindowVisible += this.OnSetWindowVisible;
      ToolShowModeManager.OnSetToolShowMode   += OnSetToolShowMode;
    }

    void OnDestroy(){
      ConfigWindow.OnSetWindowVisible -= this.OnSetWindowVisible;
      ToolShowModeManager.OnSetToolShowMode   -= OnSetToolShowMode;
    }

    void OnSetWindowVisible(bool flag) {
      this.image.color = flag ? this.selectedColor : this.orgColor;
    }

    public void OnClick() {
      // 表示状態を反転
      ConfigWindow.Instance.ReverseWindowVisible();
    }

    private void OnSetToolShowMode(ToolShowMode mode_new, ToolShowMode mode_old){
      // Copies placed under a MenuLayout ignore mode changes; elsewhere the seat-count modes show
      // the button, the photo-wall and treasure-hunt modes hide it, and any other mode leaves it
      // as is.
      if(GetComponentInParent<MenuLayout>() != null) return;
      switch(mode_new)
      {
      case ToolShowMode.CountNumberOfSeats:
      case ToolShowMode.PerspectiveNumberOfSeats:
        gameObject.SetActive(true);
        break;

      case ToolShowMode.ActionMode_PhotoWall:
      case ToolShowMode.TreasureHuntMode:
        gameObject.SetActive(false);
        break;
      }
    }
  }
}
