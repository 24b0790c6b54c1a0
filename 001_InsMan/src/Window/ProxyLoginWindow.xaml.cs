/*
 * A modal dialog for entering proxy credentials. The user name and password read and write the
 * text boxes directly, and the OK and Cancel buttons set DialogResult.
 */
using System.Windows;

#pragma warning disable S100, S3459, S4487, S2221, S1769
namespace InsMan.Window
{
    /// <summary>
    /// ProxyLoginWindow.xaml の相互作用ロジック
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("コード スタイル", "IDE1006:命名スタイル", Justification = "<保留中>")]
    public partial class ProxyLoginWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// These properties have no backing field; each get or set goes straight to the text box.
        /// </summary>
        public string UserName
        {
            get => Login_ID.Text;
            set => Login_ID.Text = value;
        }
        public string UserPass
        {
            get => Login_Pass.Text;
            set => Login_Pass.Text = value;
        }
        /// <summary>
        /// Read only in the Loaded handler, so it must be set before the dialog is shown for it to
        /// take effect.
        /// </summary>
        public string Message { get; set; } = string.Empty;

        public ProxyLoginWindow()
        {
            InitializeComponent();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog closes it, and ShowDialog
            // returns this value.
            DialogResult = false;        //結果をセット
        }

        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;        //結果をセット
        }

        private void MetroWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The data context is built once, when the window loads, so later changes to Message
            // are not shown.
            DataContext = new Loopper<string>(Message);
        }
    }
}
#pragma warning restore S100, S3459, S4487, S2221, S1769
