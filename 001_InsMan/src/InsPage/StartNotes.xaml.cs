/*
 * Notes page that shows the common title and logo and calls OnOk when OK is clicked, with no check
 * and no logging.
 */
using InsMan.Cmn;
using System.Windows;

namespace InsMan.InsPage
{
    /// <summary>
    /// StartNotes.xaml の相互作用ロジック
    /// </summary>
    public partial class StartNotes : InstallPage
    {
        /// <summary>
        /// StartNotesのコンストラクタ
        /// </summary>
        public StartNotes()
        {
            InitializeComponent();

            // タイトル設定
            this.installerVerText.Text = Install.MakeTitleText();

            // 画像ロゴ
            this.cpuLogo.Source = Install.GetLogoImage(ProductShape.Non);
        }
        // OKボタンイベント
        private void ButtonNext_ClickAsync(object sender, RoutedEventArgs e)
        {
            this.OnOk();
        }
    }
}
