/*
 * Builds the final install summary page from results that the caller assigns before the page
 * loads: the selected shapes, the one failed shape, the installed products and the exception
 * texts. Page_Loaded takes the selected shapes minus the failed one as successes. It splits them
 * into installed and unchanged lines against InstalledProductList and adds the error, note and
 * link texts. It then chooses an application to offer for launch through CheckStartUpApp and
 * stores its path in StartAppPath. The finish button later reads StartAppPath and launches it when
 * the checkbox is ticked, then closes through OnOk.
 */
using InsMan.Cmn;
using InsMan.Ctrl;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Diagnostics;

namespace InsMan.InsPage
{
    /// <summary>
    /// finish.xaml の相互作用ロジック
    /// TopPage：インストール完了ページ
    /// </summary>
    public partial class Finish : InstallPage
    {
        /// <summary>
        /// InstalledDir, GetSuccessProductNames and GetSkipProductNames dereference this directly,
        /// so it must be set whenever SelectInstallProductShapeList is non-null.
        /// </summary>
        public List<InstallProduct> InstalledProductList { get; set; }

        /// <summary>
        /// Non means no failure; any other shape is dropped from the success list and switches the
        /// page to its failure texts.
        /// </summary>
        public ProductShape ErrorProductShape { get; set; }

        /// <summary>
        /// May be null; each entry is shown as its own red 12pt line.
        /// </summary>
        public List<string> ExceptionList { get; set; }

        /// <summary>
        /// When null, the success and skip lists are empty and the start checkbox is hidden.
        /// </summary>
        public List<ProductShape> SelectInstallProductShapeList { get; set; }

        /// <summary>
        /// Read only in the failure hint: trial mode or any mode other than InstallMode.New selects
        /// the general contact text.
        /// </summary>
        public InstallMode InstallMode { get; set; }

        /// <summary>
        /// Written by Page_Loaded and read by the finish button; it holds either a file path or one
        /// of two page addresses.
        /// </summary>
        private string StartAppPath { get; set; } = string.Empty;

        /// <summary>
        /// Shown on its own line at the top of the message when it is not empty.
        /// </summary>
        public string DebugMsg { get; set; } = string.Empty;

        private LabelData TitleMessage { get; set; } = new LabelData();

        public string extendText { get; set; } = string.Empty;

        public Finish()
        {
            InitializeComponent();
            // The label is bound to TitleMessage here, so Page_Loaded only needs to change its
            // Text.
            this.label.DataContext = TitleMessage;
            this.cpuLogo.Source = Install.GetLogoImage(ProductShape.Non);
        }

        /// <summary>
        /// ButtonNext_ClickAsync
        /// 「終了」ボタンクリック処理
        /// このProgramを終了する
        /// </summary>
        private void ButtonNext_ClickAsync(object sender, RoutedEventArgs e)
        {
            Log.InstallStep(string.Format("インストール完了画面を閉じる"), false);
            // An indeterminate checkbox launches nothing and just closes.
            if (!this.checkBoxStartApp.IsChecked.HasValue)
            {
                this.OnOk();
                return;
            }
            if (this.checkBoxStartApp.IsChecked.Value)
            {
                Log.InstallStep(string.Format("終了時にインストールしたアプリを起動するチェックON"), false);
                // File.Exists is false for a web address, so page addresses fall through to the
                // two string comparisons below.
                if (System.IO.File.Exists(this.StartAppPath))
                {
                    Log.InstallStep(string.Format("{0}の起動を開始", (object)this.StartAppPath), false);
                    // A low-integrity launch is tried first; the shell-execute start runs only
                    // when that call returns false.
                    if (!WinCtrl.CreateLowIntegrityProcess(this.StartAppPath))
                    {
                        ProcessStartInfo processStartInfo = new ProcessStartInfo()
                        {
                            UseShellExecute = true,
                            FileName = this.StartAppPath
                        };
                        try
                        {
                            // WorkingDirectory is not set, so the started program inherits this
                            // process's current directory, which is moved to the application's
                            // folder first.
                            Directory.SetCurrentDirectory(Path.GetDirectoryName(this.StartAppPath));
                            Process.Start(processStartInfo);
                        }
                        catch (Exception ex)
                        {
                            // A failed start is logged as an error, but the page still closes
                            // below.
                            Log.InstallStep(this.StartAppPath + "起動失敗：" + ex.Message, true);
                        }
                    }
                }
                else if (this.StartAppPath == "https://www.vendor.example/support/download_mdrive.html")
                    Process.Start(this.StartAppPath);
                else if (this.StartAppPath == "https://www.vendor.example/cad/mdrive/")
                    Process.Start(this.StartAppPath);
            }
            // Reached on every path, including a failed launch or a StartAppPath that matches
            // neither an existing file nor one of the two addresses, which is then ignored.
            this.OnOk();
        }

        /// <summary>
        /// GetStartUpProduct
        /// 起動する製品を探す
        /// <param name="installProductShapeList">インストールする製品リスト</param>
        /// </summary>
        private static ProductShape GetStartUpProduct(List<ProductShape> installProductShapeList)
        {
            // The priority order is As, Nenpinavi, AsCloud, then IxnerenDrive. If madricsuccess is
            // present and none of those are, the result is Non. A single product of any other
            // shape is returned as is.
            if (installProductShapeList.Exists((ProductShape s) => s == ProductShape.As))
            {
                return ProductShape.As;
            }
            else if (installProductShapeList.Exists((ProductShape s) => s == ProductShape.Nenpinavi))
            {
                return ProductShape.Nenpinavi;
            }
            else if (installProductShapeList.Exists((ProductShape s) => s == ProductShape.AsCloud))
            {
                return ProductShape.AsCloud;
            }
            else if (installProductShapeList.Exists((ProductShape s) => s == ProductShape.IxnerenDrive))
            {
                return ProductShape.IxnerenDrive;
            }
            else if (installProductShapeList.Exists((ProductShape s) => s == ProductShape.madricsuccess))
            {
                return ProductShape.Non;
            }
            else if (installProductShapeList.Count() == 1)
            {
                // Example: a list holding one shape outside the priority checks returns that
                // shape, while two such shapes, or an empty list, fall through to Non.
                return installProductShapeList.FirstOrDefault<ProductShape>();
            }
            return ProductShape.Non;
        }

        /// <summary>
        /// InstalledDir
        /// 製品のインストール先を探す
        /// <param name="productShape">製品シェイプ</param>
        /// </summary>
        private string InstalledDir(ProductShape productShape)
        {
            // Find returns the first product with this shape, or null when that shape was not
            // installed.
            InstallProduct installProduct = this.InstalledProductList.Find((InstallProduct product) => product.ProductIdShape == productShape);
            if (installProduct == null)
            {
                // Empty text means not installed; CheckStartUpApp uses it to move on to the next
                // candidate.
                return string.Empty;
            }
            return installProduct.installTargetDir;
        }

        /// <summary>
        /// 成功したプロダクトのリスト
        /// </summary>
        private List<ProductShape> GetSuccessProductShapeList()
        {
            if (this.SelectInstallProductShapeList == null)
            {
                // Null means there is nothing to report; every caller checks for it.
                return null;
            }
            if (this.ErrorProductShape == ProductShape.Non)
            {
                // ToList returns a new list, so callers can RemoveAll on the result without
                // changing SelectInstallProductShapeList.
                return this.SelectInstallProductShapeList.ToList();
            }
            // Example: selected [As, AsCloud] with ErrorProductShape AsCloud gives [As].
            return this.SelectInstallProductShapeList.Where((ProductShape productShape) => this.ErrorProductShape != productShape).ToList();
        }

        /// <summary>
        /// IsSuccessAsInstall
        /// As製品のインストール成功判定
        /// </summary>
        private bool IsSuccessAsInstall()
        {
            List<ProductShape> sucProductShapeList = this.GetSuccessProductShapeList();
            if (sucProductShapeList == null)
                return false;
            return sucProductShapeList.Exists((ProductShape s) => s == ProductShape.As);
        }

        /// <summary>
        /// CheckStartUpApp
        /// 起動できる製品を探す
        /// </summary>
        private bool CheckStartUpApp(out string startAppPath, out ProductShape startAppShape)
        {
            startAppPath = string.Empty;
            startAppShape = ProductShape.Non;
            string targetDir = string.Empty;

            // In offline mode no launch is offered, and Page_Loaded hides the checkbox.
            if (Offline.OfflineMode)
            {
                return false;
            }
            List<ProductShape> sucProductShapeList = this.GetSuccessProductShapeList();
            if (sucProductShapeList == null)
            {
                return false;
            }
            // Removals happen on this copy, so the loop bound taken from sucProductShapeList stays
            // fixed.
            List<ProductShape> checkProductShapeList = new List<ProductShape>(sucProductShapeList);
            // Each pass takes the highest-priority remaining shape and stops at the first one with
            // an install folder. Example: successes [As, Nenpinavi] with only Nenpinavi in
            // InstalledProductList. Pass one finds no folder for As and removes it, and pass two
            // returns Nenpinavi's folder. If no folder is found, targetDir stays empty.
            for (int i = 0; i <= sucProductShapeList.Count<ProductShape>(); i++)
            {
                startAppShape = Finish.GetStartUpProduct(checkProductShapeList);
                targetDir = this.InstalledDir(startAppShape);
                if (!string.IsNullOrEmpty(targetDir))
                {
                    break;
                }
                checkProductShapeList.Remove(startAppShape);
            }
            // The path is built even from an empty targetDir; only the existence check decides the
            // result.
            startAppPath = Config.StartupAppFilePath(targetDir, startAppShape);
            return System.IO.File.Exists(startAppPath);
        }

        /// <summary>
        /// インストール成功製品名のリスト
        /// </summary>
        private List<string> GetSuccessProductNames()
        {
            List<ProductShape> sucProductShapeList = this.GetSuccessProductShapeList();
            if (sucProductShapeList == null)
            {
                return new List<string>();
            }
            // Keeps only the successes that InstalledProductList also holds; GetSkipProductNames
            // keeps the complement. Example: successes [As, AsCloud] with only As installed
            // reports As as installed and AsCloud as unchanged.
            sucProductShapeList.RemoveAll((ProductShape shape) => !this.InstalledProductList.Exists((InstallProduct installed) => installed.ProductIdShape == shape));
            return sucProductShapeList.Select((ProductShape shape) => Config.GetProductName(shape)).ToList();
        }

        /// <summary>
        /// インストールしない製品名のリスト
        /// </summary>
        private List<string> GetSkipProductNames()
        {
            List<ProductShape> sucProductShapeList = this.GetSuccessProductShapeList();
            if (sucProductShapeList == null)
            {
                return new List<string>();
            }
            sucProductShapeList.RemoveAll((ProductShape shape) => this.InstalledProductList.Exists((InstallProduct installed) => installed.ProductIdShape == shape));
            return sucProductShapeList.Select((ProductShape shape) => Config.GetProductName(shape)).ToList();

        }

        /// <summary>
        /// Page_Loaded
        /// Pageロード処理
        /// 各種ラベルのセット
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            bool isError = this.ErrorProductShape != ProductShape.Non;
            if (isError)
            {
                Log.InstallStep(string.Format("インストール失敗画面を表示"), false);
                this.TitleMessage.Text = "インストールに失敗しました。";
            }
            else
            {
                Log.InstallStep(string.Format("インストール完了画面を表示"), false);
                if (Trial.TrialMode)
                {
                    Log.InstallStep(string.Format("体験版のインストール完了"), false);
                }
                this.TitleMessage.Text = "インストールは完了しました。";
            }
            // Starts the message with a blank line before any product lines.
            this.installedMessage.Inlines.Add(new LineBreak());
            if (!string.IsNullOrEmpty(this.DebugMsg))
            {
                this.installedMessage.Inlines.Add(this.DebugMsg);
                this.installedMessage.Inlines.Add(new LineBreak());
            }
            this.GetSuccessProductNames().ForEach(delegate (string name)
            {
                this.installedMessage.Inlines.Add(new Run(name + "は正常にインストールされました。" + Environment.NewLine)
                {
                    FontSize = 14.0
                });
            });
            this.GetSkipProductNames().ForEach(delegate (string name)
            {
                this.installedMessage.Inlines.Add(new Run(name + "は変更を行いませんでした。" + Environment.NewLine)
                {
                    FontSize = 14.0
                });
            });
            // A null ExceptionList adds no lines.
            if (this.ExceptionList != null)
            {
                this.ExceptionList.ForEach(delegate (string ex)
                {
                    this.installedMessage.Inlines.Add(new Run(ex + Environment.NewLine)
                    {
                        FontSize = 12.0,
                        Foreground = Brushes.Red
                    });
                });
            }

            if (isError)
            {
                string errorProductName = Config.GetProductName(this.ErrorProductShape);
                // The failed product is named in red on the page and also logged as an error.
                this.installedMessage.Inlines.Add(new Run(errorProductName + "は正常にインストールされませんでした。" + Environment.NewLine)
                {
                    FontSize = 14.0,
                    Foreground = Brushes.Red
                });
                Log.InstallStep(errorProductName + "は正常にインストールされませんでした。", true);
            }
            else if (Config.AccessRuleErrorFlg && this.IsSuccessAsInstall())
            {
                // This blue access-rights note appears only when nothing failed,
                // Config.AccessRuleErrorFlg is set and As is among the successes.
                string txt = string.Format("但し、他のユーザーアカウントに切り替えてA's（エース）をご利用になる{0}可能性がある場合は、本プログラムを閉じてから、「各種ツール」の「その他」{0}の「ﾌｧｲﾙｱｸｾｽ権限開放ﾂｰﾙ」を実行してください。{0}", Environment.NewLine);
                this.installedMessage.Inlines.Add(new Run(txt)
                {
                    FontSize = 14.0,
                    Foreground = Brushes.Blue
                });
            }
            // Added in every case, after the result lines.
            this.installedMessage.Inlines.Add(new Run("「終了」をクリックし、インストーラーを終了します。" + Environment.NewLine)
            {
                FontSize = 14.0
            });

            // 正常終了しない場合のメッセージ
            if (isError && Config.AloneInstallProduct == ProductShape.Non)
            {
                string txt2;
                // Shown only on failure when Config.AloneInstallProduct is Non. A new, non-trial
                // install gets the text suggesting a retry with an option turned off, and any
                // other case gets the general contact text.
                if (Trial.TrialMode || InstallMode != InstallMode.New)
                {
                    txt2 = string.Format("何度か繰り返しても正常に終了しない場合は、セキュリティ設定などが影響している可能性があります。{0}弊社担当までお問い合わせください。", Environment.NewLine);
                }
                else
                {
                    txt2 = string.Format("念のため環境引継ぎONの場合は、OFFにして再度インストールを実行して頂き、{0}正常に終了しない場合は、弊社担当までお問い合わせください。", Environment.NewLine);
                }
                this.installedMessage.Inlines.Add(new Run(txt2)
                {
                    FontSize = 14.0
                });
            }

            // The count is taken null-safely, so a null InstalledProductList hides the links and
            // leaves installedShape as Non.
            int installedCount = this.InstalledProductList == null ? 0 : this.InstalledProductList.Count;
            // Only the first installed product is checked to decide whether the Ixneren Drive links
            // are shown.
            ProductShape installedShape = installedCount > 0 ? this.InstalledProductList.First<InstallProduct>().ProductIdShape : ProductShape.Non;

            // インストールされた製品がAsCloudまたはMadricDrive、エラーが出た製品がAsCloudまたはMadricDriveでない場合は↓を表示
            if ((installedShape == ProductShape.AsCloud && this.ErrorProductShape != ProductShape.AsCloud) || (installedShape == ProductShape.IxnerenDrive && this.ErrorProductShape != ProductShape.IxnerenDrive))
            {
                // The links appear only when the first installed shape is AsCloud or IxnerenDrive
                // and that same shape did not fail; both links go through hlink_RequestNavigate.
                this.extendTextBlock.Inlines.Add(new Run("\nIxneren Driveの更新情報は"));
                Hyperlink hlink = new Hyperlink(new Run("こちら"));
                hlink.NavigateUri = new Uri("https://support.vendor-cloud.example/update_mdrive.html");
                hlink.RequestNavigate += new RequestNavigateEventHandler(hlink_RequestNavigate);
                this.extendTextBlock.Inlines.Add(hlink);
                this.extendHyperLinkText.Inlines.Add(new Run("Ixneren Driveの初期設定方法は"));
                Hyperlink hlink2 = new Hyperlink(new Run("こちら"));
                hlink2.NavigateUri = new Uri("https://support.vendor-cloud.example/data/2025/as_ixneren_drive.pdf");
                hlink2.RequestNavigate += new RequestNavigateEventHandler(hlink_RequestNavigate);
                this.extendHyperLinkText.Inlines.Add(hlink2);
            }

            // インストールプロセス完了後にStarterAppのボタン文言変更
            if (this.CheckStartUpApp(out string startAppPath, out ProductShape startAppShape))
            {
                // The file found by CheckStartUpApp is the default target; the branches below may
                // replace it with a page address or another executable.
                this.StartAppPath = startAppPath;
                if (Trial.TrialMode)
                {
                    this.checkBoxStartApp.Content = string.Format("{0} 体験版起動", Config.GetProductName(startAppShape));
                }
                else
                {
                    // Only these four shapes get the extra checks; every other shape keeps the
                    // found file and a plain launch label.
                    if (startAppShape == ProductShape.As || startAppShape == ProductShape.Nenpinavi || startAppShape == ProductShape.IxnerenDrive || startAppShape == ProductShape.AsCloud)
                    {
                        // productName is used only by IsDispUpdateIxnerenDriveVer below.
                        Config.GetUpdateMainProductVersionText(out string productName, this.InstalledProductList, startAppShape);
                        // 物件管理クラウドがインストール済みでMadric Driveが未インストールの場合は紹介ページ
                        if (Config.IsInstalledBukkenKanriCloud() && !Config.IsInstalledIxnerenDrive())
                        {
                            checkBoxStartApp.Content = "Ixneren Drive 紹介ページを開く";
                            // This address and the one below must stay identical to the literals
                            // compared in ButtonNext_ClickAsync, or the ticked checkbox will open
                            // nothing.
                            this.StartAppPath = "https://www.vendor.example/cad/mdrive/";
                        }
                        else if (Config.IsInstalledIxnerenDrive() && Config.IsDispUpdateIxnerenDriveVer(productName))
                        {
                            this.checkBoxStartApp.Content = "Ixneren Drive ダウンロードページを開く";
                            this.StartAppPath = "https://www.vendor.example/support/download_mdrive.html";
                        }
                        else if (Config.IsInstalledIxnerenDrive())
                        {
                            this.checkBoxStartApp.Content = "Ixneren Drive 起動";
                            
                            // When ReadInstallTargetDir yields empty text, StartAppPath keeps the
                            // file found by CheckStartUpApp.
                            Config.ReadInstallTargetDir(out string targetDir, ProductShape.IxnerenDrive);
                            if (!string.IsNullOrEmpty(targetDir))
                            {
                                this.StartAppPath = Config.StartupAppFilePath(targetDir, ProductShape.IxnerenDrive);
                            }
                        }
                        else
                        {
                            this.checkBoxStartApp.Content = string.Format("{0} 起動", Config.GetProductName(startAppShape));
                        }
                    }
                    else
                    {
                        this.checkBoxStartApp.Content = string.Format("{0} 起動", Config.GetProductName(startAppShape));
                    }
                }
                // The checkbox starts ticked, so the finish button launches the target unless the
                // user clears it.
                this.checkBoxStartApp.Visibility = System.Windows.Visibility.Visible;
                this.checkBoxStartApp.IsChecked = new bool?(true);
                return;
            }
            // Hidden keeps the checkbox's layout space, and the false value makes the finish
            // button only close.
            this.checkBoxStartApp.Visibility = Visibility.Hidden;
            this.checkBoxStartApp.IsChecked = new bool?(false);
        }

        /// <summary>
        /// hlink_RequestNavigate
        /// リンクをクリックしたらサポート宛ての場合は製品ごとのサポートのページを開く
        /// リンクをクリックしたら製品情報ページを開く
        /// </summary>
        private void hlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The clicked address is mapped to linkUrl; an empty result falls back to the support
            // top page below.
            WebLi.CallCheckSupportLicense(e.Uri.AbsoluteUri, out string linkUrl);
            if (string.IsNullOrEmpty(linkUrl))
            {
                linkUrl = "https://support.vendor-cloud.example/";
            }
            Process.Start(new ProcessStartInfo(linkUrl));
            // Marks the request handled after the launch, so the hyperlink does not route it any
            // further.
            e.Handled = true;
        }
    }
}
