using System.Threading;
using Assets.Scripts;
using Assets.Scripts.Platform.SystemSettings;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class UpdateCheckTests
    {
        // Main.Init calls CheckUpdate only after a licence is granted, which the licence stand-in never does: called here directly.
        // It starts c_updater_VR.exe beside the viewer (the stand-in exits at once) and shows the background until it exits.
        [Fact]
        public void CheckUpdateRunsTheUpdaterBehindTheBackground()
        {
            var background = ExAppBackground.Instance.GetComponent<Image>();
            background.enabled = false;
            SmallToolsKit.One<UpdateManager>("UpdateManager").CheckUpdate();
            Assert.True(background.enabled);
            for (int i = 0; i < 1000 && background.enabled; i++) { PlayerLoop.RunFrame(1f / 60); Thread.Sleep(10); }
            Assert.False(background.enabled);
        }
    }
}
