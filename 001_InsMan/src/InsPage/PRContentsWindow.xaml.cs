/*
 * Shows the PR items as a checklist with every box checked at first, and when the window closes,
 * collects the items that are still checked into needInstallContentsList. Checkbox i in
 * PRContentsList and item i in tmpPRList must refer to the same product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
namespace InsMan.InsPage
{
    /// <summary>
    /// PRContentsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PRContentsWindow : System.Windows.Window
    {
        public PRContentsWindow(List<InstallProduct> PRList)
        {
            InitializeComponent();
            InitPRContentsList(PRList);
            tmpPRList = PRList;
        }

        private List<InstallProduct> tmpPRList { get; set; } = new List<InstallProduct>();

        public List<InstallProduct> needInstallContentsList { get; set; } = new List<InstallProduct>();

        private void InitPRContentsList(List<InstallProduct> PRList)
        {
            //ループでカスタマイズ情報をセットする
            foreach (InstallProduct item in PRList)
            {
                //CheckBox生成
                CheckBox cb = new CheckBox();
                cb.IsChecked = true;
                cb.Content = item.prItemText;
                PRContentsList.Items.Add(cb);
            };
        }


        /// <summary>
        /// チェックボックスのチェックの有無でインストールの可否を取得する
        /// </summary>
        /// <param name="installContentsList"></param>
        private void GetPRInstallContentsList(out List<InstallProduct> installContentsList)
        {
            installContentsList = new List<InstallProduct>();
            //対象件数取得
            int countList = tmpPRList.Count;

            //リストの整合性チェック
            if (tmpPRList.Count != this.PRContentsList.Items.Count)
            {
                // If the two counts differ, the method returns an empty list, so nothing is marked
                // for install.
                return;
            }

            for (int i = 0; i < countList; i++)
            {
                CheckBox _cb = (CheckBox)PRContentsList.Items[i];
                // IsChecked is a nullable bool, and this cast expects it to hold a value.
                if ((bool)_cb.IsChecked)
                {
                    installContentsList.Add(tmpPRList[i]);
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            List<InstallProduct> _tmpLp;
            GetPRInstallContentsList(out _tmpLp);

            // Callers should read this after the window has closed. Before that, it holds the
            // empty default list.
            needInstallContentsList = _tmpLp;
        }
    }
}
