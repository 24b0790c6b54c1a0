using System;
using System.Reflection;
using Assets.Scripts;
using Assets.Scripts.Config;
using Assets.Scripts.Core;
using Assets.Scripts.Lib;
using Assets.Scripts.OptionalController;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    // Additions to the kit for the smaller tools: the scene parts they read, made once and shared.
    static class SmallToolsKit
    {
        // The scene's one T (a singleton): the live one, else made.
        public static T One<T>(string name, Action<T> fields = null, params Type[] beside) where T : MonoBehaviour
        {
            var live = Assets.Scripts.Core.Utils.SingletonMonoBehaviour<T>.Instance;
            return live != null ? live : Make(name, fields, beside);
        }

        // The config window with all its sliders and labels, each slider wired to its handler as the scene wires it.
        // Fields that are already set (by the kit or another test) are kept; the photo slider's handler is the photo wall's.
        public static ConfigWindow Config()
        {
            var cw = ConfigWindow.Instance;
            One<GyroSencor>("GyroSencor");
            One<BaseField>("BaseField");
            if (!cw.GetComponent<Canvas>()) cw.gameObject.AddComponent<Canvas>();
            void Fill(string f, Func<object> make) { var v = Get(cw, f); if (v == null || v is Slider s && s.fillRect == null) Set(cw, f, make()); }
            foreach (var t in new[] { "lightSliderText", "ssaoSliderText", "joypadSyncedText", "photoSliderText" }) Fill(t, () => new GameObject(t, typeof(Text)).GetComponent<Text>());
            void Switch(string f, bool on, UnityAction<float> changed) => Fill(f, () => Slider(f, on ? 1 : 0, changed));
            Switch("lightSlider", SceneLightManager.Instance.IsOn, cw.OnSceneLightSliderValueChanged);
            Switch("ssaoSlider", EffectManager.AmbientOcclusionPermission, cw.OnSSAOSliderValueChanged);
            Switch("gyroSlider", GyroSencor.Instance.isEnable, cw.OnGyroSliderValueChanged);
            Switch("joypadSlider", JoyStickSwitch.Instance.isEnable, cw.OnJoypadSliderValueChanged);
            Switch("joypadSyncedSlider", JoyStickSwitch.Instance.showOnlyToolHideMode, cw.OnJoypadSyncedSliderValueChanged);
            Switch("autoFieldSlider", BaseField.Instance.isEnable, cw.OnAutoFieldSliderValueChanged);
            Switch("photoSlider", false, null);
            return cw;
        }

        // Main.Update runs with the frame (the kit keeps Main disabled so that Start does not reach the licence): n frames of 1/60 s.
        public static void MainFrames(int n)
        {
            var update = typeof(Main).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
            for (int i = 0; i < n; i++) { PlayerLoop.RunFrame(1f / 60); update.Invoke(Main.Instance, null); }
        }

        // Application.Quit only records the request in this process (the loop would end after the frame): read it and take it back.
        static readonly FieldInfo quit = typeof(PlayerLoop).GetField("quitRequested", BindingFlags.Static | BindingFlags.NonPublic);
        public static bool TakeQuitRequest() { var q = (bool)quit.GetValue(null); quit.SetValue(null, false); return q; }
    }
}
