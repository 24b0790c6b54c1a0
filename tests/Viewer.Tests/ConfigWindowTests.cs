/*
 * Drives the config window through its mode button and checks each setting's slider against the
 * manager that owns the setting. The window comes from a shared kit and is enabled only for this
 * test. The button is made here with a red selected colour so its tint can be told apart from the
 * white idle colour. Each slider is flipped and then restored inside the loop. The finally block
 * hides and disables the window and destroys the button even when an assertion fails, so later
 * tests in the Viewer collection start from the same state.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts;
using Assets.Scripts.Config;
using Assets.Scripts.Core;
using Assets.Scripts.Lib;
using Assets.Scripts.OptionalController;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class ConfigWindowTests
    {
        // The config button opens the window (popup background, button tint); each slider switches its setting and back;
        // the window shows a change made elsewhere on the next frame; the button closes it.
        [Fact]
        public void ButtonOpensWindowSlidersSwitchAndWindowFollows()
        {
            var cw = SmallToolsKit.Config();
            var button = Make<ConfigModeButton>("ConfigModeButton", b => Set(b, "selectedColor", Color.red), typeof(Button), typeof(Image));
            // Reads the popup background's private registry of open popups, so the test can see
            // the window enter it on open and leave it on close.
            var popups = (Dictionary<UnityEngine.Object, int>)Get(PopupBackground.Instance, "sortOrderDic");
            // The sliders are private fields of the window, looked up by name on each call.
            SliderEx S(string f) => (SliderEx)Get(cw, f);
            cw.enabled = true;
            try
            {
                button.OnClick();
                Assert.True(cw.IsOpened());
                Assert.True(popups.ContainsKey(cw) && PopupBackground.Instance.IsShow);
                Assert.Equal(Color.red, button.GetComponent<Image>().color);
                Frames(1);

                var settings = new (string slider, Func<bool> state)[]
                {
                    ("lightSlider", () => SceneLightManager.Instance.IsOn),
                    ("ssaoSlider", () => EffectManager.AmbientOcclusionPermission),
                    ("gyroSlider", () => GyroSencor.Instance.isEnable && Input.gyro.enabled),
                    ("joypadSlider", () => JoyStickSwitch.Instance.isEnable),
                    ("joypadSyncedSlider", () => JoyStickSwitch.Instance.showOnlyToolHideMode),
                    ("autoFieldSlider", () => BaseField.Instance.gameObject.activeSelf),
                };
                foreach (var (slider, state) in settings)
                {
                    var was = state();
                    // A slider value of 1 means on and 0 means off, so a setting that was on is
                    // driven to 0 and one that was off to 1; the new state is checked after the
                    // next frame.
                    S(slider).value = was ? 0 : 1;
                    Frames(1);
                    Assert.True(state() == !was, slider);
                    // Turning the joystick slider off also makes the synced slider
                    // non-interactable, and turning it on makes it interactable again.
                    if (slider == "joypadSlider") Assert.Equal(!was, S("joypadSyncedSlider").interactable);
                    S(slider).value = was ? 1 : 0;
                    Frames(1);
                    Assert.True(state() == was, slider);
                }

                GyroSencor.Instance.StatusChange(true);
                Frames(1);
                Assert.Equal(1f, S("gyroSlider").value);
                GyroSencor.Instance.StatusChange(false);
                Frames(1);
                Assert.Equal(0f, S("gyroSlider").value);

                button.OnClick();
                Assert.False(cw.IsOpened());
                Assert.False(popups.ContainsKey(cw));
                Assert.Equal(Color.white, button.GetComponent<Image>().color);
            }
            finally { cw.SetWindowVisible(false); cw.enabled = false; UnityEngine.Object.Destroy(button.gameObject); }
        }
    }
}
