/*
 * Builds a ToolShowModeButton with two sprites and a SlideHideSwitch bar under a 1920×1080 canvas,
 * then clicks twice. It checks the manager's mode, the event's (new, old) pair, the button sprite,
 * the config window, the joystick canvas and the bar's slid position. The finally block
 * unsubscribes, restores the earlier mode and destroys the made objects, so later tests in the
 * shared collection start as before.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Config;
using Assets.Scripts.Core;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Lib;
using Assets.Scripts.OptionalController;
using Assets.Scripts.ToolShow;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class ToolBarTests
    {
        // The tool bar button toggles Show and Hide: its sprite, the sliding bar, the joystick (shown only while the bar is hidden)
        // and the config window (closed on a mode change) follow.
        [Fact]
        public void ButtonTogglesShowAndHide()
        {
            var mgr = ToolShowModeManager.Instance;
            var before = mgr.Mode;
            Sprite hideBar = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero), showBar = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            var button = Make<ToolShowModeButton>("ToolShowModeButton", b => { Set(b, "hideBar", hideBar); Set(b, "showBar", showBar); }, typeof(Image));
            var canvas = new GameObject("ToolBarCanvas", typeof(Canvas));
            ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920, 1080);
            var bar = new GameObject("ToolBar", typeof(Image));
            bar.transform.SetParent(canvas.transform, false);
            // The bar stays inactive while its fields are set, so the switch's Awake and OnEnable
            // wait for activation and see them.
            bar.SetActive(false);
            var slide = bar.AddComponent<SlideHideSwitch>();
            Set(slide, "hideModeList", new List<ToolShowMode> { ToolShowMode.Hide });
            Set(slide, "hideDir", SlideHideSwitch.Dir.Down);
            ((AnimationCurve)Get(slide, "slideCurve")).keys = new[] { new Keyframe(), new Keyframe { time = 1, value = 1 } };
            bar.SetActive(true);
            var seen = new List<(ToolShowMode, ToolShowMode)>();
            // The event passes the new mode first and the old one second.
            Action<ToolShowMode, ToolShowMode> listen = (n, o) => seen.Add((n, o));
            ToolShowModeManager.OnSetToolShowMode += listen;
            bool Joystick() => ((GameObject)Get(JoyStickSwitch.Instance, "JoyStickLeft")).GetComponent<Canvas>().enabled;
            bool Locked() => ((OrSwitch<FuncKey>)Get(JoyStickSwitch.Instance, "lockKeySet")).IsOn;
            try
            {
                // Starting from Show, whatever the mode was, makes the first click go to Hide.
                mgr.SetToolShowMode(ToolShowMode.Show);
                SmallToolsKit.Config().SetWindowVisible(true);
                button.OnClick();
                Assert.Equal(ToolShowMode.Hide, mgr.Mode);
                Assert.Equal((ToolShowMode.Hide, ToolShowMode.Show), seen[seen.Count - 1]);
                Assert.Same(showBar, button.GetComponent<Image>().sprite);
                Assert.False(ConfigWindow.Instance.IsOpened());
                // In Hide the joystick shows only if it is enabled and not locked, so the expected
                // value is computed, not fixed.
                Assert.Equal(JoyStickSwitch.Instance.isEnable && !Locked(), Joystick());
                Frames(40);
                // Sliding down on the 1080-high canvas puts the bar at half the height, 540, plus
                // 100: y = -640.
                Assert.Equal(-540f - 100f, bar.transform.localPosition.y, 3);

                button.OnClick();
                Assert.Equal((ToolShowMode.Show, ToolShowMode.Hide), seen[seen.Count - 1]);
                Assert.Same(hideBar, button.GetComponent<Image>().sprite);
                Assert.False(Joystick());
                Frames(40);
                // In Show the bar slides back to its starting y of 0.
                Assert.Equal(0f, bar.transform.localPosition.y, 3);
            }
            finally
            {
                ToolShowModeManager.OnSetToolShowMode -= listen;
                mgr.SetToolShowMode(before);
                UnityEngine.Object.Destroy(canvas);
                UnityEngine.Object.Destroy(button.gameObject);
            }
        }
    }
}
