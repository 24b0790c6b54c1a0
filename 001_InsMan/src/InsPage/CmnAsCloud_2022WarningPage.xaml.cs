/*
 * A modal warning window telling the user that an update made while the property management cloud
 * product is installed leaves that product unusable. The caller sets ProductName and UpdateVerText
 * before showing it, because Window_Loaded builds both notice texts from them at load time. The
 * update button logs and sets DialogResult to true. Closing the window any other way forces the
 * result to false, so a ShowDialog caller can treat anything but true as declining.
 */
using InsMan.Cmn;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace InsMan.InsPage
{
    /// <summary>
    /// CmnAsCloud_2022WarningPage.xaml の相互作用ロジック
    /// </summary>
    public partial class CmnAsCloud_2022WarningPage : MahApps.Metro.Controls.MetroWindow
    {
        //物件管理クラウドをインストールしている状態でA'sまたは燃費ナビを5系に更新すると物件管理クラウドが利用できないことを告知するページ
        public string ProductName { get; set; } = string.Empty;
        /// <summary>
        /// Joined straight after ProductName in both notices, so any separator between them must be
        /// part of this text.
        /// </summary>
        public string UpdateVerText { get; set; } = string.Empty;


        /// <summary>
        /// 物件管理クラウドをインストールしている状態でA'sまたは燃費ナビを5系に更新すると物件管理クラウドが利用できないことを告知するページ
        /// </summary>
        public CmnAsCloud_2022WarningPage()
        {
            this.InitializeComponent();
        }
        // OKボタンイベント
        private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            Cmn.Log.InstallStep("物件管理クラウドをインストールしている状態でA'sまたは燃費ナビを2022（Ver5）に更新すると物件管理クラウドが利用できないことを告知するページ", false);
            // On a window shown with ShowDialog, setting DialogResult also closes it, which then
            // passes through Window_Closing.
            this.DialogResult = true;

        }
        // ハイパーリンククリック
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start(e.Uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Log.InstallStep($"IxnerenDriveのホームページを開く失敗：{ex.Message}", true);
            }
            e.Handled = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Example: ProductName "X" and UpdateVerText "2022" give text starting "X2022に…"; if
            // both are empty, only the fixed wording remains.
            this.attentionText1.Text = $"{this.ProductName}{this.UpdateVerText}にバージョンアップすると、物件管理クラウドをMadric Driveに更新する必要があります。";
            this.attentionText2.Text = $"{this.ProductName}{this.UpdateVerText}インストール完了後に、Ixneren Driveのインストーラーをダウンロードするページへ誘導します。";


            // 画像ロゴ
            this.cpuLogo.Source = Install.GetLogoImage(ProductShape.Non);

        }
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // A true result from the update button is kept; any other close is set to false so the
            // caller never gets null.
            if (this.DialogResult != true)
            {
                this.DialogResult = false;
            }
        }

    }
}
