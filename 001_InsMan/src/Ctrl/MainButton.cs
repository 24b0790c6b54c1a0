/*
 * A WPF button whose background is bound by resource reference to AccentColorBrush, so it follows
 * that brush when the resource changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InsMan.Ctrl
{
    /// <summary>
    /// ページの主ボタン(テーマのアクセント色)
    /// </summary>
    public class MainButton : Button
    {
        public MainButton()
        {
            SetResourceReference(BackgroundProperty, "AccentColorBrush");
            Foreground = Brushes.White;
            MinWidth = 120;
            Padding = new Thickness(10, 5, 10, 5);
        }
    }
}
