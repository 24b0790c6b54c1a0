/*
 * Shows a modal warning that the installed product must be updated to its linked edition once
 * ProductName is upgraded to UpdateVerText. The caller sets both properties before showing the
 * window, because Window_Loaded builds the two messages and the link target from them. The update
 * button and the close path leave DialogResult true or false for the caller.
 */
using InsMan.Cmn;
using MahApps.Metro.Controls;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;

namespace InsMan.InsPage
{
    /// <summary>
    /// CmnAsCloud_VersionWarningPage.xaml の相互作用ロジック
    /// 現在インストールされているMadric Driveが更新予定のA'sまたは燃費ナビとサポートバージョンが合わないため更新が必要であることを注意喚起するページ
    /// </summary>
    public partial class CmnAsCloud_VersionWarningPage : MetroWindow
    {
        /// <summary>
        /// Read only in Window_Loaded, so it and UpdateVerText must be assigned before the window
        /// is shown.
        /// </summary>
        public string ProductName { get; set; } = string.Empty;                   //製品名

        public string UpdateVerText { get; set; } = string.Empty;                 //更新バージョン

        public CmnAsCloud_VersionWarningPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ButtonUpdate_Click
        /// 「更新」ボタンクリック処理
        /// </summary>
        private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            Log.InstallStep("現在インストールされているMadric Driveが更新予定のA'sまたは燃費ナビとサポートバージョンが合わないため更新が必要であることを注意喚起するページ", false);
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
        }

        /// <summary>
        /// Hyperlink_RequestNavigate
        /// リンクをクリックしたら更新情報のページを開く
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(e.Uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Log.InstallStep("IxnerenDriveのホームページを開く失敗：" + ex.Message, true);
            }
            // Set even when the launch fails, so the navigate request is not routed any further.
            e.Handled = true;
        }

        /// <summary>
        /// Window_Loaded
        /// Pageロード処理
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // メッセージ：表示用
            attentionText1.Text = String.Format("{0}{1}にバージョンアップすると、Ixneren Driveを{1}連携版に更新する必要があります。", ProductName, UpdateVerText);
            // UpdateVerText fills both {1} slots; for example, with "2.0" the version appears
            // after ProductName and again before the linked edition.
            attentionText2.Text = String.Format("{0}{1}インストール完了後に、Ixneren Drive {1}連携版のインストーラーをダウンロードするページへ誘導します。", ProductName, UpdateVerText);

            // URL：IxnerenDriveの更新情報ページ
            string url = String.Format(@"https://www.vendor.example/cad/user/data/up/mdrive{0}_update.pdf", UpdateVerText);
            hyperlinkNavi.NavigateUri = new System.Uri(url);

            // ロゴ画像
            cpuLogo.Source = Install.GetLogoImage(ProductShape.Non);
        }

        /// <summary>
        /// Window_Closing
        /// 「×」ボタンクリック処理
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing by any route other than the update button turns a null result into false, so
            // the caller gets a definite decline.
            if (DialogResult != true)
                DialogResult = false;
        }
    }
}
