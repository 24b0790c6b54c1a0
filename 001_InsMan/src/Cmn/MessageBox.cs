/*
 * Shows WPF message boxes captioned with Install.MakeTitleText, including a yes/no prompt stating
 * that an integration feature is no longer supported.
 */
namespace InsMan.Cmn
{
	public static class MessageBox
	{
		public static System.Windows.MessageBoxResult Show( string msg)
		{
			return System.Windows.MessageBox.Show(msg, Install.MakeTitleText());
		}

		public static System.Windows.MessageBoxResult ShowAlertPresenMagic(string asInstallVer)
		{
			// The prompt appears only when the other product is installed and Config.IsNewVer
			// holds for the given version; otherwise Yes is returned, as if the user had agreed.
			if (Install.InstalledPresenMagic() && Config.IsNewVer(asInstallVer, "3.00.010"))
			{
				return System.Windows.MessageBox.Show(string.Format("「{0} Ver {1}」 は 「プレゼンマジック」 への 「オートプレゼン連携機能」 のサポートを終了しました。ご了承ください。\r\nインストールを継続しますか？", Config.GetProductName(ProductShape.As), asInstallVer)
													, Install.MakeTitleText(), System.Windows.MessageBoxButton.YesNo);
			}
			else
			{
				return System.Windows.MessageBoxResult.Yes;
			}
		}

    }
}
