/*
 * A plain WPF button for secondary actions, narrower and less padded than MainButton.
 */
using System.Windows;
using System.Windows.Controls;

namespace InsMan.Ctrl
{
    /// <summary>
    /// ページの補助ボタン
    /// </summary>
    public class SubButton : Button
    {
        public SubButton()
        {
            MinWidth = 80;
            Padding = new Thickness(10, 3, 10, 3);
        }
    }
}
