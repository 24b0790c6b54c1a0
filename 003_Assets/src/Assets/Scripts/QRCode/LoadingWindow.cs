/*
 * Shows a spinning loading overlay while content properties are fetched for a token.
 * StartGetProperty activates the overlay, checks connectivity, clears the shared ContentProperty
 * and starts GetFromDeepLink with this object's handlers. On success with a url, the QR reader is
 * launched for demo with it and the window terminates. A missing url, a failure or no network
 * instead opens a notification dialog built from a Resources prefab. Confirming that dialog
 * destroys it, hides this window, relaunches the QR reader and clears the stored deep link.
 */
using System;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Core.UIComponent;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Platform.Network;
using Assets.Scripts.Platform.Storage;

namespace Assets.Scripts.QRCode
{
    /// <summary>
    /// QRコードから読み取ったディープリンクによるコンテンツダウンロードのUIを管理する
    /// </summary>
    public class LoadingWindow : MonoBehaviour
    {
        /// <summary>
        /// 通知ダイアログ識別ID
        /// </summary>
        enum DialogIdentity
        {
            /// <summary>
            /// The numeric value is passed to the dialog as its id and comes back to
            /// OnNotificationPositiveAction.
            /// </summary>
            NetworkDisconnected = 0,
            InvalidProperty,
        }

        /// <summary>
        /// 通知ダイアログオブジェクト名
        /// </summary>
        private static readonly string DIALOG_NAME = "Sample Data Dialog";

        /// <summary>
        /// 通知ダイアログタイトル
        /// </summary>
        private static readonly string DIALOG_TITLE = "QR コード 読込";

        /// <summary>
        /// 未接続時の通知メッセージ
        /// </summary>
        private static readonly string NETWORK_DISCONNECTED = "ネットワークに接続してください。";

        /// <summary>
        /// プロパティ取得処理失敗時の通知メッセージ
        /// </summary>
        private static readonly string PROPERTY_READ_FAILED = "通信エラーが発生しました。";

        /// <summary>
        /// ローディング表示オブジェクトを指し示す Game Object
        /// </summary>
        [SerializeField]
        private GameObject LoadingCycle = null;

        /// <summary>
        /// ローディング表示オブジェクトの背景を指し示す Game Object
        /// </summary>
        [SerializeField]
        private GameObject LoadingBackground = null;

        /// <summary>
        /// コンテンツのプロパティ取得処理
        /// </summary>
        private ContentProperty property = null;

        /// <summary>
        /// ダイアログPrefab
        /// </summary>
        private static GameObject prefab = null;

        /// <summary>
        /// 通知ダイアログオブジェクト
        /// </summary>
        private GameObject dialog = null;

        /// <summary>
        /// Awake is called when the script instance is being loaded.
        /// </summary>
        void Awake()
        {
            // One ContentProperty per window, reused for every token and cleared before each
            // request.
            property = new ContentProperty();
        }

        /// <summary>
        /// Update is called every frame, if the MonoBehaviour is enabled.
        /// </summary>
        void Update()
        {
            if (this.enabled)
            {
                // The spinner turns 5 degrees per frame, so the speed depends on frame rate; at 60
                // frames per second, a full turn takes 72 frames, or 1.2 seconds.
                LoadingCycle.transform.Rotate(new Vector3(0f, 0f, -5f));
            }
        }

        /// <summary>
        /// トークン内容に基づいたプロパティ取得の開始
        /// </summary>
        public void StartGetProperty(string token)
        {
            // The object is activated first so the overlay shows even in the offline case, which
            // then hides the spinner but leaves the dialog up.
            gameObject.SetActive(true);
            Show(true);

            if (!NetworkCondition.IsAvailable())
            {
                CreateNotificationDialog(NETWORK_DISCONNECTED, DialogIdentity.NetworkDisconnected);
                Show(false);
                return;
            }

            // Reset before each request because the same ContentProperty instance serves every
            // token.
            property.Clear();

            // Results come back only through the four handlers below, and the token and the final
            // false are passed straight through.
            property.GetFromDeepLink(
                new ContentProperty.OnPostStarted(OnPostStarted),
                new ContentProperty.OnPostCanceled(OnPostCanceled),
                new ContentProperty.OnDataReceived(OnPostRespReceived),
                new ContentProperty.OnFailed(OnPostFailed),
                token,
                false);
        }

        /// <summary>
        /// make the UI appeared or dispeared
        /// </summary>
        void Show(bool mode)
        {
            LoadingCycle.gameObject.SetActive(mode);
            LoadingBackground.gameObject.SetActive(mode);
        }

        /// <summary>
        /// This function is terminate the loading UI and this game object
        /// </summary>
        void Terminate()
        {
            // The guard makes a second Terminate a no-op once the object is already inactive.
            if (!gameObject.activeSelf)
            {
                return;
            }

            Show(false);
            gameObject.SetActive(false);
        }

        #region Callbacks from Http Request

        /// <summary>
        /// プロパティの取得が成功したときのエベントハンドラ
        /// 3DデータのURLから、コンテンツの表示を起動する。
        /// </summary>
        public void OnPostRespReceived(bool confirmDownload)
        {
            // A null json and a null url both fall into the error branch, because of the
            // null-conditional access.
            string url = property.json?.url;

            if (url != null)
            {
                SingletonMonoBehaviour<QRCodeReaderIF>.Instance.LaunchForDemo(url);

                // Terminate runs after the launch, hiding the overlay and deactivating this
                // object.
                Terminate();
            }
            else
            {
                //入力エラー
                String message = PROPERTY_READ_FAILED;
                CreateNotificationDialog(message, DialogIdentity.InvalidProperty);

                // Only the overlay is hidden, and the object stays active until the dialog is
                // confirmed.
                Show(false);
            }
        }

        /// <summary>
        /// プロパティ取得が開始されたときのイベントハンドラ
        /// </summary>
        public void OnPostStarted()
        {
        }

        /// <summary>
        /// プロパティ取得が中断されたときのイベントハンドラ
        /// </summary>
        public void OnPostCanceled()
        {
        }

        /// <summary>
        /// プロパティ取得に失敗したときのイベントハンドラ
        /// </summary>
        public void OnPostFailed(string status, string message)
        {
            // A non-empty message from ContentProperty is shown as it is. Otherwise the generic
            // message gets the status appended; for example, status 500 yields that message
            // followed by [500].
            if (message != string.Empty)
            {
                CreateNotificationDialog(message, DialogIdentity.InvalidProperty);
            }
            else
            {
                //通信エラー
                String com_message = PROPERTY_READ_FAILED + "[" + status + "]";

                CreateNotificationDialog(com_message, DialogIdentity.InvalidProperty);
            }

            Show(false);
        }

        #endregion

        private void CreateNotificationDialog(string message, DialogIdentity id)
        {
            // The prefab is cached in a static field, so it is loaded once and shared by every
            // LoadingWindow instance.
            if (prefab == null)
            {
                prefab = Resources.Load<GameObject>("Prefabs/CommonDialog");
            }

            // Each call instantiates a new dialog and overwrites the field, so CloseDialog can
            // reach only the most recent one.
            dialog = Instantiate(prefab);

            dialog.name = DIALOG_NAME;

            var dialogComponent = dialog.GetComponent<CommonDialog>();
            // A notification dialog with only a positive action; the id cast from DialogIdentity
            // is handed back to OnNotificationPositiveAction.
            dialogComponent.Initialize(
                DIALOG_TITLE,
                message,
                CommonDialog.DialogType.Notification,
                (int)id,
                new CommonDialog.PositiveAction(OnNotificationPositiveAction),
                null);
            dialogComponent.Open();
        }

        public void OnNotificationPositiveAction(int id)
        {
            // Every dialog id takes the same path: close the dialog, hide this window, return to
            // the QR reader with false, then clear the stored deep link last.
            CloseDialog();
            Terminate();
            SingletonMonoBehaviour<QRCodeReaderIF>.Instance.Launch(false);

            //処理終了後にクリアする
            SingletonMonoBehaviour<DeepLinkProvider>.Instance.ClearDeepLink();
        }

        /// <summary>
        /// 通知ダイアログを破棄する
        /// </summary>
        private void CloseDialog()
        {
            // Returning early makes CloseDialog harmless when no dialog is open or it was already
            // closed.
            if (dialog == null)
            {
                return;
            }

            // The dialog's own Close runs before the GameObject is destroyed, and nulling the
            // field lets the guard above catch a second call.
            dialog.GetComponent<CommonDialog>().Close();

            Destroy(dialog);
            dialog = null;
        }
    }
}
