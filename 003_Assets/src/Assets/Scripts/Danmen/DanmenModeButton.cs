/*
 * Toggles the section view on and off from one button. Handlers are attached in Awake and removed
 * in OnDestroy, so the button keeps following DanmenModeManager even while disabled: OnReady sets
 * whether it can be pressed and OnSwitch swaps between the selected color and the image color
 * captured at startup.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Danmen
{
    /// <summary>
    /// 断面表示のボタンコントローラ
    /// </summary>
    public class DanmenModeButton : MonoBehaviour
    {
        /// <summary>
        /// 選択時の色
        /// </summary>
        [SerializeField]
        private Color selectedColor = Color.white;

        /// <summary>
        /// ボタンのコンポーネント
        /// </summary>
        private Button button;
        /// <summary>
        /// ボタンの画像
        /// </summary>
        private Image image;

        /// <summary>
        /// オリジナルの色
        /// </summary>
        private Color orgColor;

        /// <summary>
        /// インスタンスの生成時
        /// </summary>
        private void Awake()
        {
            button = GetComponent<Button>();
            image = GetComponent<Image>();
            // Captured before any OnSwitch call so the unselected color can be restored later.
            orgColor = image.color;
            DanmenModeManager.OnReady += OnReady;
            DanmenModeManager.OnSwitch += OnSwitch;
        }

        /// <summary>
        /// 削除時
        /// </summary>
        private void OnDestroy()
        {
            DanmenModeManager.OnReady -= OnReady;
            DanmenModeManager.OnSwitch -= OnSwitch;
        }

        /// <summary>
        /// 準備が出来た時
        /// </summary>
        /// <param name="flag">準備が出来ていれば真、そうでないなら偽</param>
        private void OnReady(bool flag)
        {
            // Until OnReady first fires, interactability stays as set in the inspector.
            button.interactable = flag;
        }

        /// <summary>
        /// 切り替えがされた時
        /// </summary>
        /// <param name="flag">表示の切り替え状態、表示されるなら真、そうでないなら偽</param>
        private void OnSwitch(bool flag)
        {
            image.color = flag ? selectedColor : orgColor;
        }

        /// <summary>
        /// ボタンがクリックされた時
        /// </summary>
        public void OnClick()
        {
            // Requests the opposite of the current state, then reads IsOn again so the popup
            // reports the state the manager ended up in.
            DanmenModeManager.Instance.SwitchOnOff(!DanmenModeManager.Instance.IsOn);

            if (DanmenModeManager.Instance.IsOn)
            {
                SingletonMonoBehaviour<MessagePopup>.Instance.Play(ACTIVATE_MESSAGE, 1f);
            }
            else
            {
                SingletonMonoBehaviour<MessagePopup>.Instance.Play(INACTIVATE_MESSAGE, 1f);
            }
        }

        /// <summary>
        /// Popup texts for the on and off results of a click.
        /// </summary>
        private static readonly string ACTIVATE_MESSAGE = "断面表示";
        private static readonly string INACTIVATE_MESSAGE = "標準";
    }
}
