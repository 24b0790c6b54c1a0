/*
 * Asks the user to confirm a background reset through a shared confirmation dialog and, on
 * confirmation, tells the ImageRestting singleton to reset the image. A click goes to
 * OnPhotoEditReset, which builds the dialog from a prefab. Both of the dialog's callbacks close
 * and destroy it, and only the positive one triggers the reset.
 */
using Assets.Scripts.Core.UIComponent;
using Assets.Scripts.Core.Utils;
using DebugWindow;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts
{
    public class BackgroundEditReset : MonoBehaviour
    {
        private enum DialogIdentity
        {
            PhotoEditReset,
        }
        /// <summary>
        /// Loaded from Resources on first use and, being static, shared by every instance of this
        /// component, so later dialogs reuse the same prefab.
        /// </summary>
        private static GameObject prefab = null;
        /// <summary>
        /// Holds the open dialog until CloseDialog destroys it and sets it back to null.
        /// </summary>
        private GameObject dialog;

        private static readonly string DIALOG_NAME = "Photo Edit Reset";
        private static readonly string DIALOG_TITLE = "初期位置に戻す";
        private static readonly string PHOTO_EDIT_RESET = "背景を最初の状態に戻しますか？";

        public void OnClick()
        {
            OnPhotoEditReset();
        }

        public void OnPhotoEditReset()
        {
            CreateNotificationDialog(PHOTO_EDIT_RESET, DialogIdentity.PhotoEditReset);
            Logging.Error("Photo Edit Reset");
        }

        private void CreateNotificationDialog(string message, DialogIdentity id)
        {
            if (prefab == null)
            {
                prefab = Resources.Load<GameObject>("Prefabs/CommonDialog");
            }
            dialog = Object.Instantiate(prefab);
            dialog.name = DIALOG_NAME;

            CommonDialog commonDialog = dialog.GetComponent<CommonDialog>();
            // The enum value travels as an int id and is handed back to the callbacks, which
            // ignore it here.
            commonDialog.Initialize(DIALOG_TITLE, message, CommonDialog.DialogType.Confirmation, (int)id,
                OnPositiveAction,
                OnNegativeAction);
            commonDialog.Open();
        }

        public void OnPositiveAction(int id)
        {
            // The dialog is closed and destroyed before the reset is requested.
            CloseDialog();
            SingletonMonoBehaviour<ImageRestting>.Instance.ImageReset();
        }

        public void OnNegativeAction(int id)
        {
            CloseDialog();
        }

        private void CloseDialog()
        {
            // A second call, or a call with no dialog open, returns without doing anything.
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
