/*
 * A WPF label preset to Meiryo UI as a local value, which outranks style setters.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace InsMan.Ctrl
{
    /// <summary>
    /// インストーラーの文字の見た目をそろえたラベル
    /// </summary>
    public class MetroLabel : Label
    {
        public MetroLabel()
        {
            FontFamily = new FontFamily("Meiryo UI");
        }
    }
}
