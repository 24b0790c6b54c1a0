/*
 * Drives one section-view tool button whose look comes from a shared As3DViewerToolButtonBase.
 * While enabled it listens to DanmenModeManager.OnSetMode and marks itself active when the new
 * mode equals its serialized mode. UpdateActive, called from outside, shows or hides the whole
 * object: floor modes F1 to F4 appear only when CurrentSelfPosition has a matching floor segment,
 * and that segment may also change the label. Clicking sets the manager's mode, moves the camera
 * and pops up the button's current text.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Lib;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Danmen
{
    /// <summary>
    /// 断面図のボタン
    /// </summary>
    public sealed class As3DViewerDanmenToolButton : MonoBehaviour, IDanmenToolButton
    {
        /// <summary>
        /// モード
        /// </summary>
        [SerializeField]
        private DanmenMode mode = DanmenMode.None;

        /// <summary>
        /// Holds the visual button; ButtonName and the active state are forwarded to it without a
        /// null check, so it must be assigned in the inspector.
        /// </summary>
        [SerializeField]
        private As3DViewerToolButtonBase toolButtonBase = null;

        /// <summary>
        /// ボタンの初期の表示名
        /// </summary>
        private string buttonDefaultName;

        /// <summary>
        /// モード
        /// </summary>
        public DanmenMode Mode
        {
            get
            {
                return mode;
            }
        }

        /// <summary>
        /// 引数の階数指定モードに対応した通常のモードを返す
        /// </summary>
        /// <param name="floor">階数</param>
        /// <returns>モード</returns>
        private static DanmenMode FloorToMode(int floor)
        {
            // Floors other than 1 to 4 fall through to None, so segments on such floors never
            // match a floor button.
            var res = DanmenMode.None;

            switch (floor)
            {
                case 1: res = DanmenMode.F1; break;
                case 2: res = DanmenMode.F2; break;
                case 3: res = DanmenMode.F3; break;
                case 4: res = DanmenMode.F4; break;
            }

            return res;
        }

        /// <summary>
        /// ボタンの文字列取得と設定
        /// </summary>
        public string ButtonName
        {
            get
            {
                return toolButtonBase.ButtonName;
            }

            private set
            {
                toolButtonBase.ButtonName = value;
            }
        }

        /// <summary>
        /// オブジェクトの有効時
        /// </summary>
        private void OnEnable()
        {
            DanmenModeManager.OnSetMode += OnSetMode;
            // Syncs with the mode already set, since the subscription only catches later changes;
            // None is passed as the old mode.
            OnSetMode(DanmenModeManager.Instance.Mode, DanmenMode.None);
        }

        /// <summary>
        /// オブジェクトの無効化時
        /// </summary>
        private void OnDisable()
        {
            DanmenModeManager.OnSetMode -= OnSetMode;
        }

        /// <summary>
        /// 断面表示部の視点モードの設定時
        /// </summary>
        /// <param name="mode_new">新しいモード</param>
        /// <param name="mode_old">古いモード</param>
        private void OnSetMode(DanmenMode mode_new, DanmenMode mode_old)
        {
            toolButtonBase.SetButtonActive(mode_new == mode);
        }

        private void UpdateButtonName(CurrentSelfPosition.FloorSegment floorSegment)
        {
            // The label is captured once, on the first call, so after it has been replaced by 小屋裏
            // the original text can still be restored.
            if(buttonDefaultName == null)
            {
                buttonDefaultName = ButtonName;
            }

            ButtonName = floorSegment.koyaura ? "小屋裏" : buttonDefaultName;
        }

        /// <summary>
        /// アクティブの更新
        /// </summary>
        public void UpdateActive()
        {
            gameObject.SetActive(IsActive());
        }

        /// <summary>
        /// アクティブかの判定
        /// </summary>
        /// <returns>アクティブなら真、そうでないなら偽</returns>
        private bool IsActive()
        {
            switch (mode)
            {
                case DanmenMode.F1:
                case DanmenMode.F2:
                case DanmenMode.F3:
                case DanmenMode.F4:
                    {
                        // Example: mode F2 with segments on floors 1 and 2 picks the floor-2
                        // segment; with only floor 1, nothing matches and the button is hidden.
                        var floorSegment = CurrentSelfPosition.FloorSegments.FirstOrDefault(i => FloorToMode(i.floor) == mode);

                        if (floorSegment == null)
                        {
                            return false;
                        }

                        // Checking activity also relabels the button, so the label follows the
                        // segment's koyaura flag each time UpdateActive runs.
                        UpdateButtonName(floorSegment);
                        return true;
                    }

                // Direction modes do not depend on floor data and always stay visible.
                case DanmenMode.Forward:
                case DanmenMode.Back:
                case DanmenMode.Left:
                case DanmenMode.Right:
                    {
                        return true;
                    }

                default: return false;
            }
        }

        /// <summary>
        /// ボタンのクリック時
        /// </summary>
        public void OnClick()
        {
            // Mode is set before the camera move; the popup reads the child Text at click time, so
            // it shows 小屋裏 when that label is in place.
            DanmenModeManager.Instance.SetMode(mode);
            DanmenModeManager.Instance.MoveCamera(mode);
            SingletonMonoBehaviour<MessagePopup>.Instance.Play(GetComponentInChildren<Text>().text, 1f);
        }
    }
}
