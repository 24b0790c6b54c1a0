/*
 * Lets the user pick a High, Medium or Low quality level once. Each choice sets the level through
 * QualityManager, runs the callback given to Open and then destroys the dialog. Open places the
 * dialog at the popup background's sibling index and registers it with PopupBackground; Close
 * undoes that registration before destroying it.
 */
using Assets.Scripts.Core.UIComponent;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Quality;
using UnityEngine;

namespace Assets.Scripts.Core.UIComponent
{
    public class QualityDialog: MonoBehaviour
    {
        public delegate void OnSelected();

        private OnSelected onSelected;

        public void Open(OnSelected callback)
        {
            var siblingIndex = PopupBackground.Instance.gameObject.transform.GetSiblingIndex();
            gameObject.transform.SetSiblingIndex(siblingIndex);
            gameObject.SetActive(true);
            PopupBackground.Instance.Set(this);
            onSelected = callback;
        }

        private void Close()
        {
            PopupBackground.Instance.Unset(this);
            Destroy(gameObject);
        }

        public void OnSelectHigh()
        {
            QualityManager.SetQuality(QualityManager.QualityType.High);
            // The callback runs after the quality is set, so it already sees the new level; a null
            // callback is skipped.
            onSelected?.Invoke();
            Close();
        }

        public void OnSelectMedium()
        {
            QualityManager.SetQuality(QualityManager.QualityType.Medium);
            onSelected?.Invoke();
            Close();
        }

        public void OnSelectLow()
        {
            QualityManager.SetQuality(QualityManager.QualityType.Low);
            onSelected?.Invoke();
            Close();
        }
    }
}
