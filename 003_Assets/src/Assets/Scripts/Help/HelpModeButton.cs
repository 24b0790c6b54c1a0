/*
 * Lets a UI button open the help window and tints its Image while HelpWindow.OnShow reports the
 * window as shown. The Image colour captured in Awake is restored whenever OnShow passes false.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Help
{
    /// <summary>
    /// ヘルプ画面を開く為のボタンの動作設定
    /// </summary>
    public class HelpModeButton : MonoBehaviour
    {
        /// <summary>
        /// 選択時に使用する色
        /// </summary>
        [SerializeField]
        private Color selectedColor = Color.white;

        /// <summary>
        /// ボタンコンポーネント保持用
        /// </summary>
        private Button button;

        /// <summary>
        /// Imageコンポーネント保持用
        /// </summary>
        private Image image;

        /// <summary>
        /// オリジナル色を保持
        /// </summary>
        private Color orgColor;

        void Awake()
        {
            button = GetComponent<Button>();
            image = GetComponent<Image>();
            orgColor = image.color;

            HelpWindow.OnShow += OnShow;
        }

        void OnDestroy()
        {
            // OnShow is a static event and would otherwise keep calling into this destroyed
            // component, so the handler must be removed here.
            HelpWindow.OnShow -= OnShow;
        }

        /// <summary>
        /// ボタンの色を変更
        /// </summary>
        /// <param name="val">表示状態</param>
        private void OnShow(bool val)
        {
            image.color = val ? selectedColor : orgColor;
        }

        /// <summary>
        /// クリック
        /// </summary>
        public void OnClick()
        {
            // This only opens the window. A second click while it is open does nothing, because
            // ShowWindow returns early when an instance already exists.
            HelpManager.ShowWindow();
        }

    }
}
