/*
 * Checks that LicenseView.Open activates, and Close deactivates, the panel set into its view
 * field. Make sets the field before the object is activated.
 */
using Assets.Scripts;
using UnityEngine;
using Xunit;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class LicenseViewTests
    {
        [Fact]
        public void OpenShowsAndCloseHidesThePanel()
        {
            var panel = new GameObject("LicensePanel");
            panel.SetActive(false);
            var view = Make<LicenseView>("LicenseView", v => Set(v, "view", panel));
            view.Open();
            Assert.True(panel.activeSelf);
            view.Close();
            Assert.False(panel.activeSelf);
            // Both objects are destroyed so the world shared by the Viewer collection keeps no
            // leftovers.
            Object.Destroy(view.gameObject);
            Object.Destroy(panel);
        }
    }
}
