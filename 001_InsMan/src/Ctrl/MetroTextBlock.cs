/*
 * A WPF TextBlock given Meiryo UI in its constructor, so installer text shares one font.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace InsMan.Ctrl
{
    /// <summary>
    /// インストーラーの文字の見た目をそろえたテキスト
    /// </summary>
    public class MetroTextBlock : TextBlock
    {
        public MetroTextBlock()
        {
            FontFamily = new FontFamily("Meiryo UI");
        }
    }
}
