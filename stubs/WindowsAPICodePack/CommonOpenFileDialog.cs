// Stand-in for Windows API Code Pack's CommonOpenFileDialog: a folder picker (WinForms) or a file picker (WPF).
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { Ok, Cancel }

    public class CommonOpenFileDialog
    {
        readonly string title;
        public CommonOpenFileDialog(string title) { this.title = title; }
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; } = "";
        public string FileName { get; private set; } = "";

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using var d = new System.Windows.Forms.FolderBrowserDialog { Description = title, SelectedPath = InitialDirectory };
                if (d.ShowDialog() != System.Windows.Forms.DialogResult.OK) return CommonFileDialogResult.Cancel;
                FileName = d.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
            var f = new Microsoft.Win32.OpenFileDialog { Title = title, InitialDirectory = InitialDirectory };
            if (f.ShowDialog() != true) return CommonFileDialogResult.Cancel;
            FileName = f.FileName;
            return CommonFileDialogResult.Ok;
        }
    }
}

// The installer only names this namespace in a using; a namespace exists in an assembly only through a type in it.
namespace MS.WindowsAPICodePack.Internal
{
    internal static class CoreHelpers { }
}
