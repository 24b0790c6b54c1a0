/*
 * Shows the common license agreement in a read-only rich text box that always shows its scroll
 * bar, along with the common logo and title. The Next button writes two log entries before OnOk
 * moves on: one for the consent and one with the antivirus product text from
 * WinCtrl.ReadAntiVirusProduct. The privacy policy link passes its URI to Process.Start and logs
 * any exception instead of letting it escape the handler.
 */
using InsMan.Cmn;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;


namespace InsMan.InsPage
{
    /// <summary>
    /// CmnAgreement.xaml の相互作用ロジック
    /// </summary>
    public partial class CmnAgreement : InstallPage
    {
        /// <summary>
        /// CmnAgreementのコンストラクタ
        /// </summary>
        public CmnAgreement()
        {
            InitializeComponent();

            // 使用許諾契約
            string cmnLicenseText = Install.GetCmnLicenseText();

            // AppendText adds to the document already in the box rather than replacing it, so the
            // license follows any content the markup already holds.
            this.richTextBoxAgreement.AppendText(cmnLicenseText);
            this.richTextBoxAgreement.IsReadOnly = true;
            this.richTextBoxAgreement.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;

            // 画像ロゴ
            this.cpuLogo.Source = Install.GetLogoImage(ProductShape.Non);

            // タイトル
            this.installerVerText.Text = Install.MakeTitleText();
        }
        /// <summary>
        /// 次へボタン押下イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonNext_ClickAsync(object sender, RoutedEventArgs e)
        {
            // 使用許諾契約に同意
            Log.InstallStep("使用許諾契約の同意", false);
            
            //ウイルス対策ソフトログ出力
            Log.InstallStep(WinCtrl.ReadAntiVirusProduct(), false);

            // Comes only after both log entries, so the consent and antivirus records are written
            // before the page is left.
            this.OnOk();
        }
        /// <summary>
        /// プライバシーポリシーのハイパーリンク
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            //プライバシーポリシーを選択
            Log.InstallStep($"プライバシーポリシーを開く", false);
            try
            {
                Process.Start(e.Uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Log.InstallStep($"プライバシーポリシー開く失敗：{ex.Message}", true);
            }
            // Set even when the launch failed, so the hyperlink does not also try to navigate
            // inside the page.
            e.Handled = true;
        }
    }
}
