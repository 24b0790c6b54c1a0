/*
 * Shows the license agreement page: the license text from the embedded resources fills a
 * read-only, always-scrollable box, and the Next button logs consent and calls OnOk. Two links
 * open either a web page or a bundled PDF with the shell, and any failure is logged instead of
 * thrown.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Log = InsMan.Cmn.Log;
using MahApps.Metro.Controls;
using InsMan.Cmn;

using static InsMan.Cmn.Install;
using static InsMan.Cmn.Config;


namespace InsMan.InsPage
{
	/// <summary>
	/// Agreement.xaml の相互作用ロジック
	/// </summary>
	public partial class Agreement : InstallPage
	{

		public Agreement()
		{
			InitializeComponent();
			this.richTextBoxAgreement.AppendText( Properties.Resources.licenseText);

			this.richTextBoxAgreement.IsReadOnly = true;
			this.richTextBoxAgreement.VerticalScrollBarVisibility = System.Windows.Controls.ScrollBarVisibility.Visible;
			cpuLogo.Source = GetLogoImage(ProductShape.Non);
			installerVerText.Text = MakeTitleText();
		}

		private void ButtonNext_ClickAsync(object sender, RoutedEventArgs e)
		{
			Log.InstallStep("使用許諾契約の同意");
			OnOk();
		}

		private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Log.InstallStep("プライバシーポリシーを開く");
			try
			{
				System.Diagnostics.Process.Start( e.Uri.AbsoluteUri );
			}
			catch (Exception err)
			{
				Log.InstallStep("プライバシーポリシー開く失敗：" + err.Message, true);
			}
			// Marked handled so the hyperlink does not also navigate on its own.
			e.Handled = true;

			return;
		}
		private void hyperlinkOpenLicense_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Log.InstallStep("利用しているオープンライセンスを開く");
			try
			{
				// インストーラーに同梱されているライセンスを開く
				string pdfPath = Path.Combine(Path.GetTempPath(), "CPU", "LibraryUsedByCPUWebInstaller_SmartViewer.pdf");

				// 対象ファイル準備
				Cmn.File.DeleteFile(pdfPath);
				// Any old copy is deleted and the temp folder is created before the embedded
				// resource is written; the file is then opened with its default viewer.
				Cmn.File.CreateDir(Path.GetDirectoryName(pdfPath));
				ResourceExtractor.ExtractResourceToFile("InsMan.Data.LibraryUsedByCPUWebInstaller_SmartViewer.pdf", pdfPath);

				// 表示
				System.Diagnostics.Process.Start( pdfPath );
			}
			catch (Exception err)
			{
				Log.InstallStep("利用しているオープンライセンスを開く失敗：" + err.Message, true);
			}

			e.Handled = true;
		}
    }
}
