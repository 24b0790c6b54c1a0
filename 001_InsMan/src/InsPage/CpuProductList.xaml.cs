/*
 * Lets the user choose and check an install folder, then hands one program package to the base
 * class install. The constructor fills the path box from the saved target folder, or from Config's
 * default when that folder is missing. On load, Mode and InstalledVer decide the title, guide
 * text, button caption, and whether the path can still be edited. buttonStart_ClickAsync runs
 * InputCheck, the free-space check and ResourceInstallStart in that order. EnableInputCtrl(false)
 * blurs and locks the page while work runs, and the SuccessEndProc override awaits every
 * OnEndInstall handler with the chosen folder.
 */
using InsMan.Cmn;
using Ionic.Zip;
using Microsoft.WindowsAPICodePack.Dialogs;
using MS.WindowsAPICodePack.Internal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Path = System.IO.Path;

namespace InsMan.InsPage
{
    /// <summary>
    /// CpuProductList.xaml の相互作用ロジック
    /// </summary>
    public partial class CpuProductList : InstallPage
    {
        private List<LocalInstallData> InstallDataList { get; set; }

        // プログレスバー初期化
        private void InitProgressBar()
        {
            // Each LabelData becomes the DataContext of its control, so later Text changes show
            // through binding; all progress parts start hidden until EnableInputCtrl(false) shows
            // them.
            this.ProgressText = new LabelData();
            this.progressInfo.DataContext = this.ProgressText;
            this.progressInfo.Visibility = Visibility.Hidden;

            this.PercentageText = new LabelData();
            this.PercentageInfo.DataContext = this.PercentageText;
            this.PercentageInfo.Visibility = Visibility.Hidden;

            this.progressBar.Visibility = Visibility.Hidden;
        }
        /// <summary>
        /// Set by the caller before the page loads; CpuProductList_Loaded reads it to pick the
        /// wording, and InputCheck asks about an existing folder only in New mode.
        /// </summary>
        public InstallMode Mode { get; set; } = InstallMode.New;
        /// <summary>
        /// Empty means no installed version. A non-empty value locks the path controls outside
        /// debug mode and appears in the update subtitle, e.g. "1.2" gives "Ver1.2→" followed by
        /// the installer version.
        /// </summary>
        public string InstalledVer { get; set; } = string.Empty;
        /// <summary>
        /// These three are bound to the title, guide text and start button in the constructor, so
        /// text set on load appears through binding.
        /// </summary>
        LabelData TitleLabel { get; set; } = new LabelData();
        LabelData SubTitleLabel { get; set; } = new LabelData();
        LabelData InstallButtonLabel { get; set; } = new LabelData();

        /// <summary>
        /// CpuProductListコンストラクタ
        /// </summary>
        public CpuProductList()
        {
            this.InitializeComponent();

            // プログレスバー初期化
            this.InitProgressBar();

            // VMデータ作成
            this.ErrorMessage = new LabelData();
            this.errorMessage.DataContext = this.ErrorMessage;

            // タイトル
            this.installerVerText.Text = Install.MakeTitleText();

            // 画像ロゴ
            this.cpuLogo.Source = Install.GetLogoImage(ProductShape.Non);

            // 保存先をデフォルトパスに更新
            this.textBoxSavePath_AsSV.Text = this.GetDefaultInstallPath(ProductShape.smartviewer);

            // Mode and InstalledVer are set after construction, so the wording that depends on
            // them is filled in on Loaded instead of here.
            this.Loaded += this.CpuProductList_Loaded;
            this.labelPath.DataContext = this.TitleLabel;
            this.labelSubMsg.DataContext = this.SubTitleLabel;
            this.buttonStart.DataContext = this.InstallButtonLabel;
        }
        /// <summary>
        /// 保存先をデフォルトパスに更新する
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        private string GetDefaultInstallPath(ProductShape shape)
        {
            // The saved folder is used only if it is non-empty and still exists; otherwise the
            // shape's default path from Config is returned.
            string path;
            Config.ReadInstallTargetDir(out path, shape);
            if (!string.IsNullOrEmpty(path) &&
                Directory.Exists(path))
            {
                return path;
            }

            return Config.GetDefaultInstallPath(shape);
        }
        private void CpuProductList_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribes first, because Loaded can fire again when the page is shown again, and
            // the setup must run only once.
            this.Loaded -= this.CpuProductList_Loaded;

            // A Mode outside these three cases leaves all three labels as they were.
            switch (this.Mode)
            {
                case InstallMode.New:
                    this.TitleLabel.Text = "インストール先の設定";
                    this.SubTitleLabel.Text = $"このフォルダにインストールするには「インストール」をクリックしてください。\r\n別のフォルダにインストールするには、インストール先を入力するか「参照」をクリックしてください。\r\nインストールを中止する場合は、右上の閉じるボタンをクリックしてください。";
                    this.InstallButtonLabel.Text = $"インストール";
                    break;
                case InstallMode.Update:
                    this.TitleLabel.Text = "アップデートの開始";
                    this.SubTitleLabel.Text = $"Ver{this.InstalledVer}→{Config.GetInstallerVer()}へのアップデートを行います。";
                    this.InstallButtonLabel.Text = $"アップデート";
                    break;
                case InstallMode.Repair:
                    this.TitleLabel.Text = "修復インストールの開始";
                    this.SubTitleLabel.Text = $"次のフォルダにインストールされているプログラムの修復を行います。\r\n別のフォルダにインストールするには、プログラムの追加と削除からアンインストールを行い、\r\n再度インストールを行ってください。\r\n修復インストールを中止する場合は、右上の閉じるボタンをクリックしてください。";
                    this.InstallButtonLabel.Text = $"修 復";
                    break;
            }

            // デバッグ既バージョン有りは入力欄復旧
            if (!Config.DebugMode)
            {
                // Example: an empty InstalledVer keeps the path box and browse button enabled, and
                // any version string disables both; in debug mode their enabled state is not
                // touched here.
                bool can_edit = string.IsNullOrEmpty(this.InstalledVer);
                this.textBoxSavePath_AsSV.IsEnabled = can_edit;
                this.buttonSelPath_AsSV.IsEnabled = can_edit;
            }
        }

        private void buttonSelPath_AsSV_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new CommonOpenFileDialog("保存先の選択")
            {
                IsFolderPicker = true,
            };
            // The folder picker starts at the current path, or at the Desktop when the box is
            // empty.
            string initial_dir = string.IsNullOrEmpty( this.textBoxSavePath_AsSV.Text ) ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : this.textBoxSavePath_AsSV.Text;
            dialog.InitialDirectory = initial_dir;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // With IsFolderPicker set, FileName holds the chosen folder; cancelling leaves the
                // box unchanged.
                this.textBoxSavePath_AsSV.Text = dialog.FileName; 
            }
        }
        // インストール先チェック
        private bool CheckInstallPath(string installTargetPath)
        {
            // Each failure writes its reason to ErrorMessage and returns false, which makes
            // InputCheck stop before any other check.
            if ( string.IsNullOrEmpty(installTargetPath ) )
            {
                this.ErrorMessage.Text = $"インストール先を指定してください";
                return false; 
            }
            // デバックモードチェック -> DLLが存在する場合は、ドライブチェック解除
            Config.CheckDebugMode();

            // 月管ドライブチェック
            string driveLetter;
            // CheckDebugMode runs first so that DebugMode is current here. In debug mode the drive
            // check is skipped; otherwise CanInstallPath can reject the path and supplies
            // driveLetter for the message.
            if (!Config.DebugMode && !WinCtrl.CanInstallPath(out driveLetter, installTargetPath))
            {
                string message = $"{driveLetter} 他のパスを指定してください。";
                this.ErrorMessage.Text = message;
                return false;
            }
            return true;

        }
        /// <summary>
        /// 入力情報チェック
        /// </summary>
        /// <returns></returns>
        private bool InputCheck()
        {
            // A failed path check keeps its own message, because ErrorMessage is cleared only
            // after the check passes.
            if(!this.CheckInstallPath(this.textBoxSavePath_AsSV.Text))
            {
                return false;
            }
            this.ErrorMessage.Text = string.Empty;

            //　保存先チェック
            if (Cmn.File.ExistTargetDir(this.textBoxSavePath_AsSV.Text))
            {
                // Only a new install asks about an existing folder; update and repair go ahead
                // into it, and answering No cancels the start.
                if ( Mode == InstallMode.New)
                {
                    // 既にあるディレクトリに新規インストールする場合は、インストールしてよいか聞く
                    var result = System.Windows.MessageBox.Show($"インストール先「{this.textBoxSavePath_AsSV.Text}」が既に存在しています。インストールを実行してもよろしいですか？", Install.MakeTitleText(), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    return result == MessageBoxResult.Yes;
                }
            }
            return true;
        }
        // インストール終了イベント
        public delegate Task EndInstallHandler(string installDir);
        public event EndInstallHandler OnEndInstall;
        public override async Task SuccessEndProc()
        {
            // Calls each handler with the chosen folder and waits for all of their tasks together.
            // Invoking the event directly would return only the last handler's task.
            await Task.WhenAll(
                        this.OnEndInstall
                            .GetInvocationList()
                            .OfType<EndInstallHandler>()
                            .Select(async x => await x(this.textBoxSavePath_AsSV.Text)));
        }

        /// <summary>
        /// Called with false to lock and blur the page during work, and with true to restore it.
        /// </summary>
        public override void EnableInputCtrl(bool enable)
        {
            //有効にするコントロール
            this.textBoxSavePath_AsSV.IsEnabled = enable;
            this.labelSubMsg.IsEnabled = enable;
            this.labelAsHosyu.IsEnabled = enable;
            this.buttonSelPath_AsSV.IsEnabled = enable;
            this.buttonStart.IsEnabled = enable;


            //プログレスリングをインデターミネイトモードする
            this.progressBar.IsIndeterminate = !enable;


            //エフェクトをかけるコントロール
            var blur = base.CtrlEffect(enable);
            this.labelPath.Effect = blur; //インストーラー説明
            this.errorMessage.Effect = blur;
            this.cpuLogo.Effect = blur;
            this.cpuBorder.Effect = blur;
            this.installerVerText.Effect = blur;
            this.textBoxSavePath_AsSV.Effect = blur;
            this.labelSubMsg.Effect = blur;
            this.labelAsHosyu.Effect = blur;
            this.buttonSelPath_AsSV.Effect = blur;
            this.buttonStart.Effect = blur;


            //プログレスバーを表示・非表示
            this.progressInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            this.PercentageInfo.Visibility = enable ? Visibility.Hidden : Visibility.Visible;
            this.progressBar.Visibility = enable ? Visibility.Hidden : Visibility.Visible;


            // デバッグ既バージョン有りは入力欄復旧
            if (!Config.DebugMode)
            {
                // Runs after the assignments above, so when a version is installed the path box
                // and browse button stay disabled even when enable is true.
                bool can_edit = string.IsNullOrEmpty(this.InstalledVer);
                this.textBoxSavePath_AsSV.IsEnabled = can_edit;
                this.buttonSelPath_AsSV.IsEnabled = can_edit;
            }

            //ベースのInstallPage_Codebehindの残りの操作抑止コントロール一括設定
            base.EnableInputCtrl(enable);
        }

        // 開始ボタン
        private async void buttonStart_ClickAsync(object sender, RoutedEventArgs e)
        {
            // InputCheck may show a dialog and set ErrorMessage; a false result returns without
            // starting anything.
            if (!this.InputCheck())
            {
                return;
            }

            // スマートビューワー製品
            var products = new List<InstallProduct>()
            {
                new InstallProduct(){ installTargetDir=this.textBoxSavePath_AsSV.Text , ProductIdShape = ProductShape.smartviewer,DataIdShape= DataShape.AsSmartViewer_Program,dataList=new List<Data>(){new Data(){dataPath=new List<DataPath>(){new DataPath(){localPath="InsMan.Data.SmartViewerData.zip"} },installVer=Config.GetInstallerVer() } }, text="プログラム"},
            };

            // デバック以外
            if (!Config.DebugMode)
            {
                // 修復なら解凍データのスペースチェックは不要（モードを渡せばGetNeedFileSizeが外す）
                // スペースチェック
                var spaceErrs = Install.CheckInstallFreeSpace(products, this.Mode);
                // Outside debug mode, CheckInstallFreeSpace gets the product list together with
                // Mode. Any returned error is shown, and the start stops there.
                if (0 < spaceErrs.Length)
                {
                    //エラーメッセージ表示
                    this.ErrorMessage.Text = spaceErrs.ToString();
                    return;
                }
            }


            // Hands the one-entry product list, whose data path is a resource-style zip name, to
            // the base class with the same shape used for the default path.
            await base.ResourceInstallStart(ProductShape.smartviewer, products);
        }

    }
}
