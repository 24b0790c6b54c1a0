/*
 * Opens the help window from its mode button and pages through its two pages with the next,
 * previous and step buttons. At each end it checks the step label and which page button can still
 * be pressed. The finally block hides the window and destroys the button if an assertion stops the
 * test early.
 */
using Assets.Scripts;
using Assets.Scripts.Help;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class HelpTests
    {
        // The help button opens Prefabs/Help; its next and previous buttons page through it; on the last page the step button reads 閉じる and closes it.
        [Fact]
        public void ButtonOpensPagesAndStepButtonCloses()
        {
            var button = Make<HelpModeButton>("HelpModeButton", b => Set(b, "selectedColor", Color.red), typeof(Button), typeof(Image));
            try
            {
                button.OnClick();
                Assert.True(HelpManager.IsWindowShow);
                Frames(2);
                // HelpManager reports the window as shown at once, but the window object is read
                // from HelpWindow.Instance only after two frames.
                var help = HelpWindow.Instance;
                Assert.True(help.IsShow);
                Assert.True(PopupBackground.Instance.IsShow);
                Assert.Equal(Color.red, button.GetComponent<Image>().color);
                var step = help.transform.Find("StepButton/Text").GetComponent<Text>();
                var next = help.GetComponentInChildren<NextPageButton>();
                var prev = help.GetComponentInChildren<PrevPageButton>();
                var pages = help.GetComponentInChildren<Assets.Scripts.Lib.PageScrollRect>();

                next.GetComponent<Button>().onClick.Invoke();
                Assert.Equal(1, pages.TargetPage);
                Assert.Equal("閉じる", step.text);
                Assert.False(next.GetComponent<Button>().interactable);
                prev.GetComponent<Button>().onClick.Invoke();
                Assert.Equal(0, pages.TargetPage);
                Assert.Equal("次へ", step.text);
                Assert.False(prev.GetComponent<Button>().interactable);

                // On the first page the step button acts as next. After thirty frames the scroll
                // has reached the right end, a normalized x of 1.
                step.GetComponentInParent<Button>().onClick.Invoke();
                Assert.Equal(1, pages.TargetPage);
                Frames(30);
                Assert.Equal(1f, pages.normalizedPosition.x, 2);
                step.GetComponentInParent<Button>().onClick.Invoke();
                Assert.False(HelpManager.IsWindowShow);
                Frames(1);
                // Unity's == treats a destroyed object as null, so this shows the close destroyed
                // the window.
                Assert.True(help == null);
                Assert.Equal(Color.white, button.GetComponent<Image>().color);
            }
            finally { HelpManager.HideWindow(); Object.Destroy(button.gameObject); }
        }
    }
}
