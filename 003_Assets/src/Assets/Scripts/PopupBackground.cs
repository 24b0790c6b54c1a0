/*
 * Shows a background Image behind popups while at least one owner is registered. For each owner,
 * the sorting order of its Canvas minus one is stored, and the background's canvas takes the
 * highest stored value so it sits just below the top popup. While the background is shown, the
 * joystick is locked under FuncKey.PopupBackground; it is unlocked when the last owner leaves.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts;
using DebugWindow;
using System.Linq;
using Assets.Scripts.OptionalController;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Core;

namespace Assets.Scripts
{
    public class PopupBackground : SingletonMonoBehaviour<PopupBackground>
    {
        /// <summary>
        /// Maps each owner to the sort order one below its own canvas.
        /// </summary>
        Dictionary<Object, int> sortOrderDic = new Dictionary<Object, int>();

        public bool IsShow { get => GetComponent<Image>().enabled; }

        public void SetUnset(Object owner, bool val)
        {
            if (val)
            {
                Set(owner);
            }
            else
            {
                Unset(owner);
            }
        }

        public void Set(Object owner)
        {
            var c = GetParentCanvas(owner);
            if (c == null)
            {
                return;
            }
            // Dictionary.Add throws if the same owner is Set twice without an Unset in between.
            sortOrderDic.Add(owner, c.sortingOrder - 1);
            UpdateShow();
        }

        public void Unset(Object owner)
        {
            // Removing an owner that is not present does nothing; visibility is still recomputed.
            sortOrderDic.Remove(owner);
            UpdateShow();
        }

        /// <summary>
        /// Handles a Component or a GameObject; any other Object gives null, which Set ignores.
        /// </summary>
        Canvas GetParentCanvas(Object obj)
        {
            var comp = obj as Component;
            if (comp != null)
            {
                return comp.GetComponentInParent<Canvas>();
            }
            var trans = obj as GameObject;
            if (trans != null)
            {
                return trans.GetComponentInParent<Canvas>();
            }
            return null;
        }

        void UpdateShow()
        {
            var show = sortOrderDic.Count != 0;
            GetComponent<Image>().enabled = show;
            if (show)
            {
                // Example: owners on canvases ordered 10 and 20 store 9 and 19, so the background
                // canvas gets 19.
                GetComponentInParent<Canvas>().sortingOrder = sortOrderDic.Max(i => i.Value);
                JoyStickSwitch.Instance.Lock(FuncKey.PopupBackground);
            }
            else
            {
                JoyStickSwitch.Instance.Unlock(FuncKey.PopupBackground);
            }
        }
    }
}
