/*
 * Notice page for an operating system that is no longer supported, showing the common title and
 * logo. OK calls OnOk to move on. The supported-OS link logs the click, passes its URI to
 * Process.Start, and marks the navigation handled so the page itself does not navigate.
 */
using InsMan.Cmn;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Windows;
using System.Windows.Navigation;


namespace InsMan.InsPage
{
    /// <summary>
    /// EndSupportOSWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class EndSupportOSWindow : InstallPage
    {
        /// <summary>
        /// EndSupportOSWindowのコンストラクタ
        /// </summary>
        public EndSupportOSWindow()
        {
            InitializeComponent();

            // タイトル設定
            this.installerVerText.Text = Install.MakeTitleText();

            // 画像ロゴ
            this.cpuLogo.Source = Install.GetLogoImage(ProductShape.Non);
        }
        /// <summary>
        /// OKボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonNext_ClickAsync(object sender, RoutedEventArgs e)
        {
            // Moves on with no check and no log entry; the page only informs the user.
            this.OnOk();
        }
        /// <summary>
        /// 対応OS一覧ハイパーリンク押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hyperlinkPrivacy_RequestNavigateOS(object sender, RequestNavigateEventArgs e)
        {
            Log.InstallStep($"対応OS一覧を開く", false);
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }

    }
}
