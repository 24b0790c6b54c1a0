/*
 * Builds one quality toggle per level, wired the way the scene wires them, and turns them on in
 * turn. For each level it checks Unity's quality level, the texture mipmap limit, ambient
 * occlusion, and whether the config window's light and SSAO sliders can be used. It then lowers
 * quality from outside and waits for the toggle to catch up. The finally block sets High, clears
 * currentType and destroys the toggles.
 */
using Assets.Scripts.Config;
using Assets.Scripts.Core;
using Assets.Scripts.Lib;
using Assets.Scripts.Quality;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class QualityTests
    {
        // One toggle per level, wired to ChangeQuality.UpdateQuality as in the scene: turning one on sets the level,
        // the locks on room lights and ambient occlusion, and the config window's light and SSAO sliders.
        [Fact]
        public void TogglesSetLevelLocksAndSliders()
        {
            var cw = SmallToolsKit.Config();
            var root = new GameObject("Quality");
            Toggle Level(QualityManager.QualityType type)
            {
                // Created inactive so that myType is set before the component's start-up code runs
                // on activation.
                var go = new GameObject(type.ToString(), typeof(Toggle));
                go.SetActive(false);
                go.transform.SetParent(root.transform, false);
                var change = go.AddComponent<ChangeQuality>();
                Set(change, "myType", type);
                go.GetComponent<Toggle>().onValueChanged.AddListener(_ => change.UpdateQuality());
                go.SetActive(true);
                return go.GetComponent<Toggle>();
            }
            var high = Level(QualityManager.QualityType.High);
            // Not kept, but needed: QualityDown later steps to Medium and turns this toggle on.
            Level(QualityManager.QualityType.Medium);
            var low = Level(QualityManager.QualityType.Low);
            bool Light() => ((Slider)Get(cw, "lightSlider")).interactable;
            bool Ssao() => ((Slider)Get(cw, "ssaoSlider")).interactable;
            try
            {
                low.isOn = true;
                Assert.Equal(QualityManager.QualityType.Low, QualityManager.currentType);
                // Low gives Unity level 0, Medium 1 and High 2; at Low, room lights and SSAO are
                // locked and ambient occlusion is off.
                Assert.Equal(0, QualitySettings.qualityLevel);
                Assert.False(Light() || Ssao());
                Assert.False(EffectManager.AmbientOcclusionEnabled.Value);
                QualityManager.TextureQualityReset();
                // TextureQualityReset gives a mipmap limit of 1 at Low and 0 at High.
                Assert.Equal(1, QualitySettings.globalTextureMipmapLimit);

                high.isOn = true;
                Assert.Equal(2, QualitySettings.qualityLevel);
                Assert.True(Light() && Ssao());
                // At High, ambient occlusion follows the permission instead of being forced off.
                Assert.Equal(EffectManager.AmbientOcclusionPermission, EffectManager.AmbientOcclusionEnabled.Value);
                QualityManager.TextureQualityReset();
                Assert.Equal(0, QualitySettings.globalTextureMipmapLimit);

                // A level lowered elsewhere (low memory) turns its toggle on a frame later, which applies the sliders.
                Assert.True(QualityManager.QualityDown());
                // Two frames, because the toggle turns on a frame after the level drops, and
                // turning it on is what updates the sliders.
                Frames(2);
                Assert.Equal(1, QualitySettings.qualityLevel);
                Assert.True(Light());
                Assert.False(Ssao());
            }
            finally { QualityManager.SetQuality(QualityManager.QualityType.High); QualityManager.currentType = QualityManager.QualityType.None; Object.Destroy(root); }
        }
    }
}
