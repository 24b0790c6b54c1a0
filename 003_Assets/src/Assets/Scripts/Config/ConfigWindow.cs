/*
 * Singleton settings panel whose sliders act as on/off switches for runtime features such as scene
 * light, ambient occlusion, gyro, joypad and photo-wall background. Slider callbacks push each
 * change to its feature, and LateUpdate pulls most feature states back into the sliders every
 * frame, while the light slider follows a SceneLightManager event. Start stacks the active menu
 * items and grows the panel to fit. Visibility changes go through SetWindowVisible, which notifies
 * the popup background and OnSetWindowVisible listeners.
 */
namespace Assets.Scripts.Config {
  using Assets.Scripts.Core;
  using Assets.Scripts.Core.Utils;
  using Assets.Scripts.Lib;
  using Assets.Scripts.OptionalController;
  using Assets.Scripts.PhotoWall;
  using System;
  using System.Collections.Generic;
  using UnityEngine;
  using UnityEngine.UI;

  public sealed class ConfigWindow : SingletonMonoBehaviour<ConfigWindow>, System.IDisposable {
    [SerializeField]
    private List<GameObject> menuItems;
    [SerializeField]
    private Text lightSliderText;
    [SerializeField]
    private SliderEx lightSlider;
    [SerializeField]
    private Text ssaoSliderText;
    [SerializeField]
    private SliderEx ssaoSlider;
    [SerializeField]
    private SliderEx gyroSlider;
    [SerializeField]
    private SliderEx joypadSlider;
    [SerializeField]
    private Text joypadSyncedText;
    [SerializeField]
    private SliderEx joypadSyncedSlider;
    [SerializeField]
    private SliderEx autoFieldSlider;
    [SerializeField]
    private Text photoSliderText;
    [SerializeField]
    private SliderEx photoSlider;

    // 見た目に使用する定数値
    private static readonly Vector2 size = new Vector2(0, 35);
    /// <summary>
    /// Alpha for the fill and label of a disabled slider; enabled ones use 1.
    /// </summary>
    private const float ColA_Disable = 0.5f;

    // 外部から参照される静的変数
    public static event Action<bool> OnSetWindowVisible; // ConfigWindowの表示モードをセットした時の処理

    protected override void Awake(){
      base.Awake();
      // This handler is removed in Dispose.
      SceneLightManager.OnSwitch += this.OnSwitchSceneLight;
    }

    public void Dispose() {
        SceneLightManager.OnSwitch -= this.OnSwitchSceneLight;
    }

    void Start() {
      var rTrans = this.GetComponent<RectTransform>();
      var count = 0;

      foreach(var item in menuItems) {
        if(item.activeSelf) {
          // Each active item moves down 35 units per active item before it: with A, B inactive, C,
          // A stays and C moves 35; inactive items neither move nor count.
          item.GetComponent<RectTransform>().anchoredPosition -= size * (float)count;
          DebugWindow.Logging.Debug("Number : " + count.ToString());
          DebugWindow.Logging.Debug(item.GetComponent<RectTransform>().anchoredPosition.ToString());
          count++;
        }
      }
      // The panel grows by 35 per active item, 70 in that example.
      rTrans.sizeDelta += size * (float)count;
      UpdateJoypadSyncedEnable();
    }

    void LateUpdate( ) {
      // ランタイムの状態を反映.
      this.ssaoSlider.value    = EffectManager.AmbientOcclusionPermission ? 1: 0;
      this.gyroSlider.value    = GyroSencor.Instance.isEnable ? 1: 0;
      this.joypadSlider.value  = JoyStickSwitch.Instance.isEnable ? 1: 0;
      this.joypadSyncedSlider.value  = JoyStickSwitch.Instance.showOnlyToolHideMode ? 1: 0;
      this.autoFieldSlider.value = BaseField.Instance.isEnable ? 1: 0; 
      this.photoSlider.value   = PhotoWallOperation.Instance?.backgroundEnabled ?? false ? 1: 0;
    }

    private void OnSwitchSceneLight(bool flag) {
      this.lightSlider.value = flag ? 1: 0;
    }

    public void DisabledLightSlider() {
      this.lightSlider.interactable = false;
      this.lightSlider.SetFillColorA(ColA_Disable);
      this.lightSliderText.SetColorA(ColA_Disable);
    }

    public void EnabledLightSlider() {
      this.lightSlider.interactable = true;
      this.lightSlider.SetFillColorA(1);
      this.lightSliderText.SetColorA(1);
    }

    public void DisabledSSAOSlider() {
      this.ssaoSlider.interactable = false;
      this.ssaoSlider.SetFillColorA(ColA_Disable);
      this.ssaoSliderText.SetColorA(ColA_Disable);
    }

    public void EnabledSSAOSlider() {
      this.ssaoSlider.interactable = true;
      this.ssaoSlider.SetFillColorA(1);
      this.ssaoSliderText.SetColorA(1);
    }

    public void OnSceneLightSliderValueChanged(float val) {
      // Callbacks treat any value for which IsZero is false as on.
      SceneLightManager.Instance.SwitchOnOff(!val.IsZero());
    }

    public void OnSSAOSliderValueChanged( float val ) {
      EffectManager.PermitAmbientOcclusion( !val.IsZero( ) );
    }

    public void OnGyroSliderValueChanged(float val) {
      GyroSencor.Instance.StatusChange(!val.IsZero());
    }

    public void OnJoypadSliderValueChanged(float val) {
      JoyStickSwitch.Instance.StatusChange(!val.IsZero());
      // The sync slider is interactable only while the joypad is on, so its look is refreshed
      // after each joypad change and once in Start.
      UpdateJoypadSyncedEnable();
    }

    private void UpdateJoypadSyncedEnable() {
      var enable = JoyStickSwitch.Instance.isEnable;
      var a = enable ? 1.0f : ColA_Disable;
      this.joypadSyncedSlider.interactable = enable;
      this.joypadSyncedSlider.SetFillColorA(a);
      this.joypadSyncedText.SetColorA(a);
    }

    public void OnJoypadSyncedSliderValueChanged(float val) {
      JoyStickSwitch.Instance.SetShowOnlyToolHideMode(!val.IsZero());
    }

    public void OnAutoFieldSliderValueChanged(float val) {
      BaseField.Instance.StatusChange(!val.IsZero());
    }

    public void EnabledPhotoSlider() {
      this.photoSlider.interactable = true;
      this.photoSlider.SetFillColorA(1);
      this.photoSliderText.SetColorA(1);
    }

    public void DisabledPhotoSlider() {
      DebugWindow.Logging.Warning("背景表示が無効化されました");
      this.photoSlider.interactable = false;
      this.photoSlider.SetFillColorA(ColA_Disable);
      this.photoSliderText.SetColorA(ColA_Disable);
    }

    public void OnPhotoSliderValueChanged(float val) {
      PhotoWallOperation.Instance.StatusChange(!val.IsZero());
    }

    public void OnClearButtonClicked() {
    }

    /// <summary>
    /// True only when the window and all its parents are active; IsOpened checks only the window's
    /// own flag.
    /// </summary>
    public bool IsWindowVisible {
      get { return gameObject.activeInHierarchy; }
    }

    public void SetWindowVisible(bool flag) {
      if(this.gameObject.activeSelf == flag) 
      {
        return; // nochange
      }
      var lastState = this.IsWindowVisible;
      this.gameObject.SetActive(flag);
      var newState = this.IsWindowVisible;
      // With an inactive parent, toggling the own flag may not change hierarchy visibility, so the
      // popup background and listeners hear only of real flips.
      if(newState != lastState)
      {
        PopupBackground.Instance.SetUnset(this, newState);
        OnSetWindowVisible?.Invoke(newState);
      }
    }

    public bool IsOpened( ) {
      return this.gameObject.activeSelf;
    }

    public void ReverseWindowVisible( ) {
      // If the window is active under an inactive parent it reads as hidden, so this asks to show
      // it and SetWindowVisible returns with no change.
      this.SetWindowVisible(!this.IsWindowVisible);
    }
  }
}
