/*
 * A section-view button that highlights itself with selectedColor while DanmenModeManager's mode
 * equals its own serialized mode, and otherwise restores the image's starting color. UpdateActive,
 * called by DanmenModeOperation when its group is shown, decides visibility: direction buttons
 * always show, while floor buttons F1 to F4 show only when CurrentSelfPosition has a segment for
 * that floor, and that segment also chooses the label. Clicking sets the mode, moves the camera
 * and shows the current label in a popup.
 */
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Danmen
{
    /// <summary>
    /// 断面図のボタン
    /// </summary>
    public class DanmenToolButton : MonoBehaviour, IDanmenToolButton
    {
        /// <summary>
        /// 選択時の色
        /// </summary>
        [SerializeField]
        private Color selectedColor = Color.white;

        /// <summary>
        /// ボタンの名前
        /// </summary>
        [SerializeField]
        private string buttonName;

        /// <summary>
        /// モード
        /// </summary>
        [SerializeField]
        private DanmenMode mode = DanmenMode.None;

        /// <summary>
        /// ボタン
        /// </summary>
        private Button button;
        /// <summary>
        /// 画像
        /// </summary>
        private Image image;
        /// <summary>
        /// 初期の色
        /// </summary>
        private Color orgColor;
        /// <summary>
        /// ボタンの文字コンポーネント
        /// </summary>
        private Text buttonText;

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
        /// ボタンの文字列取得と設定
        /// </summary>
        public string ButtonName
        {
            get
            {
                return buttonText.text;
            }

            private set
            {
                buttonText.text = value;
            }
        }

        /// <summary>
        /// インスタンスの生成時
        /// </summary>
        private void Awake()
        {
            button = GetComponent<Button>();
            image = GetComponent<Image>();
            orgColor = image.color;
            // Cached child Text backing ButtonName, which DanmenPosText reads to fill its position
            // label.
            buttonText = GetComponentInChildren<Text>();
        }

        /// <summary>
        /// オブジェクトの有効時
        /// </summary>
        private void OnEnable()
        {
            DanmenModeManager.OnSetMode += OnSetMode;
            // Applies the current mode right away, because the event covers only later changes;
            // the old mode passed is None.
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
            // Example: with mode Left set, the Left button turns selectedColor and the buttons
            // with other modes revert to orgColor.
            if (mode_new == mode)
            {
                image.color = selectedColor;
            }
            else
            {
                image.color = orgColor;
            }
        }

        /// <summary>
        /// アクティブの更新
        /// </summary>
        public void UpdateActive()
        {
            // Deactivating runs OnDisable and drops the OnSetMode subscription; reactivating
            // resubscribes and resyncs the color through OnEnable.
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
                    {
                        // 座標は任意、1階の座標が含まれた部分が無ければボタンを非表示にする
                        var floorSegmensF1 = CurrentSelfPosition.FloorSegments.Where(i => i.floor == 1);

                        // Only existence matters here; the first segment found decides the label.
                        if (floorSegmensF1.Count() > 0)
                        {
                            // Only the first floor-1 segment is used for naming; others on the
                            // same floor are ignored.
                            UpdateButtonName(floorSegmensF1.ElementAt(0));
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                case DanmenMode.F2:
                    {
                        // 座標は任意、2階の座標が含まれた部分が無ければボタンを非表示にする
                        var floorSegmensF2 = CurrentSelfPosition.FloorSegments.Where(i => i.floor == 2);

                        if (floorSegmensF2.Count() > 0)
                        {
                            UpdateButtonName(floorSegmensF2.ElementAt(0));
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                // Floors 2 to 4 repeat the F1 logic with their own floor number; e.g. segments on
                // floors 1 and 3 show F1 and F3 but hide F2 and F4.
                case DanmenMode.F3:
                    {
                        // 座標は任意、3階の座標が含まれた部分があれば、ボタンを表示にする
                        var floorSegmensF3 = CurrentSelfPosition.FloorSegments.Where(i => i.floor == 3);

                        if (floorSegmensF3.Count() > 0)
                        {
                            UpdateButtonName(floorSegmensF3.ElementAt(0));
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                case DanmenMode.F4:
                    {
                        // 座標は任意、4階の座標が含まれた部分があれば、ボタンを表示にする
                        var floorSegmensF4 = CurrentSelfPosition.FloorSegments.Where(i => i.floor == 4);

                        if (floorSegmensF4.Count() > 0)
                        {
                            UpdateButtonName(floorSegmensF4.ElementAt(0));
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }

                // View-direction buttons do not depend on floor data.
                case DanmenMode.Forward:
                case DanmenMode.Back:
                case DanmenMode.Left:
                case DanmenMode.Right:
                    {
                        return true;
                    }

                // None and any other mode keep the button hidden.
                default: return false;
            }
        }

        /// <summary>
        /// ボタンの表示名の更新
        /// </summary>
        /// <param name="floorSegment">対象とする範囲コンポーネント</param>
        public void UpdateButtonName(CurrentSelfPosition.FloorSegment floorSegment)
        {
            // The label is set from scratch each call, so a segment without the flag brings back
            // buttonName after 小屋裏 was shown.
            if (floorSegment.koyaura)
            {
                this.GetComponentInChildren<Text>().text = "小屋裏";
            }
            else
            {
                GetComponentInChildren<Text>().text = buttonName;
            }
        }

        /// <summary>
        /// ボタンのクリック時
        /// </summary>
        public void OnClick()
        {
            // The popup reads the label at click time, so it shows 小屋裏 when that relabel is in
            // place.
            DanmenModeManager.Instance.SetMode(mode);
            DanmenModeManager.Instance.MoveCamera(mode);
            SingletonMonoBehaviour<MessagePopup>.Instance.Play(GetComponentInChildren<Text>().text, 1f);
        }
    }
}
