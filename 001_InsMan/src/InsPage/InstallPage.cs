/*
 * Drives installs from a WPF page: it prepares the machine, carries settings over from an older
 * install, downloads and extracts product archives, records what was installed, and then moves to
 * a finish or error page. InstallAllDataTaskAsync runs InstallProductTaskAsync once per selected
 * product shape, and ResourceInstallStart takes a shorter extract-only path. Every run brackets
 * its work with InitInstallAll and TermInstallAll, which subscribe the progress handlers and start
 * and stop the timers. Progress comes from the shared static counter Install.Step and from
 * InstallDataCountMax, so each step counted in CountInstallAllStepTaskAsync matches an
 * Install.Step increment made during copying. Failures are collected through Log, and the
 * pipelines check Log.ErrorExists at several points to decide whether to stop.
 */
using InsMan.Cmn;
using InsMan.InsPage;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;
using System.Windows.Navigation;
using File = InsMan.Cmn.File;


namespace InsMan.InsPage
{
    /// <summary>
    /// Base page for the install screens; subclasses override the virtual hooks for input control,
    /// install state, release note links and per-product success work.
    /// </summary>
    public class InstallPage : Page
    {
        /// <summary>
        /// When false, ResourceInstallStart skips the finish page and raises OnClosePageNavigated
        /// directly.
        /// </summary>
        public bool IsDispFinishPage { get; set; } = true;

        #region プロパティ

        // 次の画面
        public InstallPage NextPage { get; set; }

        // 前の画面
        public InstallPage PrevPage { get; set; }

        /// <summary>
        /// Multi-line status text that the download, analyse, extract and copy progress handlers
        /// rewrite on each callback.
        /// </summary>
        protected LabelData ProgressText { get; set; }

        /// <summary>
        /// Overall percentage text, computed from the current Install.Step by ConvTotalPercentage.
        /// </summary>
        protected LabelData PercentageText { get; set; }

        protected LabelData InstallInfoText { get; set; }

        protected LabelData NextButtonLabel { get; set; }

        protected LabelData ErrorMessage { get; set; }

        /// <summary>
        /// Total step count used as the denominator for overall progress; it must be set before any
        /// progress handler fires, because each handler divides by it.
        /// </summary>
        protected int InstallDataCountMax { get;set; }

        #endregion

        #region イベント処理

        // はいボタン処理
        public void OnOk()
        {
            // Raises the close event; the finish pages created in this class call this on their
            // own close, so closing them closes this page too.
            OnClosePageNavigated();
        }

        public void OnShutdown()
        {
            OnShutdownNavigated();
        }

        // 次へボタン処理
        public void OnNext()
        {
            OnNextPageNavigated();
        }

        // 戻る処理
        public void OnBack()
        {
            OnPrevPageNavigated();
            // The back event is raised before navigating, so subscribers run while this page is
            // still the current one; GoBack is skipped when the journal has no earlier entry.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        // ホームボタン処理
        public void OnHome()
        {
            OnHomeNavigated();
        }

        public void OnChanged(int pageNo)
        {
            OnPageChanged(pageNo);
        }

        // 非表示処理
        public void OnHidden()
        {
            OnHiddenPageNavigated();
        }


        /// <summary>
        /// Each event starts with an empty handler, so the On* methods can invoke it without
        /// checking for subscribers.
        /// </summary>
        public event ClosePageDelegate OnClosePageNavigated = () => { };

        public event PageChangeDelegate OnPageChanged = (int a) => { };

        public event HomeDelegate OnHomeNavigated = () => { };

        public event NextPageDelegate OnNextPageNavigated = () => { };

        public event PrevPageDelegate OnPrevPageNavigated = () =>{ };

        public event ShutdownDelegate OnShutdownNavigated = () => { };

        public event HiddenPageDelegate OnHiddenPageNavigated = () => { };

        #endregion

        #region 画面制御

        /// <summary>
        /// 入力コントロール変更
        /// </summary>
        /// <param name="enable">ture:入力有効 false:入力無効</param>
        /// <returns>blur効果定義</returns>
        protected BlurEffect CtrlEffect(bool enable)
        {
            // Blur used to show disabled input: radius 0 when enabled (no visible blur), a
            // Gaussian radius of 5 when disabled.
            var effect = new BlurEffect();
            effect.KernelType = KernelType.Gaussian;
            effect.Radius = enable ? 0 : 5;
            return effect;
        }


        /// <summary>
        /// 入力コントロール変更
        /// </summary>
        /// <param name="enable">trueで入力有効 falseで入力無効</param>
        public virtual void EnableInputCtrl(bool enable)
        {
        }

        /// <summary>
        /// インストール中かどうか（サブクラスでオーバーライドする）
        /// </summary>
        public virtual bool IsInstallNow()
        {
            // The base page is never installing; subclasses that run installs report their own
            // state.
            return false;
        }

        /// <summary>
        /// インストール終了時の処理（サブクラスでオーバーライドする）
        /// </summary>
        public virtual void EndInstall()
        {
        }


        /// <summary>
        /// 終了画面の表示（エラー）
        /// </summary>
        protected void DispErrorPage(ProductShape errorProductShape, InstallMode installMode)
        {
            // Undoes the install state first (end hook, sleep prevention off, inputs on) so the
            // error page is shown on a page that is usable again.
            EndInstall();
            WinCtrl.DeterWindowsSleepOFF();
            EnableInputCtrl(true);

            // The error page receives every error Log has collected, plus the shape of the product
            // that failed and the install mode.
            var page = new Finish()
            {
                ErrorProductShape = errorProductShape,
                ExceptionList = Log.GetAllError(),
                InstallMode = installMode
            };

            // Closing the error page closes this page as well, through OnOk.
            page.OnClosePageNavigated += (() =>
            {
                OnOk();
            });

            NavigationService.Navigate(page);
        }

        /// <summary>
        /// 終了画面の表示（正常終了）
        /// </summary>
        /// <param name="selectInstallProductShapeList">対象インストール製品</param>
        protected void DispFinishPage( List<ProductShape> selectInstallProductShapeList, List<InstallProduct> installedProductList, InstallPage page = null)
        {
            // The labels are set to final values before navigating, because the last progress
            // callback may have left a lower percentage.
            ProgressText.Text = "完了";
            PercentageText.Text = "100%";

            var page2 = new Finish()
            {
                InstalledProductList = installedProductList,
                SelectInstallProductShapeList = selectInstallProductShapeList
            };

            page2.OnClosePageNavigated += (() =>
            {
                OnOk();
            });

            // The timing text is added to the finish page only in debug mode, while the same
            // timings are always written to the install log below.
            if (Config.DebugMode) page2.DebugMsg += " DL時間:" + Install.DownloadTimeToString();
            if (Config.DebugMode) page2.DebugMsg += " 展開時間:" + Install.ExtractTimeToString();

            Log.InstallStep(String.Format("インストール実測：ダウンロード {0}", Install.DownloadTimeToString()), false);
            Log.InstallStep(String.Format("インストール実測：解凍 {0}", Install.ExtractTimeToString()), false);
            Log.InstallStep(String.Format("インストール実測：環境引継ぎ {0}", Install.CopyTimeToString()), false);
            Log.InstallStep(String.Format("インストール実測：全体 {0}", Install.InstallTimeToString()), false);

            // A caller can pass another page whose NavigationService should carry the navigation;
            // by default this page navigates itself.
            if (page == null)
            {
                NavigationService.Navigate(page2);
            }
            else
            {
                page.NavigationService.Navigate(page2);
            }
        }

        #endregion


        /// <summary>
        /// Shared by the copy step and the step count, so both use the same four template folders
        /// and agree on how many Install.Step increments the copy makes.
        /// </summary>
        private bool GetTakeOverPremagiInfo(out string[] dirNames, out string outputDirPath, List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            dirNames = null;
            outputDirPath = string.Empty;
            // There is nothing to carry over without overwrite paths, a source folder, or a
            // Designer product in the list; in each of these cases the outputs stay null and
            // empty.
            if (overwritePaths == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(overwritePaths.pmagic))
            {
                return false;
            }
            var designerProduct = installProductList.Find(p => p.ProductIdShape == ProductShape.Designer);
            if (designerProduct == null)
            {
                return false;
            }
            // 引き継ぎ先
            outputDirPath = designerProduct.installTargetDir;
            // プレマジ引き継ぎ対象ディレクトリ
            dirNames = new string[]
            {
                "MyTemplate",
                "Template",
                "Template（2階）",
                "Template（3階）",
            };
            return true;
        }

        // みつもりフレスティの環境引き継ぎ
        private async Task<bool> CopyInstalledOldFlestyData(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            // Returns false without copying when there are no overwrite paths, no Flesty product,
            // or no target folder for that product.
            if (overwritePaths == null)
            {
                return false;
            }

            var flestyProduct = installProductList.Find(p => p.ProductIdShape == ProductShape.Flesty);
            if (flestyProduct == null)
            {
                return false;
            }
            if (string.IsNullOrEmpty(flestyProduct.installTargetDir))
            {
                return false;
            }

            // The directory copy below is not wrapped in a try block, so an exception from it
            // leaves this method, while errors from the system file copy are only logged.
            Log.InstallStep(string.Format("みつもりフレスティの環境引継ぎ開始:{0}", overwritePaths.flesty), false);

            // みつもりフレスティ環境の引き継ぎ
            await File.CopyDirectoryTaskAsyncProgress(
                overwritePaths.flesty,
                flestyProduct.installTargetDir, null, null);

            // システムファイル環境の引き継ぎ
            if (!String.IsNullOrEmpty(overwritePaths.flestySystemFile))
            {
                // The system file goes into the root of the install folder under its original file
                // name, for example a source file named X.ini becomes installTargetDir\X.ini.
                if (System.IO.File.Exists(overwritePaths.flestySystemFile))
                {
                    string iniFilePath = Path.Combine(flestyProduct.installTargetDir, Path.GetFileName(overwritePaths.flestySystemFile));
                    try
                    {
                        File.CreateDir(Path.GetDirectoryName(iniFilePath));
                        await File.CopyFile(overwritePaths.flestySystemFile, iniFilePath);
                    }
                    catch (Exception ex)
                    {
                        Log.InstallStep(ex.Message, true);
                    }
                }
            }

            Log.InstallStep(string.Format("みつもりフレスティの環境引継ぎ完了:{0}", overwritePaths.flesty), false);
            return true;
        }

        // 指定ファイルをバックアップディレクトリにコピー
        public async Task<bool> CopyAsBkupFiles(string installTargetDir, List<string> targetFilePaths)
        {
            // Backups go into installTargetDir\BACKUP_S\ followed by a folder named with the
            // format yyyyMMdd_HHmm, so two backups started in the same minute share one folder.
            var backupDirNowPath = Path.Combine(installTargetDir, "BACKUP_S", DateTime.Now.ToString("yyyyMMdd_HHmm"));
            File.CreateDir(backupDirNowPath);
            // Only the listed files are copied, and the result of that copy is this method's
            // result.
            return await File.CopyTargetFilesTaskAsync(installTargetDir, backupDirNowPath, targetFilePaths);
        }

        // リフォームシミュ・マイホームパレットユーザーデータ回収
        private async Task<bool> CopyReformOrMyhomePaletteUserData(string installTargetDir, string overwriteDir, ProductShape productShape)
        {
            // Any exception from the copies is logged as an error and turns into false, and the
            // copies after the failing one are not attempted.
            try
            {
                if (string.IsNullOrEmpty(overwriteDir))
                {
                    return false;
                }
                // Source and target share the same app subfolder, so overwriteDir\App\UserData is
                // copied to installTargetDir\App\UserData, and likewise for UserData.mdb.
                var appDirName = Config.InstallAppDirName(productShape);

                // UserDataフォルダ
                var fromDir = Path.Combine(overwriteDir, appDirName, "UserData");
                var toDir = Path.Combine(installTargetDir, appDirName, "UserData");
                await File.CopyDirectoryTaskAsyncProgress(fromDir, toDir, null, null);

                // UserData.mdb
                var dataPath = Path.Combine(overwriteDir, appDirName, "UserData.mdb");
                var mdbPath = Path.Combine(installTargetDir, appDirName, "UserData.mdb");
                // The parent folder is created first, so the .mdb copy does not depend on the
                // UserData folder copy having created it.
                File.CreateDir(Path.GetDirectoryName(mdbPath));
                await File.CopyFile(dataPath, mdbPath);

                // Reform also carries its Data0 folder and Data0.mdb; MyHomePalette carries only
                // UserData.
                if (productShape == ProductShape.Reform)
                {
                    // Data0フォルダ
                    var fromData0Dir = Path.Combine(overwriteDir, appDirName, "Data0");
                    var toData0Dir = Path.Combine(installTargetDir, appDirName, "Data0");
                    await File.CopyDirectoryTaskAsyncProgress(fromData0Dir, toData0Dir, null, null);

                    // Data0.mdb
                    var data0Path = Path.Combine(overwriteDir, appDirName, "Data0.mdb");
                    var mdb0Path = Path.Combine(installTargetDir, appDirName, "Data0.mdb");
                    File.CreateDir(Path.GetDirectoryName(mdb0Path));
                    await File.CopyFile(data0Path, mdb0Path);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep(e.Message, true);
                return false;
            }
        }

        // バックアップ対象ファイルリスト
        private async Task<List<string>> GetBackupAsUserDataListTaskAsync(List<InstallProduct> installProductList)
        {
            // バックアップ強制スキップ（debug.iniに記載）
            if (!Config.AsUserDataBkup)
            {
                // Returning null here also keeps the extra step out of
                // CountInstallAllStepTaskAsync, which tests this method for null.
                Log.InstallStep(String.Format("A'sユーザーデータバックアップ処理の強制スキップ"), false);
                return null;
            }

            // Only the first A's or Nenpinavi product in the list is considered.
            var targetProduct = installProductList.Find(product => product.ProductIdShape == ProductShape.As || product.ProductIdShape == ProductShape.Nenpinavi);
            if (targetProduct == null)
            {
                return null;
            }

            try
            {
                var result = await Config.GetAsBkupFilePathsTaskAsync(targetProduct.installTargetDir);
                // An empty list is turned into null, so callers only have to test for null.
                if (result.Count <= 0)
                {
                    return null;
                }
                return result;
            }
            catch (Exception e)
            {
                // An exception is logged as an error and also yields null, so
                // InstallProductTaskAsync later stops through its Log.ErrorExists check.
                Log.InstallStep(e.Message, true);
            }
            return null;
        }

        // A'sユーザーデータバックアップ
        private async Task<bool> BackupAsUserData(List<InstallProduct> installProductList)
        {
            //対象製品のみ取得
            var targetInstallProduct = installProductList.Find(product => product.ProductIdShape == ProductShape.As || product.ProductIdShape == ProductShape.Nenpinavi);
            if (targetInstallProduct == null)
            {
                return false;
            }

            // The file list is looked up again here instead of being reused from the step count,
            // and the same lookup yields the same null or non-null outcome.
            List<string> targetFilePaths = await GetBackupAsUserDataListTaskAsync(installProductList);
            if (targetFilePaths == null)
            {
                return false;
            }
            if (targetFilePaths.Count <= 0)
            {
                // 対象データなし
                return false;
            }
            // 事前に対象ファイルのみをBACKUP_Sフォルダにコピー
            Log.InstallStep(String.Format("A'sバックアップ対象ファイルのコピー開始"), false);
            // This increment matches the one step that CountInstallAllStepTaskAsync adds when the
            // backup list is not null.
            Install.Step++;
            if (!await CopyAsBkupFiles(targetInstallProduct.installTargetDir, targetFilePaths))
            {
                return false;
            }
            Log.InstallStep(String.Format("A'sバックアップ対象ファイルのコピー完了"), false);
            return true;
        }

        // マイホームパレット・リフォームシミュレーションの環境引き継ぎ
        private async Task<bool> CopyInstalledOldMyhomePaletteData(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, OptionInstall optionType)
        {
            // Only one product is handled: when the list contains Reform, MyHomePalette is never
            // reached.
            if (overwritePaths == null)
            {
                return false;
            }
            // The result of the user data copy is not checked; a failure inside it only shows up
            // as a logged error, and this method still returns true.
            var reformProduct = installProductList.Find(p => p.ProductIdShape == ProductShape.Reform);
            if (reformProduct != null)
            {
                if (string.IsNullOrEmpty(reformProduct.installTargetDir))
                {
                    return false;
                }
                Log.InstallStep(string.Format("リフォームシミュレーションの環境引継ぎ開始:{0}", overwritePaths.reform), false);
                // リフォームシミュの環境引き継ぎ
                await CopyReformOrMyhomePaletteUserData(reformProduct.installTargetDir, overwritePaths.reform, ProductShape.Reform);
                Log.InstallStep(string.Format("リフォームシミュレーションの環境引継ぎ完了:{0}", overwritePaths.reform), false);
                return true;
            }
            var myhomepaletteProduct = installProductList.Find(p => p.ProductIdShape == ProductShape.MyHomePalette);
            if (myhomepaletteProduct != null)
            {
                if (string.IsNullOrEmpty(myhomepaletteProduct.installTargetDir))
                {
                    return false;
                }
                Log.InstallStep(string.Format("マイホームパレットの環境引継ぎ開始:{0}", overwritePaths.myhomepalette), false);

                // マイホームパレットの環境引き継ぎ
                await CopyReformOrMyhomePaletteUserData(myhomepaletteProduct.installTargetDir, overwritePaths.myhomepalette, ProductShape.MyHomePalette);
                Log.InstallStep(string.Format("マイホームパレットの環境引継ぎ完了:{0}", overwritePaths.myhomepalette), false);

                return true;
            }
            return false;
        }

        // プレマジの環境引き継ぎ
        private async Task<bool> CopyInstalledPremagiData(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            // Returns false when GetTakeOverPremagiInfo finds no overwrite paths, no source
            // folder, or no Designer product.
            if (overwritePaths == null)
            {
                return false;
            }
            // プレマジ引き継ぎ対象ディレクトリ
            string installTargetDir;
            string[] premagiDirNames;
            if (!GetTakeOverPremagiInfo(out premagiDirNames, out installTargetDir, installProductList, overwritePaths))
            {
                return false;
            }

            Log.InstallStep(string.Format("プレマジの環境引継ぎ開始:{0}", overwritePaths.pmagic), false);

            // Each template folder is copied from pmagic\Name to
            // installTargetDir\DesignerAppDir\Name.
            var programDirName = Config.InstallAppDirName(ProductShape.Designer);
            foreach (var dirName in premagiDirNames)
            {
                // One step for each of the four folders, which matches the count
                // CountInstallAllStepTaskAsync adds for them.
                Install.Step++;
                var fromDir = Path.Combine(overwritePaths.pmagic, dirName);
                var toDir = Path.Combine(installTargetDir, programDirName, dirName);
                await File.CopyDirectoryTaskAsyncProgress(fromDir, toDir, null, null);
            }

            Log.InstallStep(string.Format("プレマジの環境引継ぎ完了:{0}", overwritePaths.pmagic), false);
            return true;
        }

        // A's物件データのバックアップ
        private async Task<bool> CopyInstalledData(List<InstallProduct> installProductList)
        {
            // Works on the property database inside the existing install folder, so it runs before
            // extraction can overwrite it.
            var targetProduct = installProductList.Find(pro => pro.ProductIdShape == ProductShape.As || pro.ProductIdShape == ProductShape.Nenpinavi);
            if (targetProduct == null)
            {
                return false;
            }
            var fromPath = Path.Combine(targetProduct.installTargetDir, "CGBK", "DATA", "D00_BUKKEN.mdb");
            // Having no database yet is not an error; the method just reports false.
            if (!System.IO.File.Exists(fromPath))
            {
                return false;
            }

            // バックアップ（日時付き）
            var bkupFileName = string.Format("D00_BUKKEN_BK{0}.mdb", DateTime.Now.ToString("yyyyMMddHHmmss"));
            // The copy sits next to the original, named D00_BUKKEN_BK followed by a 14-digit time
            // stamp down to seconds, so each run makes a new file.
            var toPath = Path.Combine(targetProduct.installTargetDir, "CGBK", "DATA", bkupFileName);

            if (!await File.CopyFile(fromPath, toPath))
            {
                return false;
            }

            // ログの生成
            Log.InstallStep(string.Format("インストール先の「D00_BUKKEN.mdb」をバックアップ「{0}」", bkupFileName), false);

            return true;
        }

        // A's AD1ユーザーデータのバックアップ
        private async Task<bool> CopyInstalledAD1Data(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            // Returns false when there are no overwrite paths, no AD1 paths, or no A's or
            // Nenpinavi product.
            if (overwritePaths == null)
            {
                return false;
            }
            if (overwritePaths.ad == null)
            {
                return false;
            }

            var asProduct = installProductList.Find(p => p.ProductIdShape == ProductShape.As || p.ProductIdShape == ProductShape.Nenpinavi);
            if (asProduct == null)
            {
                return false;
            }

            //コピー実施のチェック
            bool CopySetting = !String.IsNullOrEmpty(overwritePaths.ad.setting);
            // The three parts are independent: each runs only when its own source path is not
            // empty.
            bool CopyBukken = !String.IsNullOrEmpty(overwritePaths.ad.bukken);
            bool CopyBukkenSkip = !String.IsNullOrEmpty(overwritePaths.ad.bukkenSkip);

            //AD1ユーザーデータの取り込み
            if (CopySetting)
            {
                // The settings part makes three copies from the same source folder and does not
                // change Install.Step here.
                Log.AD1SettingCopyStart();
                //D_ImageSetting：A'sデータシステム設定
                await Install.CopyAD1Setting(asProduct.installTargetDir, overwritePaths.ad.setting);
                //D_BukkenSysSetting：A'sデータシステム設定
                await Install.CopyAD1BukkenSysSetting(asProduct.installTargetDir, overwritePaths.ad.setting);
                //refLst：A's初期表示レイアウト
                await Install.CopyAD1Reflest(asProduct.installTargetDir, overwritePaths.ad.setting);
                Log.AD1SettingCopyEnd();
            }
            if (CopyBukken)
            {
                // One step for each folder copy, which matches the +1 CountInstallAllStepTaskAsync
                // adds for bukken and for bukkenSkip.
                Install.Step++;
                Log.AD1BukkenCopyStart();
                //CGBK\DATA：A'sデータ物件データ
                string setdir = Path.Combine(asProduct.installTargetDir, "CGBK", "DATA");
                // The property data goes into CGBK\DATA, while the bukkenSkip data below goes into
                // the top-level DATA folder.
                await File.CopyDirectoryTaskAsyncProgress(overwritePaths.ad.bukken, setdir, null, null);
                Log.AD1BukkenCopyEnd();
            }
            if (CopyBukkenSkip)
            {
                Install.Step++;
                Log.AD1BukkenSkipCopyStart();
                //DATA：A'sデータ物件データ
                string setdir = Path.Combine(asProduct.installTargetDir, "DATA");
                await File.CopyDirectoryTaskAsyncProgress(overwritePaths.ad.bukkenSkip, setdir, null, null);
                Log.AD1BukkenSkipCopyEnd();
            }

            return true;
        }


        #region リソースのインストール処理

        public async Task<bool> ResourceInstallStart(ProductShape productShape, List<InstallProduct> installProductList)
        {
            // Inputs are disabled before the null check and again after the debug-mode check.
            EnableInputCtrl(false);
            if (installProductList == null)
            {
                return false;
            }

            Config.CheckDebugMode();

            // In this path the step total is the sum of dataPath counts over all data entries,
            // without the doubling and extras of CountInstallAllStepTaskAsync; products with no
            // data list count 0.
            EnableInputCtrl(false);
            //ファイル数をしてProgressを変化
            PercentageText.Text = "0%";

            //進捗率初期化
            InitInstallAll();

            // インストール工程数
            InstallDataCountMax =
                installProductList.Select(pro => pro.dataList == null ? 0 : pro.dataList.Select(data => data.dataPath.Count()).Sum()).Sum();

            // フォルダ作成
            CreateInstallDirs(installProductList);

            //ゴミお掃除
            await CleanUpInstallDir(productShape, installProductList);

            // インストール処理
            List<InstallProduct> installedProductList = new List<InstallProduct>();
            // Products without a data list are skipped and not added to installedProductList.
            foreach (var data in installProductList)
            {
                if (data.dataList != null)
                {
                    // The first failed extraction shows the error page for that product and ends
                    // the run, so later products are not extracted and nothing is registered.
                    if (!await Install.ExtractTaskAsync(data, data.installTargetDir))
                    {
                        DispErrorPage(data.ProductIdShape, InstallMode.Non);
                        return false;
                    }
                    else
                    {
                        //インストール完了した成果物を記録
                        installedProductList.Add(data);
                    }
                }
            }

            // インストール情報の記録
            await RegInstallProductInfo(productShape, installProductList, InstallMode.Non, null, OptionInstall.Non);

            //製品毎の成功時の処理
            await SuccessEndProc();

            //インストール完了時の終了処理
            TermInstallAll();

            //終了画面を表示する場合
            if (IsDispFinishPage)
            {

                // The finish page lists only the products actually extracted, under the one shape
                // this method was given.
                DispFinishPage(new List<ProductShape>() { productShape }, installedProductList);
            }
            else
            {
                //終了画面表示抜けるところからの処理
                OnClosePageNavigated();
            }
            return true;
        }

        #endregion

        #region オフラインインストール処理

        public async Task<bool> OfflineInstallStart(List<LocalInstallData> dataList, List<ProductShape> installProductShapeList, List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths)
        {
            // An offline install is always a New-mode install with no option type, and the local
            // data list is passed on for maintenance limits.
            return await InstallAllDataTaskAsync(installProductShapeList, installProductList, overwritePaths, InstallMode.New, dataList, OptionInstall.Non);
        }

        #endregion

        public void CreateInstallDirs(List<InstallProduct> installProductList)
        {
            foreach (var data in installProductList)
            {
                // Every target folder is created before the clean-up and download steps, which
                // expect the folder to exist.
                File.CreateDir(data.installTargetDir);
            }
        }

        private async Task<bool> CallFinalDisposal(List<InstallProduct> installedProductList)
        {
            // Only an A's or Nenpinavi install has a post-install module; for any other product
            // the step reports success.
            var installProduct =
                installedProductList.Find(
                    p => p.ProductIdShape == ProductShape.As || p.ProductIdShape == ProductShape.Nenpinavi);
            if (installProduct == null)
            {
                return true;
            }
            var installDir = Path.Combine(installProduct.installTargetDir, Config.InstallAppDirName(installProduct.ProductIdShape));
            var filePath = Path.Combine(installDir, "AdjustInstall.exe");
            // AdjustInstall.exe is preferred; if it is absent, MergeBuhinIni.exe is used without
            // checking that it exists, and Install.CallModule gets that path.
            if (!System.IO.File.Exists(filePath))
            {
                filePath = Path.Combine(installDir, "MergeBuhinIni.exe");
            }
            return await Install.CallModule(filePath);
        }

        #region 製品毎の成功時の処理
        /// <summary>
        /// Runs after registration and before TermInstallAll in ResourceInstallStart; the base
        /// version does nothing.
        /// </summary>
        public virtual async Task SuccessEndProc()
        {
            //各製品毎の独自の処理を記述
            return;
        }
        #endregion

        private async Task CleanUpInstallDir(ProductShape poductShape,  List<InstallProduct> installProductList)
        {
            if (installProductList == null)
            {
                return;
            }
            // Only the product whose shape matches the one being installed has its target folder
            // cleaned.
            var installProduct = installProductList.Find(p => p.ProductIdShape == poductShape);
            if (installProduct == null)
            {
                return;
            }
            await InsMan.Cmn.Zip.CleanUpTmpFileTaskAsync(installProduct.installTargetDir);
        }

        /// <summary>
        /// Returns false when there is no local data or no entry for this shape, and otherwise
        /// returns the save result from Config.
        /// </summary>
        private static bool SaveInstalledMaintenanceLimit(string installTargetDir, ProductShape productShape, List<LocalInstallData> localDataList)
        {
            if (localDataList == null)
            {
                return false;
            }
            var localInstallData = localDataList.Find(data => data.shape == productShape);
            if (localInstallData == null)
            {
                return false;
            }
            return Config.SaveMaintenanceLimit(localInstallData.MaintenanceLimit, installTargetDir, productShape);
        }
        
        /// <summary>
        /// リリースノートのリンクを追加
        /// </summary>
        /// <param name="installProductShapeList"></param>
        /// <param name="releaseNoteDataList"></param>
        protected void MakeNewReleaseNoteLink(List<ProductShape> installProductShapeList, List<ReleaseNoteData> releaseNoteDataList)
        {
            foreach (var shape in installProductShapeList)
            {
                // Shapes without a release note, or whose note has a blank path, get no link.
                var releaseNoteData = releaseNoteDataList.Find(d => d.ProductIdShape == shape);
                if (releaseNoteData == null)
                {
                    continue;
                }

                if (string.IsNullOrWhiteSpace(releaseNoteData.path))
                {
                    continue;
                }

                // The Uri constructor throws on a path that is not an absolute URI.
                var link = new Hyperlink()
                {
                    NavigateUri = new Uri(releaseNoteData.path)
                };
                link.Inlines.Add(releaseNoteData.text);
                // Clicking the link opens it through hyperlinkPrivacy_RequestNavigate instead of
                // navigating inside this page.
                link.RequestNavigate += this.hyperlinkPrivacy_RequestNavigate;

                // The base page discards the link; a subclass has to override
                // AddNewReleaseNoteLink to show it.
                AddNewReleaseNoteLink(link);
            }
        }

        protected virtual void AddNewReleaseNoteLink(Hyperlink link)
        {
            // 特にしない。サブクラスでオーバーライドする。
        }

        #region インストールデータ設定

        private bool ResotrDesignerActivationType(string activationType, InstallMode installMode)
        {
            // The activation type is written back only during an update, and only when it is USB,
            // compared case-insensitively; any other value is left to the new install.
            if (installMode != InstallMode.Update)
            {
                return false;
            }
            if (string.Compare(activationType, "USB", true) != 0)
            {
                return false;
            }
            return Config.RegDesignerActivationType(activationType);
        }

        private bool BackupDesignerActivationType(out string activationType, InstallMode installMode)
        {
            activationType = string.Empty;
            if (installMode != InstallMode.Update)
            {
                return false;
            }
            // Outside Update mode the out value stays empty and nothing is read.
            return Config.ReadDesignerActivationType(out activationType);
        }

        private async Task<bool> CopyOldProductFileTaskAsync(ProductShape productShape, List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, OptionInstall optionType)
        {
            // CopyTimeCheck times only this carry-over step, and DispFinishPage logs that time as
            // the environment carry-over time.
            Install.CopyTimeCheck.Start();
            // The helpers' return values are ignored; success of this step is decided only by
            // whether Log holds an error afterwards.
            switch (productShape)
            {
                case ProductShape.As:
                case ProductShape.Nenpinavi:
                    await CopyInstalledData(installProductList);
                    await CopyInstalledAD1Data(installProductList, overwritePaths);
                    break;

                case ProductShape.Flesty:
                    await CopyInstalledOldFlestyData(installProductList, overwritePaths);
                    break;

                case ProductShape.Designer:
                    await CopyInstalledPremagiData(installProductList, overwritePaths);
                    break;

                case ProductShape.Reform:
                case ProductShape.MyHomePalette:
                    await CopyInstalledOldMyhomePaletteData(installProductList, overwritePaths, optionType);
                    break;
            }
            // Shapes not listed in the switch copy nothing and still pass, unless earlier errors
            // are already in Log.
            Install.CopyTimeCheck.Stop();

            return !Log.ErrorExists();
        }

        private async Task<bool> DownloadInstallFileTaskAsync(List<InstallProduct> installProductList)
        {
            // Offline installs use data already on disk, so there is nothing to download and the
            // step always passes.
            if (Offline.OfflineMode)
            {
                //オフラインモード時はダウンロード不要
                return true;
            }

            Log.InstallStep("全てのインストールデータ（ZIPファイル）のダウンロードを開始", false);
            foreach (var data in installProductList)
            {
                if (data.dataList != null)
                {
                    // The first failed download ends the loop, so later products are not
                    // downloaded.
                    if (!await Install.DownloadResumeTaskAsync(data))
                    {
                        return false;
                    }
                }
            }
            Log.InstallStep("全てのインストールデータ（ZIPファイル）のダウンロードを完了", false);
            return true;
        }
        
        private async Task<bool> DownloadAndCheckInstallationTaskAsync(List<InstallProduct> installProductList)
        {
            if (Offline.OfflineMode)
            {
                //オフラインモード時はダウンロード不要
                return true;
            }

            // Runs before any carry-over or archive download, so a failed check stops the install
            // before the old environment is touched.
            Log.InstallStep("全てのInstallation.exeのダウンロードと実行チェックを開始", false);
            foreach (var data in installProductList)
            {
                if (data.dataList != null)
                {
                    if (!await Install.DownloadAndCheckSecurityInstallation(data))
                    {
                        return false;
                    }
                }
            }
            Log.InstallStep("全てのInstallation.exeのダウンロードと実行チェックを完了", false);
            return true;
        }

        private async Task<bool> ExtractInstallFileTaskAsync(List<InstallProduct> installProductList)
        {
            foreach (var data in installProductList)
            {
                if (data.dataList != null)
                {
                    // ini書き換え抑制リスト読み込み
                    Dictionary<string, string> iniList =
                        Config.GetOverWriteIgnoreList(data.ProductIdShape, data.installTargetDir);
                    // The ini list read just above is passed to extraction so that settings named
                    // there are not overwritten.
                    if (!await Install.ExtractResumeTaskAsync(data, data.installTargetDir, iniList))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 製品情報の登録
        /// </summary>
        /// <param name="productShape"></param>
        /// <param name="installProductList"></param>
        /// <param name="installMode"></param>
        /// <param name="localDataList"></param>
        /// <param name="optionType"></param>
        /// <returns></returns>
        private async Task RegInstallProductInfo(ProductShape productShape, List<InstallProduct> installProductList, InstallMode installMode, List<LocalInstallData> localDataList, OptionInstall optionType)
        {
            // windows環境に依存する情報はパレットやフレスティ等では、
            // プログラム本体を入れるデータを元にインストール
            var mainDataShape = Config.GetMainProgramDataShape(productShape);
            // Registration is tied to the product whose data id matches the main program data for
            // this shape; if none is found, only the installed product info below is saved.
            var installProduct = installProductList.Find(p => p.DataIdShape == mainDataShape);
            if (installProduct != null)
            {
                // アップデート以外の場合はインストール先とWindows環境の情報を登録する
                if (installMode != InstallMode.Update)
                {
                    // During an update the install folder and the Windows registration are already
                    // in place, so only the later steps run.
                    Config.RegInstallTargetDir(installProduct.installTargetDir, productShape);
                    Install.RegInstallInfoToWindows(installProduct.installTargetDir, installProduct, installMode);
                }
                SaveInstalledMaintenanceLimit(installProduct.installTargetDir, productShape, localDataList);

                // オフラインモードかどうかを記憶する
                var data = MakeInstallerData(Offline.OfflineMode, productShape, optionType);
                // The saved installer data records whether this was an offline install and, for
                // MyHomePalette or Reform, the option type.
                Config.SaveInstallerData(installProduct.installTargetDir, productShape, data);
                if (Offline.OfflineMode)
                {
                    // Offline installs also get the silent install files copied into the install
                    // folder.
                    await CopySilentInstallModlue(installProduct.installTargetDir, productShape);
                }
            }

            // インストール製品情報をインストール毎に製品情報ファイルに記録
            Config.SaveInstalledProductInfo(installProductList, productShape);
        }

        // バージョンのテキストから数値比較用の数値を得る
        private bool GetNumValueFromVersionText(out int verNumValue, string verText)
        {
            // Joins all parts without the dots, so "1.2.10" becomes 1210; a part that is not a
            // digit, such as "x64", or a joined number above int.MaxValue makes parsing fail.
            var tempArray = verText.Split('.');
            StringBuilder verNumText = new StringBuilder();
            //ピリオドを外して文字列連結
            foreach (var t in tempArray)
            {
                verNumText.Append(t);
            }
            return int.TryParse(verNumText.ToString(), out verNumValue);
        }

        // バージョンのテキストをピリオド区切りの数値ごとに比較
        private int CompareVersionText(string t1, string t2)
        {
            var parts1 = t1.Split('.');
            var parts2 = t2.Split('.');
            // Parts are compared as numbers, one by one, and a missing or non-numeric part counts
            // as 0, so "1.2" equals "1.2.0" and "1.10" is greater than "1.9".
            for (int i = 0; i < Math.Max(parts1.Length, parts2.Length); i++)
            {
                int n1 = 0;
                int n2 = 0;
                if (i < parts1.Length) int.TryParse(parts1[i], out n1);
                if (i < parts2.Length) int.TryParse(parts2[i], out n2);
                if (n1 != n2)
                {
                    return n1.CompareTo(n2);
                }
            }
            return 0;
        }

        private List<string> MakeVersionTextList(List<InstallProduct> installProductList)
        {
            List<string> verTextList = new List<string>();
            // Collects each distinct installVer over every data entry of every product; a product
            // with a null data list would throw here.
            installProductList.ForEach(d=>
                d.dataList.ForEach(p =>
                {
                    //重複はしない
                    if (!verTextList.Exists(v => v == p.installVer))
                    {
                        verTextList.Add(p.installVer);
                    }
                })
            );
            //大小比較する文字列へ変更
            verTextList.Sort((t1, t2) =>
            {
                int v1;
                int v2;

                // Parsing is only a test: text that cannot become an int goes after all numeric
                // versions, and two numeric versions are then compared part by part.
                var success1 = GetNumValueFromVersionText(out v1, t1);
                var success2 = GetNumValueFromVersionText(out v2, t2);

                if (!success1 && !success2)
                {
                    return 0;
                }
                if (!success1)
                {
                    return 1;
                }
                if (!success2)
                {
                    return -1;
                }
                // Example: "1.2.9" and "1.2.10" both parse, and the third parts 9 < 10 put "1.2.9"
                // first.
                return CompareVersionText(t1, t2);
            });
            return verTextList;
        }

        private List<int> MakeDataIdTextList(List<InstallProduct> installProductList)
        {
            // Ids are sorted ascending, and duplicate ids stay in the list.
            var dataIdList = installProductList.Select(d => d.dataId).ToList();
            dataIdList.Sort();
            return dataIdList;
        }

        private List<InstallProduct> SortDataIdOrderInstallProductList(List<int> dataIdList, List<InstallProduct> installProductList)
        {
            var dataIdInstallProductList = new List<InstallProduct>();
            // Find returns the first product with each id, so when two products share an id, the
            // first one appears twice and the second does not appear.
            dataIdList.ForEach(id => dataIdInstallProductList.Add(installProductList.Find(d => d.dataId == id))
            );
            return dataIdInstallProductList;
        }

        private List<InstallProduct> SplitDataListInstallProductList(List<InstallProduct> installProductList)
        {
            var splitDataListInstallProductList = new List<InstallProduct>();
            installProductList.ForEach(d =>
                d.dataList.ForEach(p =>
                {
                    // Each copy ends up holding exactly one data entry, so one product with three
                    // data entries becomes three products.
                    var newIns = new InstallProduct(d);
                    newIns.dataList.Clear();
                    newIns.dataList.Add(p);
                    splitDataListInstallProductList.Add(newIns);
                })
            );

            return splitDataListInstallProductList;
        }

        private List<List<InstallProduct>> SortVerGroupInstallProductList(List<string> verTextList, List<InstallProduct> installProductList)
        {
            var verInstallProductList = new List<List<InstallProduct>>();
            // One group per version in the sorted order, holding the split products whose only
            // data entry has that version; a version with no match gives an empty group.
            verTextList.ForEach(v =>
                verInstallProductList.Add(
                installProductList.Where(d =>
                    d.dataList?[0]?.installVer == v).ToList()
                )
            );
            return verInstallProductList;
        }

        /// <summary>
        /// 製品ごとのID順へ並び変え、1データずつの製品に分割した上で
        /// バージョン別の製品リストのリストに並び変え（同一バージョンのグループごとに保有）
        /// </summary>
        /// <param name="verInstallProductList"></param>
        /// <param name="installProductList"></param>
        private void SortIdGroupVerOrderToVerGroupIdOrderInstallProductList(out List<List<InstallProduct>> verInstallProductList, List<InstallProduct> installProductList)
        {
            // On any exception the whole unsplit list is used as one group, so the install still
            // runs, in the original order.
            try
            {
                Log.InstallStep("インストール順番の並び替え開始", false);

                //手順1.全データのバージョンのリストをつくる。
                List<string> verTextList = MakeVersionTextList(installProductList);

                //手順2.全IDのリストをつくる
                List<int> dataIdList = MakeDataIdTextList(installProductList);

                //手順3. ID順（配列順）の製品リストを作る
                List<InstallProduct> dataIdInstallProductList = SortDataIdOrderInstallProductList(dataIdList, installProductList);

                //手順4. 製品リストを一つの製品データしか含まないように分ける。
                List<InstallProduct> splitDataListInstallProductList = SplitDataListInstallProductList(dataIdInstallProductList);

                //手順5. setupver順にグループを作る
                verInstallProductList = SortVerGroupInstallProductList(verTextList, splitDataListInstallProductList);

                Log.InstallStep("インストール順番の並び替え終了", false);
            }
            catch (Exception ex)
            {
                // The fallback single group still counts as the last group, so activation restore
                // and the post-install module still run once.
                verInstallProductList = new List<List<InstallProduct>>();
                verInstallProductList.Add(installProductList);
                Log.InstallStep(ex.Message, true);
            }
        }
        #endregion

        /// <summary>
        /// 1製品のインストールに必要な処理
        /// </summary>
        /// <param name="installProductList"></param>
        /// <returns></returns>
        public async Task<bool> InstallProductTaskAsync(ProductShape productShape, List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, InstallMode installMode, List<LocalInstallData> localDataList, OptionInstall optionType)
        {
            // フォルダ作成
            CreateInstallDirs(installProductList);
            //お掃除
            await CleanUpInstallDir(productShape, installProductList);

            // Errors logged by the clean-up, or earlier in the run, stop the product before
            // anything is downloaded.
            if (Log.ErrorExists())
            {
                return false;
            }

            if (!await DownloadAndCheckInstallationTaskAsync(installProductList))
            {
                return false;
            }

            // Carry-over runs only for a New install and before the archive download, so the
            // backups and copies reflect the old environment before extraction.
            if (installMode == InstallMode.New)
            {
                // 旧Ver環境の引き継ぎ
                if (!await CopyOldProductFileTaskAsync(productShape, installProductList, overwritePaths, optionType))
                {
                    return false;
                }
            }

            if (!await DownloadInstallFileTaskAsync(installProductList))
            {
                return false;
            }

            // The activation type is read before extraction so it can be written back after the
            // last version group has been extracted.
            string designerActivationType = null;
            if (productShape == ProductShape.Designer)
            {
                BackupDesignerActivationType(out designerActivationType, installMode);
            }

            //A'sユーザーデータのバックアップ
            if (productShape == ProductShape.As ||
                productShape == ProductShape.Nenpinavi)
            {
                // The backup result is ignored; only a logged error stops the install here.
                await BackupAsUserData(installProductList);
                if (Log.ErrorExists())
                {
                    return false;
                }
            }

            // バージョンごとに並び替え
            List<List<InstallProduct>> VerInstallProductList;
            // Afterwards each group holds one version's data, ordered by data id, and the groups
            // go from the oldest to the newest version.
            SortIdGroupVerOrderToVerGroupIdOrderInstallProductList(out VerInstallProductList, installProductList);

            // Versions are extracted in ascending order, so a newer version's files overwrite
            // those of an older one.
            for (int i = 0; i < VerInstallProductList.Count; i++)
            {
                var installProducts = VerInstallProductList[i];

                //ダウンロードされた製品をインストール
                if (!await ExtractInstallFileTaskAsync(installProducts))
                {
                    return false;
                }

                // 最後のバージョンで
                if (i == VerInstallProductList.Count - 1)
                {
                    // アクティベーションタイプを戻す
                    if (productShape == ProductShape.Designer)
                    {
                        // Restoring and the post-install module happen only once, after the newest
                        // version has been extracted and before that group is registered.
                        ResotrDesignerActivationType(designerActivationType, installMode);
                    }
                    // インストール後処理実行
                    if (!await CallFinalDisposal(installProductList))
                    {
                        // The post-install module gets the full product list, not just the last
                        // group.
                        return false;
                    }
                }

                // 製品の情報を登録
                await RegInstallProductInfo(productShape, installProducts, installMode, localDataList, optionType);
            }

            // Even when every step passed, any error logged along the way makes the product fail.
            return !Log.ErrorExists();
        }

        /// <summary>
        /// 全体のインストール工程数を求める
        /// </summary>
        private async Task<int> CountInstallAllStepTaskAsync(List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, InstallMode installMode)
        {
            // 旧バージョンコピー＆インストールファイルの圧縮解除 ファイル数
            int countMax = installProductList.Select(pro => pro.dataList.Select(data => data.dataPath.Count()).Sum()).Sum() * 2;
            // The base count is twice the number of archive paths, and in New mode the carry-over
            // steps are added: one per AD1 setting folder name, one each for bukken and
            // bukkenSkip, and one per Premagi template folder.
            if (installMode == InstallMode.New)
            {
                // A'sユーザーデータ設定
                var product = installProductList.Find(p => p.ProductIdShape == ProductShape.As || p.ProductIdShape == ProductShape.Nenpinavi);
                if (product != null && overwritePaths?.ad != null)
                {
                    // mdb
                    if (!string.IsNullOrEmpty(overwritePaths.ad.setting))
                    {
                        // Example: with three values in AD1SettingDir, a source setting folder
                        // adds 3 steps.
                        countMax += Enum.GetNames(typeof(AD1SettingDir)).Count();
                    }
                    if (!string.IsNullOrEmpty(overwritePaths.ad.bukken))
                    {
                        countMax += 1;
                    }
                    if (!string.IsNullOrEmpty(overwritePaths.ad.bukkenSkip))
                    {
                        countMax += 1;
                    }
                }
                // 引継ぎプレマジ
                string[] premajiDirNames;
                string tempPath;
                // With a Designer product and a Premagi source, this adds 4, one for each template
                // folder.
                if (GetTakeOverPremagiInfo(out premajiDirNames, out tempPath, installProductList, overwritePaths))
                {
                    // 引継ぎtemplateツリー
                    countMax += premajiDirNames.Length;
                }
            }            
            // The backup step is counted in every mode, matching BackupAsUserData, which runs
            // whenever the product is A's or Nenpinavi.
            if(await GetBackupAsUserDataListTaskAsync(installProductList) != null)
            {
                countMax += 1;
            }
            // Example: two data entries with 3 paths each give 12; a New install with bukken and
            // the backup list adds 2, so the total is 14.
            return countMax;
        }
        /// <summary>
        /// Must run before any download, copy or extraction, because it resets Install.Step to 0
        /// and connects the progress callbacks to this page.
        /// </summary>
        private void InitInstallAll()
        {
            //マクロになにかあったときのためにエラーページはクリア
            Log.ClearCashError();
            // Keeps the machine from sleeping until TermInstallAll or DispErrorPage turns this
            // off.
            WinCtrl.DeterWindowsSleepON();

            Install.Step = 0;
            // Handlers are added with += and are never removed in this class.
            Install.OnDownloadProgressChanged += DonwloadProgressChanged;
            Install.OnAnalyseProgressChanged += AnalyseProgressChanged;
            Install.OnExtractProgressChanged += ExtractProgressChanged;
            File.OnCopyProgressChanged += CopyProgressChanged;

            Log.InstallStart();

            Install.InstallTimeCheck.Start();
        }

        /// <summary>
        /// The final stop of InstallTimeCheck gives the overall time that is logged here and again
        /// by DispFinishPage.
        /// </summary>
        private void TermInstallAll()
        {
            EndInstall();
            WinCtrl.DeterWindowsSleepOFF();
            EnableInputCtrl(true);

            Install.InstallTimeCheck.Stop();
            Log.InstallEnd(Install.InstallTimeToString());
        }

        // OSをチェックしてOSのbitに合った物件DLの実行ファイルを残す
        private void CheckOSBitSelectIxnerenDriveBit(ref List<InstallProduct> installProductList, List<ProductShape> installProductShapeList)
        {
            // Architecture is detected from these markers inside installVer, not from a separate
            // field.
            const string x86 = ".x86";
            const string x64 = ".x64";

            // The first shape that has no matching product ends the scan, so shapes after it keep
            // both architectures.
            foreach (var shape in installProductShapeList)
            {
                // IxnerenDrive also matches products with the AsCloud id, so both are found by one
                // search.
                ProductShape IxnerenDriveShape = shape == ProductShape.IxnerenDrive ? ProductShape.AsCloud : shape;
                // Selecting IxnerenDrive also matches products filed under AsCloud.
                var product = installProductList.Find(p => p.ProductIdShape == shape || p.ProductIdShape == IxnerenDriveShape);
                if (product == null)
                {
                    return;
                }
                int index = installProductList.FindIndex(p => p.ProductIdShape == shape || p.ProductIdShape == IxnerenDriveShape);
                // Only IxnerenDrive and AsCloud are filtered; on a 64-bit OS the .x86 entries are
                // removed, otherwise the .x64 entries.
                if (shape == ProductShape.IxnerenDrive || shape == ProductShape.AsCloud)
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        // FindAll returns a new list, so removing from dataList while looping over
                        // it does not disturb the loop.
                        foreach (var data in product.dataList.FindAll(x => x.installVer.IndexOf(x86) != -1))
                        {
                            product.dataList.Remove(data);
                            installProductList[index].dataList.Remove(data);
                        }

                    }
                    else
                    {
                        foreach (var data in product.dataList.FindAll(x => x.installVer.IndexOf(x64) != -1))
                        {
                            product.dataList.Remove(data);
                            installProductList[index].dataList.Remove(data);
                        }
                    }
                }
            }
        }

        public async Task<bool> InstallAllDataTaskAsync(List<ProductShape> installProductShapeList, List<InstallProduct> installProductList, OverwriteSettingPaths overwritePaths, InstallMode installMode, List<LocalInstallData> localDataList, OptionInstall optionType)
        {
            // A null list returns false before any UI or install state is changed.
            if (installProductList == null)
            {
                return false;
            }

            // Inputs stay disabled until TermInstallAll or DispErrorPage re-enables them.
            EnableInputCtrl(false);

            // インストール情報
            ProgressText.Text = "インストール準備中...";
            PercentageText.Text = "0%";

            //進捗率揃える初期化
            InitInstallAll();

            //OSをチェックしてOSのbitに合った物件DLの実行ファイルを残す
            CheckOSBitSelectIxnerenDriveBit(ref installProductList, installProductShapeList);

            // インストール工程数取得
            InstallDataCountMax = await CountInstallAllStepTaskAsync(installProductList, overwritePaths, installMode);

            // リリースノートダウンロード
            if (!Offline.OfflineMode)
            {
                var releaseNoteDataList = await Config.DownloadReleaseNotesTaskAsync();
                MakeNewReleaseNoteLink(installProductShapeList, releaseNoteDataList);
            }

            //製品ごとにインストールする製品のリストを取り出して処理を行う
            foreach (var shape in installProductShapeList)
            {
                // Products filed under AsCloud are installed together with IxnerenDrive.
                ProductShape IxnerenDriveShape = shape == ProductShape.IxnerenDrive ? ProductShape.AsCloud : shape;
                // Each selected shape is installed with its own products, and IxnerenDrive also
                // takes the products filed under AsCloud.
                var installProducts = installProductList.FindAll(p => p.ProductIdShape == shape || p.ProductIdShape == IxnerenDriveShape);
                // The first failed shape shows the error page and ends the run; shapes already
                // done stay installed.
                if (!await InstallProductTaskAsync(shape, installProducts, overwritePaths, installMode, localDataList, optionType))
                {
                    DispErrorPage(shape, installMode);
                    return false;
                }
            }

            //インストール完了時の終了処理;
            TermInstallAll();

            //CPU情報ファイル取得して保管（途中失敗でも止めない）
            if (installMode == InstallMode.New)
            {
                // オンラインかSHNのとき
                if (Offline.OfflineMode == false ||
                    Config.Enterprise == EnterpriseShape.SHN)
                {
                    // CPU information is sent only for New installs that are online or belong to
                    // the SHN enterprise.
                    CPUInfo.Install();
                }
            }

            // The finish page receives the whole list, including products filtered by
            // architecture.
            DispFinishPage(installProductShapeList, installProductList);
            return true;
        }

        public async Task<bool> CopySilentInstallModlue(string installTargetDir, ProductShape productShape)
        {
            // Source files come from DATA\File\<shape name> under the installer's own folder,
            // where the folder name is the enum name of the product shape.
            var baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var selectSaveDir = Enum.GetName(typeof(ProductShape), productShape);

            // The copy result is not checked; the method always reports true.
            await File.CopyDirectoryTaskAsync(Path.Combine(baseDir, "DATA", "File", selectSaveDir), installTargetDir, null, null, false);

            return true;
        }

        private InstallerData MakeInstallerData(bool offlineMode, ProductShape productShape, OptionInstall optionType)
        {
            var option = OptionInstall.Non;

            // Only MyHomePalette and Reform keep the given option type; every other product
            // records Non.
            if (productShape == ProductShape.MyHomePalette ||
                productShape == ProductShape.Reform)
            {
                option = optionType;
            }

            return new InstallerData()
            {
                NetType = offlineMode ? NetConnectionType.Offline : NetConnectionType.Online,
                Option = option
            };
        }

        /// <summary>
        /// Maps a percentage inside one step to an overall percentage: each step gets 100 /
        /// maxStep, earlier steps count in full, and the in-step part is percentage / maxStep using
        /// integer division. Example: maxStep 10, step 3, 50% gives 10 × 2 + 5 = 25%.
        /// </summary>
        private void ConvTotalPercentage(ref int percentage, int nowStep, int maxStep)
        {
            //1.1工程あたりの進捗率
            double maxPro = 100 / (double)maxStep;

            //2.現在の工程内の進捗率
            double nowPro = percentage == 0 ? 0 : percentage / maxStep;

            //3.(1工程あたり×現在までのstep)+2.
            double calc = maxPro * (nowStep - 1);

            // Before the first Install.Step increment, step 0 makes (nowStep - 1) negative, so the
            // result is clamped to 0.
            percentage = (int)(calc + nowPro);
            if(percentage < 0)
            {
                percentage = 0;
            }

        }

        private void CopyProgressChanged(int now, int max)
        {
            // A copier that reports more than its total is capped at 100% for this step.
            if (max <= now)
            {
                now = max;
            }

            // Example: 30 of 120 files copied gives 25% for this step, which the status text shows
            // next to the overall figure.
            int progressPercentage = max <= 0 ? 0 : (int)((double)now / (double)max * 100.0);
            int percentage = progressPercentage;

            //進捗率を変換
            ConvTotalPercentage(ref progressPercentage, Install.Step, InstallDataCountMax);

            PercentageText.Text = string.Format("{0}%", progressPercentage);

            StringBuilder sb = new StringBuilder();
            sb.Append("旧環境をバックアップ中...");
            // The status shows the in-step percentage and the current step out of the total, for
            // example " 25% (3/14)".
            sb.AppendFormat(" {0}% ({1}/{2})", percentage, Install.Step, InstallDataCountMax);
            ProgressText.Text = sb.ToString();

        }

        /// <summary>
        /// For AsVR, VRayServer, AsCloud and IxnerenDrive only the data text is shown; other
        /// products show the product name first.
        /// </summary>
        private string MakeInstallingMessage(InstallProduct info)
        {
            // Example: a data entry whose product is not one of the four listed shows the product
            // name, a space, then the data text and a trailing space.
            StringBuilder result = new StringBuilder();
            // The product is resolved from the data id shape, so the choice depends on which
            // product owns the data, not on ProductIdShape.
            ProductShape selectShape = Config.GetProductShape(info.DataIdShape);
            switch (selectShape)
            {
                case ProductShape.AsVR:
                case ProductShape.VRayServer:
                case ProductShape.AsCloud:
                case ProductShape.IxnerenDrive:
                    // データの説明のみを表示。
                    break;
                default:
                    // 通常はインストール対象の製品名（データではない）を表示。
                    result.Append(Config.ProductName(info.DataIdShape));
                    result.Append(" ");
                    break;

            }
            result.Append(info.text);
            result.Append(" ");
            return result.ToString();
        }

        protected void ExtractProgressChanged(object sender, ExtractProgressEventArgs e, int nowCount, int maxCount, InstallProduct info)
        {
            // A zero or negative maximum shows 0% instead of dividing by zero.
            int progressPercentage = maxCount <= 0 ? 0 : (int)((double)nowCount / (double)maxCount * 100.0);
            int percentage = progressPercentage;

            //進捗率を変換
            ConvTotalPercentage(ref progressPercentage, Install.Step, InstallDataCountMax);

            PercentageText.Text = string.Format("{0}%", progressPercentage);

            StringBuilder sb = new StringBuilder();
            // The version line is taken from the first data entry, with the architecture marker
            // removed by Install.RemoveArchitecture.
            sb.AppendLine("バージョン：" + Install.RemoveArchitecture(info.dataList[0]?.installVer));
            sb.AppendLine(this.MakeInstallingMessage(info));
            sb.Append("インストール中...");
            sb.AppendFormat(" {0}% ({1}/{2})", percentage, Install.Step, InstallDataCountMax);
            ProgressText.Text = sb.ToString();
        }
        protected void DonwloadProgressChanged(object sender, DownloadProgressChangedEventArgs e, InstallProduct info, string downloadVer)
        {
            // The WebClient event already gives a 0–100 percentage, which is then mapped onto the
            // overall scale.
            int progressPercentage = e.ProgressPercentage;
            int percentage = progressPercentage;

            //進捗率を変換
            ConvTotalPercentage(ref progressPercentage, Install.Step, InstallDataCountMax);

            PercentageText.Text = string.Format("{0}%", progressPercentage);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("バージョン：" + Install.RemoveArchitecture(downloadVer));
            sb.AppendLine(this.MakeInstallingMessage(info));
            sb.Append("ダウンロード中...");
            sb.AppendFormat(" {0}% ({1}/{2})", percentage, Install.Step, InstallDataCountMax);
            ProgressText.Text = sb.ToString();
        }

        protected void AnalyseProgressChanged(InstallProduct info, string installVerText)
        {
            // Analysis has no inner progress, so the overall bar shows the start of the current
            // step.
            int percentage = 0;

            //進捗率を変換
            ConvTotalPercentage(ref percentage, Install.Step, InstallDataCountMax);

            PercentageText.Text = string.Format("{0}%", percentage);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("バージョン：" + Install.RemoveArchitecture(installVerText));
            sb.AppendLine(this.MakeInstallingMessage(info));
            sb.Append("ダウンロードファイル確認中...");
            ProgressText.Text = sb.ToString();
        }

        public void InitEvent()
        {
            // This also removes the empty default handler, so OnNext throws NullReferenceException
            // until a handler is added again.
            OnNextPageNavigated = null;
        }

        /// <summary>
        /// 修復インストールの場合は再インストールするメンテナンス情報を作る
        /// </summary>
        /// <param name="productShape"></param>
        /// <param name="liInfoList"></param>
        /// <param name="mode"></param>
        public static async Task<List<InstallProduct>> MakeRepairProductDataList(ProductShape productShape, List<LiInfo> liInfoList, RepairMode mode)
        {
            int licenseId;
            // Each lookup that fails (license id, matching license info, install folder) returns
            // null, which callers must treat as "no repair possible".
            if (!Config.LoadInstalledLicenseId(out licenseId, productShape, string.Empty))
            {
                return null;
            }

            LiInfo info = liInfoList.Find(p => p.LicenseId == licenseId);
            if (info == null)
            {
                return null;
            }

            string installDir;
            if (!Config.ReadInstallTargetDir(out installDir, productShape))
            {
                //インストールされていない！！
                return null;
            }
            // インストール済みのものを取得
            List<InstallProduct> installedList;
            // The return value is ignored; installedList is whatever
            // Config.LoadInstalledProductInfo writes to it.
            Config.LoadInstalledProductInfo(out installedList, installDir, productShape, true);

            InstallProductConfig config = new InstallProductConfig();
            // The current install configuration is downloaded, so repair needs a network
            // connection.
            InstallProduct temp = await config.DownloadInstallConfigTaskAsync((int)productShape, false);

            List<InstallProduct> resultList = new List<InstallProduct>();

            // 最小修復・修復アップデート用のデータ群を得る
            Install.GetRepairProductDataList(ref resultList, temp, info, installedList);

            // The minimal repair keeps only program data and drops the other data such as content.
            if (mode == RepairMode.Program)
            {
                // 最小修復用のため、プログラム本体以外を除去する
                resultList.RemoveAll(p => !Config.IsProgramData(p.DataIdShape));
            }

            // 修復先インストールを、指定した場所に変更
            foreach (InstallProduct data in resultList)
            {
                // Every repaired item is pointed at the existing install folder, whatever folder
                // the downloaded config names.
                data.installTargetDir = installDir;
            }

            Log.InstallStep(String.Format("{0}へを{1}をライセンスID「{2}」の設定で修復インストールを選択", installDir, Config.GetProductName(productShape), info.LicenseId), false);

            return resultList;
        }

        public void hyperlinkPrivacy_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Log.InstallStep("更新内容を開く", false);
            try
            {
                // Opens the link with the shell's default handler instead of inside the installer
                // window.
                Process.Start(e.Uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                // A failure to open is logged with the false flag used for ordinary steps.
                Log.InstallStep(ex.Message, false);
            }
            // Marking the event handled stops WPF from also navigating the page to the link.
            e.Handled = true;
        }
    }
}
