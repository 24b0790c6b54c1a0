/*
 * Shows a notification dialog built from the CommonDialog prefab when a photo fails to load, and
 * destroys it when its positive action fires. The prefab is loaded from Resources on first use and
 * cached in a static field shared by every instance. Each instance tracks only its own open
 * dialog.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.UIComponent;
using UnityEngine;

namespace Assets.Scripts.PhotoWall
{
    public class PhotoLoadDialog : MonoBehaviour
    {
        private enum DialogIdentity
        {
            PhotoLoadFailed,
        }

        private static readonly string DIALOG_NAME = "Photo Load Dialog";
        private static readonly string DIALOG_TITLE_ERROR = "背景読込";
        private static readonly string PHOTO_LOAD_FAILED = "画像を読み込めませんでした。";

        private static GameObject prefab;
        private GameObject dialog;
        

        public void OnPhotoLoadFailed()
        {
            CreateNotificationDialog(PHOTO_LOAD_FAILED, DialogIdentity.PhotoLoadFailed);
        }

        private void CreateNotificationDialog(string message, DialogIdentity id)
        {
            if (prefab == null)
            {
                prefab = Resources.Load<GameObject>("Prefabs/CommonDialog");
            }
            dialog = Instantiate(prefab);
            dialog.name = DIALOG_NAME;

            var com = dialog.GetComponent<CommonDialog>();
            // The enum value travels as the dialog's int id and comes back in OnPositiveAction; no
            // negative callback is passed.
            com.Initialize(DIALOG_TITLE_ERROR, message, CommonDialog.DialogType.Notification, (int)id, OnPositiveAction, null);
            com.Open();
        }

        public void OnPositiveAction(int id)
        {
            CloseDialog();
        }

        public void OnNegativeAction(int id)
        {
        }

        private void CloseDialog()
        {
            // Guards repeated closes: the reference is cleared after Destroy, so a second call
            // does nothing.
            if (dialog == null) { return; }
            dialog.GetComponent<CommonDialog>().Close();
            Destroy(dialog);
            dialog = null;
        }
    }
}
