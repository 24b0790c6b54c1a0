/*
 * A MonoBehaviour dialog that shows a title and message with one or two buttons, and reports
 * presses to delegates given at setup. Initialize must run before Open so that the text, identity,
 * button layout and delegates are in place. Open and Reopen register the dialog with the shared
 * PopupBackground, and Close or Hide unregister it. The button handlers only call the delegates
 * with the dialog's identity; closing the dialog is left to the caller.
 */
using Assets.Scripts.Core.Utils;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Core.UIComponent
{
    /// <summary>
    /// 1ボタン、もしくは2ボタンの共通ダイアログ
    /// </summary>
    public class CommonDialog : MonoBehaviour
    {
        /// <summary>
        /// ボタンの押下したものによってPositive(Okなどの前向きな応答)か、Negative(Cancelなどの後ろ向きな応答)を判断しさせたい処理を行う
        /// 通知メッセージでは右ボタンがOkで左ボタンは無効、確認メッセージでは右ボタンがOk、左ボタンがcancelになる
        /// </summary>

        [Obsolete("対応停止した設定値です。")]
        public enum IconType
        {
            INFO,
            WARNING,
            ERROR,
        }

        /// <summary>
        /// ダイアログの種類
        /// </summary>
        public enum DialogType
        {
            Notification = 0,
            Confirmation,
        }

        public UnityEngine.UI.Text title;     // タイトル
        public UnityEngine.UI.Text message;   // メッセージ
        public UnityEngine.UI.Button rightButton;  // 右ボタン
        public UnityEngine.UI.Button leftButton;   // 左ボタン

        // Positive、Negative時のアクションデリゲート
        public delegate void PositiveAction(int id);
        public delegate void NegativeAction(int id);

        private PositiveAction positiveAction;
        private NegativeAction negativeAction;
        /// <summary>
        /// Both delegates receive this value, so one handler can tell several dialogs apart.
        /// </summary>
        public int identity { get; private set; }

        /// <summary>
        /// コモンダイアログの初期化
        /// </summary>
        /// <param name="title">ダイアログのタイトル</param>
        /// <param name="message">ダイアログのメッセージ</param>
        /// <param name="dialog">ダイアログの種類</param>
        /// <param name="identity">ダイアログの識別番号</param>
        /// <param name="positive">Positive時に実行するデリゲートメソッド</param>
        /// <param name="negative">Negative時に実行するデリゲートメソッド</param>
        public void Initialize(string title, string message, DialogType dialog, int identity, PositiveAction positive, NegativeAction negative)
        {
            this.title.text = title;
            this.message.text = message;
            this.identity = identity;

            switch (dialog)
            {
                // Notification hides the left button, so only the positive path can be taken.
                case DialogType.Notification:
                    this.rightButton.gameObject.SetActive(true);
                    this.leftButton.gameObject.SetActive(false);
                    break;
                case DialogType.Confirmation:
                    this.rightButton.gameObject.SetActive(true);
                    this.leftButton.gameObject.SetActive(true);
                    break;
                // Any other value shows both buttons, the same as Confirmation.
                default:
                    this.rightButton.gameObject.SetActive(true);
                    this.leftButton.gameObject.SetActive(true);
                    break;
            }
            positiveAction = positive;
            negativeAction = negative;
        }

        /// <summary>
        /// ダイアログを開く
        /// </summary>
        public void Open()
        {
            var siblingIndex = 0;
            // For identity 8, the canvas sorting order rises by one on every Open and the dialog
            // moves to sibling index 0; any other dialog takes the background's sibling index.
            if (identity == 8)
            {
                gameObject.GetComponent<Canvas>().sortingOrder++;
            }
            else
            {
                siblingIndex = PopupBackground.Instance.gameObject.transform.GetSiblingIndex();
            }
            gameObject.transform.SetSiblingIndex(siblingIndex);
            gameObject.SetActive(true);
            PopupBackground.Instance.Set(this);
        }

        /// <summary>
        /// ダイアログを閉じる
        /// </summary>
        public void Close()
        {
            // Close and Hide run the same steps; Reopen undoes either one without touching sibling
            // order or sorting order.
            PopupBackground.Instance.Unset(this);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// ダイアログを非表示にする
        /// </summary>
        public void Hide()
        {
            PopupBackground.Instance.Unset(this);
            gameObject.SetActive(false);
        }

        /// <summary>
        /// 非表示中のダイアログを再び開く
        /// </summary>
        public void Reopen()
        {
            gameObject.SetActive(true);
            PopupBackground.Instance.Set(this);
        }

        /// <summary>
        /// ダイアログ上のボタンを無効にする
        /// テレポートエリアの都合で透視表示の最前面にダイアログを表示しているので、誤操作を防ぐために必要
        /// </summary>
        public void DisableButtons()
        {
            // The buttons stay disabled until something sets interactable again; Initialize does
            // not reset it.
            rightButton.interactable = false;
            leftButton.interactable = false;
        }

        /// <summary>
        /// 右ボタンが押下された。
        /// このメソッドはUnity側のボタンイベントで呼ばれる。
        /// この時点ではまだダイアログは閉じていないので、ユーザのデリゲートメソッドを実行する
        /// </summary>
        public void OnPositiveAction()
        {
            // With a null delegate, the press does nothing.
            if (positiveAction != null)
            {
                positiveAction(identity);
            }
        }

        /// <summary>
        /// 左ボタンが押下された。
        /// このメソッドはUnity側のボタンイベントで呼ばれる。
        /// この時点ではまだダイアログは閉じていないので、ユーザのデリゲートメソッドを実行する
        /// </summary>
        public void OnNegativeAction()
        {
            if (negativeAction != null)
            {
                negativeAction(identity);
            }
        }
    }
}
