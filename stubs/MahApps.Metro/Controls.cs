// Stand-in for the MahApps.Metro 1.x controls the installer uses (MetroWindow, ProgressRing, MetroProgressBar).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        public bool ShowTitleBar { get; set; } = true;
        public CharacterCasing TitleCharacterCasing { get; set; } = CharacterCasing.Upper;
        public bool ShowMinButton { get; set; } = true;
        public bool ShowMaxRestoreButton { get; set; } = true;
        public bool WindowTransitionsEnabled { get; set; } = true;
    }

    public class ProgressRing : ProgressBar
    {
        public bool IsActive { get => IsIndeterminate; set => IsIndeterminate = value; }
    }

    public class MetroProgressBar : ProgressBar { }
}

// The installer only names this namespace in a using; a namespace exists in an assembly only through a type in it.
namespace MahApps.Metro.Controls.Dialogs
{
    internal enum MessageDialogResult { }
}
