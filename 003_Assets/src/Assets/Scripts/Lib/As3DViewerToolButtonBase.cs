/*
 * Drives a button's look through the hue, saturation, brightness and alpha values on its Image
 * material, and raises a C# event for each visual state. Awake snapshots the material's own values
 * as the default, then swaps in a private copy so later writes touch only this button. Each state
 * handler writes its parameter set to that copy before raising its event. The active flag decides
 * whether the normal state uses the active set or the default, and releasing the pointer returns
 * the button to that normal state.
 */
using Assets.Scripts.Lib.Shader;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Lib
{
    /// <summary>
    /// 操作パネルのボタン処理の基礎
    /// </summary>
    public class As3DViewerToolButtonBase : MonoBehaviour, IPointerUpHandler
    {
        [SerializeField]
        private HSBShiftUnlitTransparentParameter _ButtonActiveParam;
        [SerializeField]
        private HSBShiftUnlitTransparentParameter _ButtonHighlightedParam;
        [SerializeField]
        private HSBShiftUnlitTransparentParameter _ButtonPressedParam;

        private bool _IsButtonActive;

        public event EventHandler ButtonNormal;
        public event EventHandler ButtonHighlighted;
        public event EventHandler ButtonPressed;
        public event EventHandler ButtonUnpressed;
        public event EventHandler ButtonSelected;
        public event EventHandler ButtonDisabled;

        /// <summary>
        /// 有効状態のパラメータ
        /// </summary>
        [SerializeField]
        public HSBShiftUnlitTransparentParameter ButtonActiveParam
        {
            get
            {
                // A serialized set whose IsActive is false falls back to the default captured from
                // the material, so unset states show the button's original look. The highlighted
                // and pressed properties below follow the same rule.
                return _ButtonActiveParam.IsActive ? _ButtonActiveParam : ButtonDefaultParam;
            }
        }

        /// <summary>
        /// ハイライト状態のパラメータ
        /// </summary>
        [SerializeField]
        public HSBShiftUnlitTransparentParameter ButtonHighlightedParam
        {
            get
            {
                return _ButtonHighlightedParam.IsActive ? _ButtonHighlightedParam : ButtonDefaultParam;
            }
        }

        /// <summary>
        /// 押下状態のパラメータ
        /// </summary>
        [SerializeField]
        public HSBShiftUnlitTransparentParameter ButtonPressedParam
        {
            get
            {
                return _ButtonPressedParam.IsActive ? _ButtonPressedParam : ButtonDefaultParam;
            }
        }

        /// <summary>
        /// デフォルトの（ハイライト・押下がないときの）ボタンパラメータ
        /// </summary>
        public HSBShiftUnlitTransparentParameter ButtonDefaultParam { get; private set; }

        /// <summary>
        /// 通常状態パラメータ
        /// </summary>
        public HSBShiftUnlitTransparentParameter ButtonNormalParam
        {
            get
            {
                // Active buttons use the active set, which may itself be the default. Inactive
                // buttons always use the default.
                return IsButtonActive ? ButtonActiveParam : ButtonDefaultParam;
            }
        }

        /// <summary>
        /// ボタンが有効状態かを取得
        /// </summary>
        public bool IsButtonActive
        {
            get
            {
                return _IsButtonActive;
            }
        }

        /// <summary>
        /// ボタンの有効状態を設定
        /// </summary>
        /// <param name="val">有効状態</param>
        public void SetButtonActive(bool val)
        {
            // Repeated calls with the same value are ignored. A real change is shown at once by
            // reapplying the normal set.
            if (_IsButtonActive == val) return;
            _IsButtonActive = val;
            ButtonNormalParam.SetTo(ButtonMaterial);
        }

        /// <summary>
        /// ボタンのマテリアル
        /// </summary>
        private Material ButtonMaterial
        {
            // The Image is looked up on every access, so the GameObject must carry an Image or
            // each use throws.
            get { return GetComponent<Image>().material; }
            set { GetComponent<Image>().material = value; }
        }

        /// <summary>
        /// ボタンのマテリアルのクローンを作る
        /// </summary>
        private void CloneButtonMaterial()
        {
            // Assigning the copy back means every later SetTo call edits this button's own
            // material rather than the shared one.
            ButtonMaterial = Instantiate<Material>(ButtonMaterial);
        }

        /// <summary>
        /// ボタン名を設定／取得
        /// </summary>
        public string ButtonName
        {
            get
            {
                return buttonText.text;
            }
            set
            {
                buttonText.text = value;
            }
        }

        private Text buttonText;

        void Awake()
        {
            // The default is read before the copy replaces the material, though the copy starts
            // with the same values. If the shader lacks any of the four properties, the default is
            // Empty and every fallback write does nothing.
            ButtonDefaultParam = HSBShiftUnlitTransparentParameter.CreateFrom(ButtonMaterial);
            buttonText = GetComponentInChildren<Text>();
            CloneButtonMaterial();
        }

        /// <summary>
        /// 通常状態処理
        /// </summary>
        public void OnButtonNormal() {
            // Events are raised after the material update, so handlers already see the new look.
            ButtonNormalParam.SetTo(ButtonMaterial);
            if (ButtonNormal != null) ButtonNormal(this, EventArgs.Empty);
        }

        /// <summary>
        /// ハイライト状態処理
        /// </summary>
        public void OnButtonHighlighted()
        {
            ButtonHighlightedParam.SetTo(ButtonMaterial);
            if (ButtonHighlighted != null) ButtonHighlighted(this, EventArgs.Empty);
        }

        /// <summary>
        /// 押下状態処理
        /// </summary>
        public void OnButtonPressed() {
            ButtonPressedParam.SetTo(ButtonMaterial);
            if (ButtonPressed != null) ButtonPressed(this, EventArgs.Empty);
        }

        /// <summary>
        /// 選択状態処理
        /// </summary>
        public void OnButtonSelected()
        {
            if (ButtonSelected != null) ButtonSelected(this, EventArgs.Empty);
        }

        /// <summary>
        /// 無効状態処理
        /// </summary>
        public void OnButtonDisabled()
        {
            if (ButtonDisabled != null) ButtonDisabled(this, EventArgs.Empty);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Releasing the pointer restores the normal set, whichever state was showing before.
            ButtonNormalParam.SetTo(ButtonMaterial);
            if (ButtonUnpressed != null) ButtonUnpressed(this, EventArgs.Empty);
        }
    }
}
