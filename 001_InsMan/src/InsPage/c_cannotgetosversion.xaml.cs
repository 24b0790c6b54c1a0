/*
 * Warning page for when the OS version cannot be read: OK stores 1 in CannotGetOSVersionRes before
 * calling OnOk, and the link opens the supported-OS list with the shell.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using Log = InsMan.Cmn.Log;
using MahApps.Metro.Controls;
using InsMan.Cmn;
using static InsMan.Cmn.Install;
using static InsMan.Cmn.Config;

namespace InsMan.InsPage
{
	/// <summary>
	/// OSバージョンの情報が取得できなかったときの警告画面
	/// </summary>
	public partial class CannotGetOSVersion : InstallPage
	{
		public int CannotGetOSVersionRes { get; set; }
		public CannotGetOSVersion()
		{
			InitializeComponent();

			installerVerText.Text = MakeTitleText();
			cpuLogo.Source = GetLogoImage(ProductShape.Non);			
		}

		private void ButtonOK(object sender, RoutedEventArgs e)
		{
			CannotGetOSVersionRes = 1;
			OnOk();
		}

		private void hyperlinkPrivacy_RequestNavigateOS(object sender, RequestNavigateEventArgs e)
		{
			Log.InstallStep("対応OS一覧を開く");
			// There is no try/catch here, so an exception from Process.Start leaves the click
			// handler.
			Process.Start(e.Uri.AbsoluteUri);
			e.Handled = true;
		}
	}
}
