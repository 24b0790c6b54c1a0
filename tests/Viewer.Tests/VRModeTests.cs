/*
 * Clicks through VRModeController's activate window with no headset. Choose opens the window,
 * invokes one button's onClick and checks the window is gone a frame later. Cancelling raises no
 * VRModeChanging event and opens no dialog. The normal-mode button raises the event with false,
 * leaves XR not running and opens the error dialog, which a press closes.
 */
using Assets.Scripts.Core.UIComponent;
using Assets.Scripts.VRMode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Viewer.Tests
{
    // VR mode's switch with no headset: the XR stand-in has no display, so XR does not start.
    [Collection("Viewer")]
    public class VRModeTests
    {
        readonly ViewerWorld world;
        public VRModeTests(ViewerWorld world) { this.world = world; }

        // The VR button opens the activate window; one of its buttons is pressed as the event system would.
        static void Choose(VRModeController vr, string button)
        {
            vr.OnVRButtonClick();
            var window = GameObject.Find("VRModeActivateWindow(Clone)");
            Assert.NotNull(window);
            window.transform.Find(button).GetComponent<Button>().onClick.Invoke();
            ViewerWorld.Frames(1);
            Assert.Null(GameObject.Find("VRModeActivateWindow(Clone)"));
        }

        [Fact]
        public void NoHeadsetEndsInTheErrorDialog()
        {
            world.CloseDialogs();
            var vr = VRModeController();
            bool? changing = null;
            System.Action<bool> seen = b => changing = b;
            Assets.Scripts.VRMode.VRModeController.VRModeChanging += seen;
            Choose(vr, "CancelButton");
            Assert.Null(world.Dialog);
            Assert.Null(changing);

            Choose(vr, "NormalModeButton");
            Assets.Scripts.VRMode.VRModeController.VRModeChanging -= seen;
            Assert.False(changing);
            Assert.False(XRLib.GetXRRunning());
            Assert.Equal("VR Activate Error Dialog", world.Dialog?.name);
            Assert.StartsWith("VRモード起動に失敗しました。", world.Dialog.GetComponent<CommonDialog>().message.text);
            world.Press();
            // Two frames for the closed dialog to be destroyed.
            ViewerWorld.Frames(2);
            Assert.Null(world.Dialog);
        }

        static VRModeController controller;
        /// <summary>
        /// The controller is made on first use and kept in a static field, because xUnit builds a
        /// new class instance for each test.
        /// </summary>
        static VRModeController VRModeController() => controller ?? (controller = ViewerWorld.Make<VRModeController>("VRModeController"));
    }
}
