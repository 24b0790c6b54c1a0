using Assets.Scripts;
using Assets.Scripts.Core.UIComponent;
using UnityEngine;
using Xunit;

namespace Viewer.Tests
{
    [Collection("Viewer")]
    public class QuitTests
    {
        readonly ViewerWorld world;
        public QuitTests(ViewerWorld world) => this.world = world;

        // The quit button asks first; "no" closes the question; "yes" disables its buttons and asks the player to quit
        // (no licence is held, so TermWebLicense is not called: its library is not even beside the tests).
        [Fact]
        public void QuitButtonAsksNoClosesYesQuits()
        {
            var button = new GameObject("QuitButton").AddComponent<QuitButton>();
            try
            {
                button.OnClick();
                var dialog = world.Dialog.GetComponent<CommonDialog>();
                Assert.Equal("Terminate Dialog", dialog.name);
                Assert.Equal("アプリケーションを終了しますか？", dialog.message.text);
                world.Press(false);
                Assert.True(dialog == null || !dialog.gameObject.activeSelf);
                Assert.False(SmallToolsKit.TakeQuitRequest());

                button.OnClick();
                dialog = world.Dialog.GetComponent<CommonDialog>();
                world.Press();
                Assert.False(dialog.rightButton.interactable || dialog.leftButton.interactable);
                Assert.True(SmallToolsKit.TakeQuitRequest());
            }
            finally
            {
                SmallToolsKit.TakeQuitRequest();
                if (world.Dialog?.name == "Terminate Dialog") world.Main.OnConfirmationNegativeAction((int)Main.DialogIdentity.Terminate);
                Object.Destroy(button.gameObject);
            }
        }
    }
}
