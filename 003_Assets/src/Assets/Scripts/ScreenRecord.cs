/*
 * Captures the combined view of recordCamera and backgroundCamera at screen size, hands it to the
 * image gallery writer and reports the result in a notification dialog. OnRecordButton renders the
 * cameras into a render texture, copies that into a Texture2D and passes OnImageSaved as the
 * callback. OnImageSaved shows a success dialog for "saved", only logs "canceled", and otherwise
 * shows a failure dialog and logs the message. OnPermissionGranted writes pendingTexture under a
 * fixed file name when the result is "granted", then closes the loading screen and releases the
 * texture.
 */
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Platform.Media;
using Assets.Scripts.Core.UIComponent;
using DebugWindow;
using System;
using UnityEngine;

namespace Assets.Scripts
{
    public class ScreenRecord : MonoBehaviour
    {
        private enum DialogIdentity
        {
            ImageSavingSucceeded,
            ImageSavingFailed
        }
        /// <summary>
        /// Loaded from Resources on the first dialog and, being static, shared by all instances.
        /// </summary>
        private static GameObject prefab = null;
        /// <summary>
        /// The open dialog, cleared by CloseDialog.
        /// </summary>
        private GameObject dialog;
        private static readonly string DIALOG_NAME = "Screen Capture Dialog";
        private static readonly string DIALOG_TITLE = "画像登録";
        private static readonly string IMAGE_SAVED = "画像を保存しました";
        private static readonly string IMAGE_SAVE_FAILED = "画像を保存できませんでした\n\n[設定] > [A's 3D Player] > [写真]を\n確認してください";

        public Camera recordCamera;
        public Camera backgroundCamera;

        /// <summary>
        /// Texture awaiting a permission result; OnPermissionGranted returns at once while it is
        /// null.
        /// </summary>
        private Texture2D pendingTexture;

        public void OnRecordButton()
        {
            RenderTexture renderTexture = CameraExtensions.CreateCameraViewTexture(recordCamera, backgroundCamera, Screen.width, Screen.height);

            Texture2D resultTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
            // ReadPixels reads from the active render texture, so this assignment has to come
            // first.
            RenderTexture.active = renderTexture;

            // Copies the whole render texture to the texture's origin; Apply then uploads the
            // pixels.
            resultTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
            resultTexture.Apply();

            // Unlike the call in OnPermissionGranted, this call passes no method name or file name
            // and takes its result through the OnImageSaved delegate.
            ImageWriter.WriteImageToGarelly(
                resultTexture, HierarchyUtil.GetHierarchyPath(this.transform),
                null,
                null,
                ImageType.SCREEN_CAPTURE,
                new Action<string>(OnImageSaved)
                );

            UnityEngine.Object.Destroy(renderTexture);
            renderTexture = null;
            UnityEngine.Object.Destroy(resultTexture);
        }

        public void OnPermissionGranted(string result)
        {
            Logging.Debug("OnPermissionGranted has been called.");
            if (pendingTexture == null)
            {
                return;
            }
            Logging.Debug("OnPermissionGranted : " + result);

            // Any other result skips saving, but the loading screen is still closed and the
            // texture released.
            if (result.Equals("granted"))
            {
                Logging.Debug("START ImageWriter.WriteImageToGarelly.");
                // Names OnImageSavedWithoutMessage, which only logs the result, so no dialog is
                // shown for this save.
                ImageWriter.WriteImageToGarelly(
                    pendingTexture,
                    HierarchyUtil.GetHierarchyPath(transform),
                    "OnImageSavedWithoutMessage",
                    "capture.png",
                    ImageType.SCREEN_CAPTURE,
                    null);
                Logging.Debug("END ImageWriter.WriteImageToGarelly.");
            }

            SingletonMonoBehaviour<LoadingScreen>.Instance.Close();

            UnityEngine.Object.Destroy(pendingTexture);
            pendingTexture = null;
        }

        public void OnImageSaved(string message)
        {
            // Only the exact strings "saved" and "canceled" are treated specially; every other
            // message counts as a failure.
            if (message == "saved")
            {
                CreateNotificationDialog(IMAGE_SAVED, DialogIdentity.ImageSavingSucceeded);
            }
            else if (message == "canceled")
            {
                Logging.Debug("Image saving has been canceled.");
            }
            else
            {
                CreateNotificationDialog(IMAGE_SAVE_FAILED, DialogIdentity.ImageSavingFailed);
                Logging.Error(message);
            }
        }

        public void OnImageSavedWithoutMessage(string message)
        {
            Logging.Debug("Result : " + message);
        }

        private void CreateNotificationDialog(string message, DialogIdentity id)
        {
            if (prefab == null)
            {
                prefab = Resources.Load<GameObject>("Prefabs/CommonDialog");
            }
            dialog = UnityEngine.Object.Instantiate(prefab);
            dialog.name = DIALOG_NAME;

            CommonDialog commonDialog = dialog.GetComponent<CommonDialog>();
            // Both callbacks are registered, but only the positive one closes the dialog.
            commonDialog.Initialize(DIALOG_TITLE, message, CommonDialog.DialogType.Notification, (int)id,
                OnPositiveAction,
                OnNegativeAction);
            commonDialog.Open();
        }

        public void OnPositiveAction(int id)
        {
            CloseDialog();
        }

        /// <summary>
        /// Leaves the dialog open.
        /// </summary>
        public void OnNegativeAction(int id)
        {
        }

        private void CloseDialog()
        {
            // A call with no dialog open returns without doing anything.
            if (dialog == null)
            {
                return;
            }

            dialog.GetComponent<CommonDialog>().Close();
            Destroy(dialog);
            dialog = null;
        }
    }
}
