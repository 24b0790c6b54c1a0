/*
 * Builds per-product install lists from downloaded product trees and licenses, sizes and downloads
 * the data archives, and installs each archive by running a per-version Installation.exe before
 * and after unzipping it into the install directory. The download, copy and extract steps share
 * the static Step counter and four stopwatches. They also raise static progress events that the
 * window pages subscribe to. For each archive the order is: run the module with event Before,
 * unpack, run the module with event After, copy the module to the Uninstall folder, then delete
 * the temporary folder. Disk-space checks, AD1 settings copies, Windows uninstall registration and
 * WPF helpers for the dialog window, title, logo and license text sit alongside.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Threading;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;

using System.Windows.Media.Imaging;

namespace InsMan.Cmn
{
    /// <summary>
    /// Declared static so it can host the WaitForExitAsync extension method on Process. Every field
    /// and property here is static, so counters, caches and stopwatches are shared by every call
    /// for the lifetime of the process.
    /// </summary>
    public static class Install
    {
        /// <summary>
        /// One file name serves two places: the per-version module under the product's app-data
        /// version folder, and the copy kept in the Uninstall folder that DoUninstall later runs.
        /// </summary>
        private const string installationModuleName = "Installation.exe";
        private const string updateDataCheckModulename = "cpuupdateinstallData.txt";
        /// <summary>
        /// Subfolder of the install directory that DeleteTempData removes after each archive has
        /// been installed successfully.
        /// </summary>
        private const string tmpDirName = "installtemp";

        /// <summary>
        /// The stopwatches are started and stopped per file and never reset here, so these strings
        /// show the running total. For example, extracts of 70 s and 50 s print 00:02:00. The hh
        /// field holds only the hours part, so a 25-hour total prints 01:00:00.
        /// </summary>
        public static string ExtractTimeToString() { return ExtractTimeCheck.Elapsed.ToString(@"hh\:mm\:ss"); }
        public static string DownloadTimeToString() { return DownloadTimeCheck.Elapsed.ToString(@"hh\:mm\:ss"); }
        public static string CopyTimeToString() { return CopyTimeCheck.Elapsed.ToString(@"hh\:mm\:ss"); }
        public static string InstallTimeToString() { return InstallTimeCheck.Elapsed.ToString(@"hh\:mm\:ss"); }

        /// <summary>
        /// A standalone product setting takes precedence over trial mode. The five product branches
        /// differ only in which product name is inserted, and the trial suffix appears only when no
        /// standalone product is set.
        /// </summary>
        public static string MakeTitleText()
        {
            if (Config.AloneInstallProduct == ProductShape.AsVR)
            {
                return string.Format("{0} インストーラー Ver {1} ", Config.GetProductName(ProductShape.AsVR), Config.GetInstallerVer());
            }
            else if (Config.AloneInstallProduct == ProductShape.VRayServer)
            {
                return string.Format("{0} インストーラー Ver {1} ", Config.GetProductName(ProductShape.VRayServer), Config.GetInstallerVer());
            }
            else if (Config.AloneInstallProduct == ProductShape.AsCloud)
            {
                return string.Format("{0} インストーラー Ver {1} ", Config.GetProductName(ProductShape.AsCloud), Config.GetInstallerVer());
            }
            else if (Config.AloneInstallProduct == ProductShape.IxnerenDrive)
            {
                return string.Format("{0} インストーラー Ver {1} ", Config.GetProductName(ProductShape.IxnerenDrive), Config.GetInstallerVer());
            }
            else if (Config.AloneInstallProduct == ProductShape.smartviewer)
            {
                return string.Format("{0} インストーラー Ver {1} ", Config.GetProductName(ProductShape.smartviewer), Config.GetInstallerVer());
            }
            else if (Trial.TrialMode)
            {
                return string.Format("インストーラー Ver {0} 体験版", Config.GetInstallerVer());
            }
            else
            {
                return string.Format("インストーラー Ver {0}", Config.GetInstallerVer());
            }
        }
        /// <summary>
        /// Hosts the page in a modal NaviWindow and returns true only when the page raises its
        /// close-page event. The shutdown event sets DialogResult to false, and closing the window
        /// any other way leaves it null, which is also reported as false. The hidden-page event
        /// hides the window without ending the modal loop.
        /// </summary>
        public static bool ShowPage(InsMan.InsPage.InstallPage page, int windowHeight = 480, int windowWidth = 600)
        {
            var window = new InsMan.Window.NaviWindow();
            page.ShowsNavigationUI = false;
            // Assigning DialogResult on a window opened with ShowDialog closes it, so these two
            // handlers are what end the dialog.
            page.OnClosePageNavigated += new InsPage.ClosePageDelegate(() => { window.DialogResult = true; });
            page.OnShutdownNavigated += new InsPage.ShutdownDelegate(() => { window.DialogResult = false; });
            // The title is rebuilt on every page change so a change in trial or standalone-product
            // state shows up in the title without reopening the window.
            page.OnPageChanged += new InsPage.PageChangeDelegate((no) => { window.Title = Install.MakeTitleText(); });
            page.OnHiddenPageNavigated += new InsPage.HiddenPageDelegate(() => { window.Visibility = Visibility.Hidden; });
            window.Title = Install.MakeTitleText();
            window.ShowTitleBar = false;
            window.TitleCharacterCasing = System.Windows.Controls.CharacterCasing.Normal;
            window.BorderThickness = new Thickness(1);
            window.BorderBrush = System.Windows.Media.Brushes.LightSlateGray;
            window.ShowMinButton = false;
            window.ShowMaxRestoreButton = false;
            window.Height = windowHeight;
            window.Width = windowWidth;
            window.WindowTransitionsEnabled = false;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.Navigate(page);
            // Blocks until DialogResult is assigned or the window is closed; the nullable result
            // is collapsed to a plain bool below.
            var ret = window.ShowDialog();
            return ret.HasValue && ret.Value;
        }
        public delegate void AnalyseChangedHandler(InstallProduct info, string installVerText);
        public delegate void ProgressChangedHandler(object sender, System.Net.DownloadProgressChangedEventArgs e, InstallProduct info, string downloadVer);
        /// <summary>
        /// Incremented by the download, copy, extract and AD1 copy steps and not reset anywhere in
        /// this class, so a caller that compares it with a planned total must zero it before each
        /// run.
        /// </summary>
        public static int Step { get; set; } = 0;
        /// <summary>
        /// Both events start with an empty handler, so they can be raised directly even when no
        /// page has subscribed.
        /// </summary>
        public static event ProgressChangedHandler OnDownloadProgressChanged = (a, b, d, e) => { ; };
        public static event AnalyseChangedHandler OnAnalyseProgressChanged = (info, ver) => { ; };

        /// <summary>
        /// DownloadSize counts only files not yet present on disk; ExtractSize counts every file
        /// whether present or not (see CheckDataFileSize).
        /// </summary>
        public enum CheckDataFileMode { DownloadSize, ExtractSize }
        public delegate void ExtractProgressChangedHandler(object sender, Ionic.Zip.ExtractProgressEventArgs e, int nowCount, int maxCount, InstallProduct info);
        public static event ExtractProgressChangedHandler OnExtractProgressChanged = (a, b, d, e, i) => { ; };

        /// <summary>
        /// The names of these values, obtained with Enum.GetName, are sent to the Installation
        /// module as the /Event and /Type arguments.
        /// </summary>
        private enum InstallEvent { Non, Before, After, Uninstall }
        private enum InstallType { Non, New, Update }

        /// <summary>
        /// Each stopwatch accumulates across files and products because it is only started and
        /// stopped, never restarted.
        /// </summary>
        public static Stopwatch ExtractTimeCheck { get; set; } = new Stopwatch();
        public static Stopwatch DownloadTimeCheck { get; set; } = new Stopwatch();
        public static Stopwatch CopyTimeCheck { get; set; } = new Stopwatch();
        public static Stopwatch InstallTimeCheck { get; set; } = new Stopwatch();
        /// <summary>
        /// For each requested product shape, downloads that product's config tree and looks up the
        /// license whose ProductId matches the shape's web product id. It then flattens the tree
        /// into installable nodes through GetInstallProductDataList. Shapes with no matching
        /// license are skipped without a log entry. The result is ordered by the shape list, and
        /// within each shape by a depth-first walk of its tree.
        /// </summary>
        public static async Task<List<InstallProduct>> DownlaodAllInstallProductList(List<ProductShape> installProductShapeList, List<LiInfo> installLicenseList, string installRootDir, OptionInstall optionType)
        {
            var installProductList = new List<InstallProduct>();
            foreach (var installShape in installProductShapeList)
            {
                // ダウンロードする製品のTarget取得
                var targetPath = Config.GetDefaultInstallPath(installShape, installRootDir, true);
                // Reform and MyHomePalette, when installed as an option, are placed in the As
                // installation directory. This happens only if As is installed and its recorded
                // directory can be read; otherwise the default path computed above is kept.
                if (installShape == ProductShape.Reform || installShape == ProductShape.MyHomePalette)
                {
                    if (optionType == OptionInstall.AsOption && Install.IsInstalled(ProductShape.As) &&
                        Config.ReadInstallTargetDir(out string installDir, ProductShape.As)) // アドオンの場合は、Asのパスを取得する
                    {
                        targetPath = installDir;
                    }
                }
                var product = new InstallProductConfig();
                //ダウンロードしてくるデータ
                InstallProduct downloadProduct = await product.DownloadInstallConfigTaskAsync((int)installShape, false);
                // Find returns the first license with a matching ProductId, so any further
                // licenses for the same product are ignored.
                var productLicense = installLicenseList.Find(li => li.ProductId == Config.GetWebLiProductShape(installShape));
                if (productLicense != null)
                {
                    Log.InstallStep($"{targetPath}へ{Config.GetProductName(installShape)}をライセンスID「{productLicense.LicenseId}」の設定で簡単インストールを選択", debugOnly: false);
                    GetInstallProductDataList(ref installProductList, downloadProduct, productLicense, targetPath, optionType);
                }
            }
            return installProductList;
        }

        private static bool IsExistInstallDir(string checkInstallDirPath)
        {
            if (string.IsNullOrEmpty(checkInstallDirPath)) return false;
            return Directory.Exists(checkInstallDirPath);
        }
        /// <summary>
        /// A data entry counts as a full package when at least one of its paths has a positive
        /// fullFileSize; a null path list means no.
        /// </summary>
        private static bool IsFullInstallData(Data data)
        {
            if (data.dataPath == null) return false;
            return data.dataPath.Exists((d) => { return 0 < d.fullFileSize; });
        }
        /// <summary>
        /// Sorts the entries, then takes the last one in sorted order that carries a full package
        /// and switches each of its paths to the full file, size and locations. Every entry for
        /// which Config.IsNewVer(full version, entry version) holds is then removed. With no full
        /// package, the list is left sorted but otherwise unchanged.
        /// </summary>
        public static void AdjustFullInstallFile(ref List<Data> dataList)
        {
            Config.SortDataList(ref dataList);
            // FindLast means that when several entries carry full packages, only the one sorting
            // last is used.
            var fullInstallData = dataList.FindLast((d) => { return IsFullInstallData(d); });

            if (fullInstallData == null) return;
            // The DataPath objects are changed in place, so every list or tree that holds the same
            // objects sees the switch to the full files.
            foreach (var dataPath in fullInstallData.dataPath)
            {
                dataPath.fileSize = dataPath.fullFileSize;
                dataPath.localPath = dataPath.fullLocalPath;
                dataPath.remotePath = dataPath.fullRemotePath;
            }
            dataList.RemoveAll((d) => { return Config.IsNewVer(fullInstallData.installVer, d.installVer); });
        }

        /// <summary>
        /// Recursively prunes the children of a node; the node passed in is never removed itself. A
        /// child is kept when Config.IsSkipInstallData does not skip it for AsOption and, after its
        /// own pruning, it is either a leaf (null children) or still has at least one child. For
        /// example, a child B whose only children are all skipped ends up with an empty list and is
        /// dropped, while a leaf child A is kept.
        /// </summary>
        public static void RemoveSkipInstallData(ref InstallProduct product)
        {
            if (product == null) return;
            if (product.children != null)
            {
                var childProductList = new List<InstallProduct>();
                for (int i = 0; i < product.children.Count(); i++)
                {
                    InstallProduct child = product.children[i];
                    if (!Config.IsSkipInstallData(child.DataIdShape, OptionInstall.AsOption))
                    {
                        // Passing child by ref only rebinds the local variable; the pruned object
                        // is the same reference that is added to the new list.
                        RemoveSkipInstallData(ref child);
                        if (child.children == null || child.children.Count() != 0) { childProductList.Add(child); }
                    }
                }
                product.children = childProductList;
            }
        }

        /// <summary>
        /// Walks the tree depth-first like GetInstallProductDataList, but without the
        /// default-install check. It also keeps only data already installed, and leaves
        /// installTargetDir as it was. A node is added when data remains; its children are visited
        /// either way, so children can be added without their parent.
        /// </summary>
        public static void GetRepairProductDataList(ref List<InstallProduct> productList, InstallProduct checkProduct, LiInfo installLicense, List<InstallProduct> installedProductList)
        {
            if (checkProduct.dataList != null)
            {
                List<Data> dataList = checkProduct.dataList;
                // Filtering runs in the order license, already installed, then full-package
                // adjustment, so the full package is chosen only among entries that survived both
                // filters.
                Config.RemoveNonLicenseData(ref dataList, installLicense, checkProduct.DataIdShape);
                Config.RemoveNonInstalledData(ref dataList, installedProductList, checkProduct.DataIdShape);
                Install.AdjustFullInstallFile(ref dataList);
                // The node itself is modified and added, so the result list and the original tree
                // share the same objects.
                checkProduct.dataList = dataList;
                checkProduct.licenseId = installLicense.LicenseId;
                checkProduct.ProductIdShape = Config.GetProductShape(installLicense.ProductId);
                if (0 < checkProduct.dataList.Count()) { productList.Add(checkProduct); }
            }
            if (checkProduct.children != null)
            {
                foreach (var child in checkProduct.children)
                {
                    GetRepairProductDataList(ref productList, child, installLicense, installedProductList);
                }
            }
        }
        /// <summary>
        /// Walks the tree depth-first. Each node that Config.DefaultInstalledData accepts for this
        /// license and option gets its data filtered by license and adjusted for a full package. It
        /// is stamped with the license id, product shape and target directory, and added when any
        /// data remains. Children are visited even when the parent is not accepted, so a child can
        /// appear in the list without its parent. A null node ends that branch.
        /// </summary>
        public static void GetInstallProductDataList(ref List<InstallProduct> productList, InstallProduct checkProduct, LiInfo installLicense, string installTargetDir, OptionInstall optionType)
        {
            if (checkProduct == null) return;
            if (Config.DefaultInstalledData(checkProduct, installLicense, optionType))
            {
                if (checkProduct.dataList != null)
                {
                    List<Data> dataList = checkProduct.dataList;
                    Config.RemoveNonLicenseData(ref dataList, installLicense, checkProduct.DataIdShape);
                    Install.AdjustFullInstallFile(ref dataList);
                    checkProduct.dataList = dataList;
                    checkProduct.licenseId = installLicense.LicenseId;
                    checkProduct.ProductIdShape = Config.GetProductShape(installLicense.ProductId);
                    checkProduct.installTargetDir = installTargetDir;
                    if (0 < checkProduct.dataList.Count()) { productList.Add(checkProduct); }
                }
            }
            if (checkProduct.children != null)
            {
                foreach (var child in checkProduct.children)
                {
                    GetInstallProductDataList(ref productList, child, installLicense, installTargetDir, optionType);
                }
            }
        }
        /// <summary>
        /// True when any '/'-separated segment of the remote path equals Update, ignoring case. For
        /// example, a path ending /Update/a.zip is an update file, while /Updates/a.zip is not. The
        /// answer selects /Type Update or New for the Installation module.
        /// </summary>
        private static bool IsUpdateDataFile(DataPath dataPath)
        {
            return Array.Exists(dataPath.remotePath.Split('/'),
                (dirName) => { return string.Compare(dirName, "Update", true) == 0; });
        }
        /// <summary>
        /// Finds the local install entry for the product, then the installation whose version
        /// Config.IsSameVer matches to the data's version. It returns an empty string when either
        /// lookup fails, which CopyTaskAsync treats as a failure.
        /// </summary>
        private static string GetInstallationModluePath(InstallProduct info, Data data, List<LocalInstallData> localInstallDataList)
        {
            var localInstall = localInstallDataList.Find((d) => { return d.shape == info.ProductIdShape; });
            if (localInstall == null) return string.Empty;
            var install = localInstall.installationList.Find((i) => { return Config.IsSameVer(i.ver, data.installVer); });
            if (install == null) return string.Empty;
            return install.localPath;
        }
        /// <summary>
        /// Unpacks archives embedded in this executable: each non-null localPath is used as a
        /// manifest resource name. No Installation module runs on this path, unlike CopyTaskAsync
        /// and ExtractResumeTaskAsync. The first failed extract returns false, and the remaining
        /// entries are not attempted.
        /// </summary>
        public static async Task<bool> ExtractTaskAsync(InstallProduct info, string installDir)
        {
            foreach (var data in info.dataList)
            {
                foreach (var dataPath in data.dataPath)
                {
                    if (dataPath.localPath != null)
                    {
                        ExtractTimeCheck.Start();
                        ++Step;
                        Log.ExtractStart(info.ProductIdShape, info.DataIdShape, data.installVer);
                        // The using block disposes the resource stream whether the extraction
                        // succeeds or fails.
                        using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(dataPath.localPath))
                        {
                            if (!await ExtractInstallDataToRootTaskAsync(stream, installDir, info))
                            {
                                return false;
                            }
                        }
                        ExtractTimeCheck.Stop();
                        Log.ExtractEnd(info.ProductIdShape, info.DataIdShape, data.installVer, Install.ExtractTimeToString());
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Installs from archive files shipped beside the executable (relative to BaseDirectory),
        /// using Installation modules already listed in localInstallDataList instead of downloading
        /// them. A null list returns false at once. Step advances once per path, and once more for
        /// a path that has a local file. A missing archive or module aborts the whole call with
        /// false.
        /// </summary>
        public static async Task<bool> CopyTaskAsync(InstallProduct info, string installDir, List<LocalInstallData> localInstallDataList)
        {
            if (localInstallDataList == null) return false;
            var rootDir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var data in info.dataList)
            {
                foreach (var dataPath in data.dataPath)
                {
                    ++Step;
                    if (dataPath.localPath != null)
                    {
                        var dataFilePath = Path.Combine(rootDir, dataPath.localPath);
                        if (!System.IO.File.Exists(dataFilePath))
                        {
                            Log.InstallStep($"{dataFilePath}が見つかりません", true);
                            return false;
                        }
                        ExtractTimeCheck.Start();
                        ++Step;
                        Log.ExtractStart(info.ProductIdShape, info.DataIdShape, data.installVer);
                        var isUpdateDataFile = IsUpdateDataFile(dataPath);
                        var installationModluePath = GetInstallationModluePath(info, data, localInstallDataList);
                        if (string.IsNullOrEmpty(installationModluePath))
                        {
                            Log.InstallStep($"{installationModluePath}が見つかりません", true);
                            return false;
                        }
                        // The module is told to use the Shininet connection when the enterprise
                        // setting is SHN, and Online otherwise.
                        var connectionType = Config.Enterprise == EnterpriseShape.SHN ? NetConnectionType.Shininet : NetConnectionType.Online;
                        // The Before run must finish successfully before anything is unpacked, and
                        // the After run only happens once the files are in place. A failure at any
                        // of the three steps stops the call with false.
                        if (!await DoInstallationTaskAsync(installationModluePath, isUpdateDataFile, info, data, InstallEvent.Before, connectionType))
                        {
                            return false;
                        }
                        if (!await ExtractInstallDataToRootTaskAsync(installDir, dataFilePath, info))
                        {
                            return false;
                        }
                        if (!await DoInstallationTaskAsync(installationModluePath, isUpdateDataFile, info, data, InstallEvent.After, connectionType))
                        {
                            return false;
                        }
                        // Only after both module runs succeed is the module kept for uninstalling
                        // (for program-data shapes) and the temporary folder cleared.
                        Install.MoveInstallationModule(installationModluePath, info.DataIdShape);
                        Install.DeleteTempData(installDir);
                        ExtractTimeCheck.Stop();
                        Log.ExtractEnd(info.ProductIdShape, info.DataIdShape, data.installVer, Install.ExtractTimeToString());
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// For every data entry with at least one path, fetches the config and module through
        /// DownloadInstallationTaskAsync. On its first download in a run, that call also runs the
        /// module. An empty module path returns false. A null data list counts as success, and any
        /// exception is logged and returns false.
        /// </summary>
        public static async Task<bool> DownloadAndCheckSecurityInstallation(InstallProduct installProduct)
        {
            try
            {
                if (installProduct.dataList == null) { return true; }
                foreach (var data in installProduct.dataList)
                {
                    if (data.dataPath != null && data.dataPath.Count > 0)
                    {
                        var modulePath = await DownloadInstallationTaskAsync(installProduct, data);
                        if (string.IsNullOrEmpty(modulePath)) return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep($"Installationのダウンロード失敗:{e.Message}", true);
                return false;
            }
        }
        /// <summary>
        /// Maps a remote URL to a file under &lt;installTargetDir&gt;\InstallerData. By default the
        /// file name is the last URL segment. When the URL contains one of the two host markers,
        /// everything after the marker (the object key with its subfolders) is used instead, so the
        /// server's folder layout is mirrored locally. The second marker is checked after the
        /// first, so it wins if both appear. A null remote path gives an empty string.
        /// </summary>
        public static string MakeDownloadLocalPath(DataPath dataPath, bool createDirFlg, string installTargetDir)
        {
            var installDataPath = MakeInstallDataFileDir(installTargetDir);
            var fileName = Path.GetFileName(dataPath.remotePath);

            string toCloudFrontUrl = "cloudfront.net/";
            if (dataPath.remotePath == null) return string.Empty;
            int pos = dataPath.remotePath.IndexOf(toCloudFrontUrl);
            if (0 <= pos)
            {
                fileName = dataPath.remotePath.Substring(pos + toCloudFrontUrl.Length);
            }
            string toPrivateCloudUrl = "installdata.example/";
            int pos2 = dataPath.remotePath.IndexOf(toPrivateCloudUrl);
            if (0 <= pos2)
            {
                fileName = dataPath.remotePath.Substring(pos2 + toPrivateCloudUrl.Length);
            }

            // The key keeps its forward slashes; Windows accepts them as separators, so the folder
            // created below includes the key's subfolders.
            var result = Path.Combine(installDataPath, fileName);
            if (createDirFlg)
            {
                File.CreateDir(Path.GetDirectoryName(result));
            }
            return result;
        }
        /// <summary>
        /// Adds up path sizes, converted from megabytes with Config.MbyteToByte. A file already
        /// present, either bundled beside the executable or in the download folder, counts only for
        /// ExtractSize; an absent file counts in both modes. For example, paths of 100 MB and 50 MB
        /// where the first is downloaded give 50 MB for DownloadSize and 150 MB for ExtractSize. A
        /// null product or data list gives 0.
        /// </summary>
        public static double CheckDataFileSize(InstallProduct product, CheckDataFileMode mode)
        {
            if (product == null) return 0;
            if (product.dataList == null) return 0;

            double result = 0;
            var rootDir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var data in product.dataList)
            {
                foreach (var dataPath in data.dataPath)
                {
                    // With no localPath the bundled path is empty, and File.Exists on an empty
                    // string is false, so only the download folder is checked.
                    var dataFilePath = dataPath.localPath == null ? string.Empty : Path.Combine(rootDir, dataPath.localPath);
                    var downloadDataFilePath = MakeDownloadLocalPath(dataPath, false, product.installTargetDir);
                    if (System.IO.File.Exists(dataFilePath) || System.IO.File.Exists(downloadDataFilePath))
                    {
                        if (mode == CheckDataFileMode.ExtractSize)
                        {
                            result += Config.MbyteToByte(dataPath.fileSize);
                        }
                    }
                    else if (mode == CheckDataFileMode.DownloadSize || mode == CheckDataFileMode.ExtractSize)
                    {
                        result += Config.MbyteToByte(dataPath.fileSize);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// For each path, skips the file when it is bundled beside the executable, or when an
        /// earlier download still matches the server ETag, which lets a repeated run resume.
        /// Otherwise it downloads with progress forwarded and then verifies the hash against the
        /// ETag. Step advances for skipped paths too, so progress stays aligned with the path
        /// count. The first access or verification failure returns false.
        /// </summary>
        public static async Task<bool> DownloadResumeTaskAsync(InstallProduct info)
        {
            var rootDir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var data in info.dataList)
            {
                foreach (var dataPath in data.dataPath)
                {
                    ++Step;
                    if (dataPath.localPath != null && System.IO.File.Exists(Path.Combine(rootDir, dataPath.localPath)))
                    {
                        //ローカルに存在
                        continue;
                    }
                    // Raised before the hash comparison and again after the download, so the page
                    // can show the checking state for this version.
                    OnAnalyseProgressChanged(info, data.installVer);
                    var downloadDataFilePath = MakeDownloadLocalPath(dataPath, true, info.installTargetDir);
                    if (await IsDownloaded(dataPath.remotePath, downloadDataFilePath))
                    {
                        continue;
                    }
                    var wc = new WebClientProxy();
                    // The handler captures info and data, so each progress report is tagged with
                    // the product and version being downloaded.
                    wc.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler((s, e) => { OnDownloadProgressChanged(s, e, info, data.installVer); });
                    DownloadTimeCheck.Start();
                    Log.DownloadStart(info.ProductIdShape, info.DataIdShape, data.installVer);
                    try
                    {
                        await wc.DownloadFileTaskAsync(dataPath.remotePath, downloadDataFilePath);
                    }
                    catch (Exception e)
                    {
                        Log.InstallStep($"{dataPath.remotePath}のアクセス失敗：{e.Message}", true);
                        return false;
                    }
                    DownloadTimeCheck.Stop();
                    OnAnalyseProgressChanged(info, data.installVer);
                    if (!await SuccessDownload(dataPath.remotePath, downloadDataFilePath))
                    {
                        Log.InstallStep($"{dataPath.remotePath}のダウンロード失敗：ダウンロードしたファイルが正しいファイルであるかどうかのチェックに失敗しました。", true);
                        return false;
                    }
                    Log.DownloadEnd(info.ProductIdShape, info.DataIdShape, data.installVer, Install.DownloadTimeToString());
                }
            }
            return true;
        }
        /// <summary>
        /// Uses the bundled archive when present, otherwise the downloaded copy in InstallerData; a
        /// path with neither file is skipped without failing. The module comes from
        /// DownloadInstallationTaskAsync, not a local list, and the connection is always Online.
        /// overWriteIgnoreFileMap is handed to Zip's overwrite-ignore extraction.
        /// </summary>
        public static async Task<bool> ExtractResumeTaskAsync(InstallProduct info, string installDir, Dictionary<string, string> overWriteIgnoreFileMap)
        {
            var rootDir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var data in info.dataList)
            {
                foreach (var dataPath in data.dataPath)
                {
                    if (dataPath.localPath != null)
                    {
                        var importFileLocation = string.Empty;
                        var dataFilePath = Path.Combine(rootDir, dataPath.localPath);
                        if (!System.IO.File.Exists(dataFilePath))
                        {
                            // Passing true creates the InstallerData subfolders even though the
                            // path is only being checked here.
                            importFileLocation = Install.MakeDownloadLocalPath(dataPath, true, info.installTargetDir);
                            if (System.IO.File.Exists(importFileLocation)) { dataFilePath = importFileLocation; }
                        }
                        if (System.IO.File.Exists(dataFilePath))
                        {
                            ExtractTimeCheck.Start();
                            ++Step;
                            Log.ExtractStart(info.ProductIdShape, info.DataIdShape, data.installVer);
                            var isUpdateDataFile = IsUpdateDataFile(dataPath);
                            // If the download failed this path is empty, and
                            // DoInstallationTaskAsync then logs the failure and returns false.
                            var installationModluePath = await DownloadInstallationTaskAsync(info, data);
                            if (!await DoInstallationTaskAsync(installationModluePath, isUpdateDataFile, info, data, InstallEvent.Before, NetConnectionType.Online))
                            {
                                return false;
                            }
                            if (!await ExtractInstallDataToRootTaskAsync(installDir, dataFilePath, overWriteIgnoreFileMap, info))
                            {
                                return false;
                            }
                            if (!await DoInstallationTaskAsync(installationModluePath, isUpdateDataFile, info, data, InstallEvent.After, NetConnectionType.Online))
                            {
                                return false;
                            }
                            Install.MoveInstallationModule(installationModluePath, info.DataIdShape);
                            Install.DeleteTempData(installDir);
                            ExtractTimeCheck.Stop();
                            Log.ExtractEnd(info.ProductIdShape, info.DataIdShape, data.installVer, Install.ExtractTimeToString());
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Builds the Installation module's command line. For example, event Before, an update
        /// file, main data id 12, name X, version 1.2.3 and path C:\App give /Event Before /Type
        /// Update /Id 12 /Name "X" /Ver 1.2.3 /Path "C:\App" /LogKey &lt;key&gt; /NetType
        /// &lt;int&gt;. Id is the product's main data shape after trial conversion, not the data
        /// entry's own shape. Ver is empty when no data is passed, as for uninstall.
        /// </summary>
        private static string MakeProductArguments(string logKey, InstallProduct product, Data data = null, InstallEvent installEvent = InstallEvent.Non, InstallType installType = InstallType.Non,
            NetConnectionType netType = NetConnectionType.Online)
        {
            var eventCheck = Enum.GetName(typeof(InstallEvent), installEvent);
            var typeCheck = Enum.GetName(typeof(InstallType), installType);
            var dataId = Config.GetMainDataShape(product);
            Trial.ConvTrialDataShape(ref dataId);
            var productId = product.ProductIdShape;
            var ver = data == null ? string.Empty : data.installVer;
            var productName = Config.GetProductName(productId);
            // Name and Path are quoted because they can contain spaces; the other values are
            // emitted bare.
            return $"/Event {eventCheck} /Type {typeCheck} /Id {(int)dataId} /Name \"{productName}\" /Ver {ver} /Path \"{product.installTargetDir}\" /LogKey {logKey} /NetType {(int)netType}";
        }
        /// <summary>
        /// Children are sorted first, recursively, then the node's own data with Config.SortData.
        /// Writing each child back after the ref call stores the same reference.
        /// </summary>
        public static void SortInstallVer(ref InstallProduct product)
        {
            // 子データを再起で呼び出し
            if (product.children != null)
            {
                for (int i = 0; i < product.children.Count(); i++)
                {
                    InstallProduct child = product.children[i];
                    SortInstallVer(ref child);
                    product.children[i] = child;
                }
            }
            // 自分のデータをソート
            if (product.dataList == null) return;
            product.dataList.Sort(Config.SortData());
        }
        /// <summary>
        /// Builds a new tree mirroring the downloaded one, copying its display fields and filtering
        /// each node's data by license and by what is already installed. Full-package adjustment
        /// runs only in fullInstallMode. defaultChecked is computed only when no installed list is
        /// given; on update it is false. installTargetDir is not set here.
        /// </summary>
        public static void GetProductList(out InstallProduct installPrduct, InstallProduct downloadProduct, LiInfo installLicenseInfo, List<InstallProduct> installedProductList, OptionInstall optionType, bool fullInstallMode)
        {
            installPrduct = new InstallProduct()
            {
                licenseId = installLicenseInfo.LicenseId,
                text = downloadProduct.text,
                dataId = downloadProduct.dataId,
                comment = downloadProduct.comment,
                expanded = downloadProduct.expanded,
                need = downloadProduct.need,
                defaultChecked = installedProductList == null ? Config.DefaultInstalledData(downloadProduct, installLicenseInfo, optionType) : false,
                ProductIdShape = Config.GetProductShape(installLicenseInfo.ProductId)
            };
            installPrduct.parentLinkId = downloadProduct.parentLinkId;
            if (downloadProduct.dataList != null)
            {
                // The copied list lets removals leave the downloaded list intact, but the Data
                // objects are shared, and AdjustFullInstallFile edits their paths in place.
                var tmpDataList = new List<Data>(downloadProduct.dataList);
                Config.RemoveNonLicenseData(ref tmpDataList, installLicenseInfo, downloadProduct.DataIdShape);
                Config.RemoveInstalledData(ref tmpDataList, downloadProduct.DataIdShape, installedProductList);
                if (fullInstallMode)
                {
                    Install.AdjustFullInstallFile(ref tmpDataList);
                }
                installPrduct.dataList = tmpDataList;
            }

            if (downloadProduct.children != null)
            {
                installPrduct.children = new List<InstallProduct>();
                for (int i = 0; i < downloadProduct.children.Count(); i++)
                {
                    InstallProduct child = downloadProduct.children[i];
                    Install.GetProductList(out var childresult, child, installLicenseInfo, installedProductList, optionType, fullInstallMode);
                    installPrduct.children.Add(childresult);
                }
            }
        }
        /// <summary>
        /// Turns the process Exited event into a task. EnableRaisingEvents must be set for Exited
        /// to fire at all. TrySetResult tolerates an exit that arrives after cancellation. With the
        /// default token no cancellation is registered, so the task finishes only when the process
        /// exits.
        /// </summary>
        public static Task WaitForExitAsync(this Process process, CancellationToken cancellationToken = default(CancellationToken))
        {
            var tcs = new TaskCompletionSource<object>();
            process.EnableRaisingEvents = true;
            process.Exited += (sender, args) => tcs.TrySetResult(null);
            if (cancellationToken != default(CancellationToken))
                cancellationToken.Register(tcs.SetCanceled);

            return tcs.Task;
        }
        /// <summary>
        /// Runs an executable with no arguments and waits for it. An empty or missing path counts
        /// as success, since there is nothing to run. A nonzero exit code, or any start failure, is
        /// logged and returns false.
        /// </summary>
        public static async Task<bool> CallModule(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return true;
            if (!System.IO.File.Exists(filePath)) return true;
            try
            {
                var p = new Process();
                p.StartInfo.FileName = filePath;
                p.Start();
                await p.WaitForExitAsync();
                if (p.ExitCode != 0)
                {
                    Log.InstallStep($"環境の調整処理に失敗しました。({filePath}の実行中に失敗)", true);
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                Log.InstallStep($"{filePath}のアクセス失敗：{e.Message}", true);
                return false;
            }
        }
        /// <summary>
        /// Runs the module kept in the Uninstall folder with /Event Uninstall and no version. It
        /// waits synchronously, blocking the calling thread. A missing module returns false. The
        /// log key lets Log.InstallationStep collect the module's own log, flagged as an error on a
        /// nonzero exit.
        /// </summary>
        public static bool DoUninstall(InstallProduct info)
        {
            var uninstalPath = UninstallModulePath(info.ProductIdShape);
            if (!System.IO.File.Exists(uninstalPath)) return false;
            var logKey = InstallLog.MakeUniqKey();
            try
            {
                var p = new Process()
                {
                    StartInfo = { Arguments = MakeProductArguments(logKey, info, null, InstallEvent.Uninstall,
                            InstallType.Non, NetConnectionType.Online),
                          FileName = uninstalPath }
                };
                p.Start();
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    Log.InstallationStep(logKey, true);
                    Log.InstallStep($"{uninstalPath}の実行中に失敗", true);
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.InstallStep($"{uninstalPath}実行失敗：{e.Message}", true);
                return false;
            }
            Log.InstallationStep(logKey, false);
            return true;
        }
        /// <summary>
        /// Gives &lt;InstalledAppDataPath(product)&gt;\&lt;installVer&gt;\Installation.exe and
        /// creates both folders, so modules for different versions never overwrite each other.
        /// </summary>
        private static string MakeInstallationFilePath(InstallProduct info, Data data)
        {
            var availableDirPath = Config.InstalledAppDataPath(info.ProductIdShape);
            File.CreateDir(availableDirPath);
            var verPath = Path.Combine(availableDirPath, data.installVer);
            File.CreateDir(verPath);
            return Path.Combine(verPath, installationModuleName);
        }
        private static string MakeInstallDataFileDir(string installTargetDir)
        {
            return Path.Combine(installTargetDir, "InstallerData");
        }
        /// <summary>
        /// Process-lifetime cache keyed by the JSON request body (product id and version). Entries
        /// are added only after a successful response, so failures are retried on the next call.
        /// </summary>
        private static Dictionary<string, InstallationConfig> InstallationConfigDic { get; set; } = new Dictionary<string, InstallationConfig>();
        /// <summary>
        /// Posts the product id and version to the Installation API with NetWork.DefaultTimeout and
        /// parses the reply. A repeat request is served from the cache. Any error, including a
        /// timeout, is logged and returns null.
        /// </summary>
        public static async Task<InstallationConfig> DownloadInstallationConfig(InstallProduct info, Data data)
        {
            var path = new Uri(Config.ServerApi(WebAPI.Installation));
            var wc = new WebClientProxy();
            wc.Encoding = Encoding.UTF8;
            wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
            try
            {
                var postData = Json.MakeInstallationPostData(info.productId, data.installVer);
                // The cache check sits inside try, so the client created above is still disposed
                // in finally when the cached value is returned.
                if (InstallationConfigDic.ContainsKey(postData))
                {
                    return InstallationConfigDic[postData];
                }
                var str = await NetWork.Timeout<string>(wc.UploadStringTaskAsync(path, "POST", postData), NetWork.DefaultTimeout);
                var config = Json.ToInstallationConfig(str);
                InstallationConfigDic.Add(postData, config);
                return config;
            }
            catch (Exception e)
            {
                Log.InstallStep($"{path}のアクセス失敗：{e.Message}", true);
                return null;
            }
            finally
            {
                wc.Dispose();
            }
        }
        /// <summary>
        /// Full paths of modules downloaded and launched in this run, compared ignoring case, so
        /// each version's module is fetched and run at most once per process.
        /// </summary>
        private static List<string> DownloadedInstallationList { get; set; } = new List<string>();
        /// <summary>
        /// True only when the file exists, the server returns a non-empty ETag, and
        /// File.IsSameFileHash matches the two. A missing ETag therefore always leads to a fresh
        /// download.
        /// </summary>
        public static async Task<bool> IsDownloaded(string s3url, string filePath)
        {
            if (!System.IO.File.Exists(filePath)) { return false; }
            Log.InstallStep($"{s3url}と{filePath}のハッシュ値の比較を開始", false);
            var s3ETag = await NetWork.GetETagTaskAsync(s3url);
            if (string.IsNullOrEmpty(s3ETag)) { return false; }
            if (!await File.IsSameFileHash(filePath, s3ETag)) { return false; }
            Log.InstallStep($"{s3url}はダウンロード済みなため、ダウンロードをスキップ", false);
            return true;
        }
        /// <summary>
        /// The same check as IsDownloaded without the progress logs, used right after a download to
        /// confirm the file.
        /// </summary>
        public static async Task<bool> SuccessDownload(string s3url, string filePath)
        {
            if (!System.IO.File.Exists(filePath)) { return false; }
            var s3ETag = await NetWork.GetETagTaskAsync(s3url);
            if (string.IsNullOrEmpty(s3ETag)) { return false; }
            return await File.IsSameFileHash(filePath, s3ETag);
        }
        /// <summary>
        /// Skips the download when a valid copy is already on disk. Otherwise it downloads under
        /// NetWork.DefaultTimeout and verifies the result. Exceptions, including the timeout, are
        /// logged and return false.
        /// </summary>
        private static async Task<bool> DownloadInstallationModule(string downloadPath, InstallationConfig config)
        {
            var wc = new WebClientProxy();
            try
            {
                if (await IsDownloaded(config.remotePath, downloadPath)) { return true; }
                await NetWork.Timeout(wc.DownloadFileTaskAsync(config.remotePath, downloadPath), NetWork.DefaultTimeout);
                if (await SuccessDownload(config.remotePath, downloadPath)) { return true; }
                Log.InstallStep($"{config.remotePath}のダウンロード失敗：ダウンロードしたファイルが正しいファイルであるかどうかのチェックに失敗しました。", true);
                return false;
            }
            catch (Exception e)
            {
                Log.InstallStep($"{config.remotePath}のアクセス失敗：{e.Message}", true);
                return false;
            }
            finally
            {
                wc.Dispose();
            }
        }
        /// <summary>
        /// Resolves the module in this order: config (null gives an empty string), a bundled file
        /// at config.localPath beside the executable, a path already downloaded this run, and
        /// finally a new download to the per-version app-data path. A new download is recorded and
        /// then run once with no arguments, waiting for it to exit. The exit code of that run does
        /// not affect the returned path.
        /// </summary>
        private static async Task<string> DownloadInstallationTaskAsync(InstallProduct info, Data data)
        {
            var config = await Install.DownloadInstallationConfig(info, data);
            if (config == null) return string.Empty;
            var rootDir = AppDomain.CurrentDomain.BaseDirectory;
            var availableFilePath = Path.Combine(rootDir, config.localPath);
            if (System.IO.File.Exists(availableFilePath))
            {
                return availableFilePath;
            }
            var downloadFullPath = MakeInstallationFilePath(info, data);
            if (DownloadedInstallationList.Exists((path) => { return string.Compare(path, downloadFullPath, true) == 0; }))
            {
                return downloadFullPath;
            }
            if (!await DownloadInstallationModule(downloadFullPath, config))
            {
                return string.Empty;
            }
            DownloadedInstallationList.Add(downloadFullPath);
            //起動
            var p = new Process() { StartInfo = { FileName = downloadFullPath } };
            p.Start();
            await p.WaitForExitAsync();
            return downloadFullPath;
        }
        /// <summary>
        /// Runs the module with the arguments built for this product, data, event and type. An
        /// empty or missing path is logged and returns false. A nonzero exit code counts as
        /// failure. Log.InstallationStep is called with the log key in both outcomes, flagged by
        /// the exit result.
        /// </summary>
        private static async Task<bool> DoInstallationTaskAsync(string installationModluePath, bool isUpdateDataFile, InstallProduct info, Data data,
            InstallEvent installEvent, NetConnectionType netType)
        {
            if (string.IsNullOrEmpty(installationModluePath))
            {
                Log.InstallStep($"Installationのダウンロード失敗", true);
                return false;
            }
            if (!System.IO.File.Exists(installationModluePath))
            {
                Log.InstallStep($"{installationModluePath}の実行失敗：ファイルが見つかりません", true);
                return false;
            }
            try
            {
                var logKey = InstallLog.MakeUniqKey();
                var p = new Process();
                p.StartInfo.Arguments = MakeProductArguments(logKey, info, data,
                    installEvent, isUpdateDataFile ? InstallType.Update : InstallType.New, netType);
                p.StartInfo.FileName = installationModluePath;
                p.Start();
                await p.WaitForExitAsync();
                var dotNetErrorFound = p.ExitCode != 0;
                Log.InstallationStep(logKey, dotNetErrorFound);
                if (dotNetErrorFound)
                {
                    Log.InstallStep($"{installationModluePath}の実行中に失敗", true);
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.InstallStep($"{installationModluePath}のアクセス失敗：{e.Message}", true);
                return false;
            }
            return true;
        }
        /// <summary>
        /// The file overloads take the destination first and the archive second, while the Zip
        /// calls take the archive first. Zip's event handling is re-initialised before attaching a
        /// handler that tags progress with this product.
        /// </summary>
        private static async Task<bool> ExtractInstallDataToRootTaskAsync(string extractPath, string dataFilePath, InstallProduct info)
        {
            Zip.InitEventProc();
            Zip.OnExtractProgressChanged += new Zip.ExtractProgressChangedHandler((s, e, n, m) => { OnExtractProgressChanged(s, e, n, m, info); });
            return await Zip.DecompressRootTaskAsync(dataFilePath, extractPath, "ZIP_PASSWORD_PLACEHOLDER");
        }
        /// <summary>
        /// Same as the overload above, but passes overWriteIgnoreFileMap to Zip's overwrite-ignore
        /// extraction.
        /// </summary>
        private static async Task<bool> ExtractInstallDataToRootTaskAsync(string extractPath, string dataFilePath, Dictionary<string, string> overWriteIgnoreFileMap, InstallProduct info)
        {
            Zip.InitEventProc();
            Zip.OnExtractProgressChanged += new Zip.ExtractProgressChangedHandler((s, e, n, m) => { OnExtractProgressChanged(s, e, n, m, info); });
            return await Zip.DecompressRootOverWriteIgnoreTaskAsync(dataFilePath, extractPath, overWriteIgnoreFileMap, "ZIP_PASSWORD_PLACEHOLDER");
        }
        /// <summary>
        /// Same pattern as the overloads above, but unpacks from an open stream (an embedded
        /// resource in ExtractTaskAsync) into filePath.
        /// </summary>
        private static async Task<bool> ExtractInstallDataToRootTaskAsync(System.IO.Stream stream, string filePath, InstallProduct info)
        {
            Zip.InitEventProc();
            Zip.OnExtractProgressChanged += new Zip.ExtractProgressChangedHandler((s, e, n, m) => { OnExtractProgressChanged(s, e, n, m, info); });
            return await Zip.DecompressRootTaskAsync(stream, filePath, "ZIP_PASSWORD_PLACEHOLDER");
        }
        /// <summary>
        /// Maps the data shape to its product, so every data shape of one product shares a single
        /// uninstall module.
        /// </summary>
        public static string UninstallModulePath(DataShape dataShape)
        {
            return Install.UninstallModulePath(Config.GetProductShape(dataShape));
        }
        /// <summary>
        /// Gives &lt;InstalledAppDataPath(product)&gt;\Uninstall\Installation.exe and creates the
        /// folder, even when the path is only being looked up, as in DoUninstall.
        /// </summary>
        public static string UninstallModulePath(ProductShape productShape)
        {
            var uninstallDirPath = Path.Combine(Config.InstalledAppDataPath(productShape), "Uninstall");
            File.CreateDir(uninstallDirPath);
            return Path.Combine(uninstallDirPath, installationModuleName);
        }
        /// <summary>
        /// Copies with overwrite and leaves the source in place, only for data shapes that
        /// Config.IsProgramData accepts. A copy failure is logged and not passed on, so the install
        /// still succeeds.
        /// </summary>
        public static void MoveInstallationModule(string installationModluePath, DataShape dataShape)
        {
            if (!System.IO.File.Exists(installationModluePath)) return;
            if (Config.IsProgramData(dataShape))
            {
                var uninstalPath = Install.UninstallModulePath(dataShape);
                try
                {
                    System.IO.File.Copy(installationModluePath, uninstalPath, true);
                }
                catch (Exception e)
                {
                    Log.InstallStep($"{installationModluePath}から{uninstalPath}へバックアップ失敗：{e.Message}", true);
                }
            }
        }
        public static void DeleteTempData(string installPath)
        {
            File.DeleteDirectory(Path.Combine(installPath, tmpDirName));
        }
        /// <summary>
        /// Scans the data in order. Each time it finds a path with a fullRemotePath, it switches
        /// that path to the full file and drops everything collected so far: earlier data entries
        /// and earlier paths of the current entry. For example, A[a1], B[b1, b2 full], C[c1]
        /// becomes B[b2], C[c1]. Entries with null paths are dropped only when a full package is
        /// found. With none found it returns false and keeps the list.
        /// </summary>
        public static bool AdjustInstallData(ref InstallProduct product)
        {
            if (product.dataList == null) { return false; }
            bool hasFullInstallData = false;
            var productAdjustDataList = new List<Data>();
            for (int i = 0; i < product.dataList.Count(); i++)
            {
                Data data = product.dataList[i];
                if (data.dataPath != null)
                {
                    var adjustPathList = new List<DataPath>();
                    for (int j = 0; j < data.dataPath.Count(); j++)
                    {
                        var dataPath = data.dataPath[j];
                        if (!string.IsNullOrEmpty(dataPath.fullRemotePath))
                        {
                            hasFullInstallData = true;
                            dataPath.remotePath = dataPath.fullRemotePath;
                            dataPath.localPath = dataPath.fullLocalPath;
                            dataPath.fileSize = dataPath.fullFileSize;
                            productAdjustDataList.Clear();
                            adjustPathList.Clear();
                        }
                        adjustPathList.Add(dataPath);
                    }
                    data.dataPath = adjustPathList;
                    productAdjustDataList.Add(data);
                }
            }
            if (hasFullInstallData) { product.dataList = productAdjustDataList; }
            return hasFullInstallData;
        }
        /// <summary>
        /// Writes back only the products that changed; since these are references, the write-back
        /// stores the same object.
        /// </summary>
        public static void AdjustInstallData(ref List<InstallProduct> productList)
        {
            for (int i = 0; i < productList.Count(); i++)
            {
                var product = productList[i];
                if (AdjustInstallData(ref product)) { productList[i] = product; }
            }
        }
        /// <summary>
        /// Copies the running executable into the installer app-data folder and registers that
        /// folder. Update mode skips the copy, as does a File.IsSameModlue match. The destination
        /// path is returned in every case, including an IOException, which is logged.
        /// WinCtrl.DeleteZoneID is applied to the fresh copy.
        /// </summary>
        public static string CopyCpuInstaller(InstallMode installMode)
        {
            Log.InstallStep($"インストーラー本体の登録開始", debugOnly: false);
            var fromInstaller = Assembly.GetExecutingAssembly().Location;
            var toInstallerDir = Config.InstalledAppDataPath(ProductShape.Non);
            File.CreateDir(toInstallerDir);
            Config.RegInstallerDir(toInstallerDir);
            var toInstaller = Path.Combine(toInstallerDir, Config.InstallerModuleName());
            if (installMode == InstallMode.Update) { return toInstaller; }
            if (File.IsSameModlue(fromInstaller, toInstaller)) { return toInstaller; }
            try
            {
                System.IO.File.Copy(fromInstaller, toInstaller, true);
                WinCtrl.DeleteZoneID(toInstaller);
                Log.InstallStep($"{fromInstaller}を{toInstaller}へコピー完了", debugOnly: false);
                return toInstaller;
            }
            catch (System.IO.IOException e)
            {
                Log.InstallStep($"{toInstaller}へのコピー失敗：{e.Message}", true);
                return toInstaller;
            }
        }
        /// <summary>
        /// The uninstall command is "&lt;installer path&gt; /&lt;UninstallProductId key&gt;
        /// &lt;product int&gt;", so the Windows uninstall entry relaunches the copied installer for
        /// this product. The method always returns true.
        /// </summary>
        public static bool RegInstallInfoToWindows(string installDir, InstallProduct product, InstallMode installMode)
        {
            var toInstaller = Install.CopyCpuInstaller(installMode);
            var dataShape = product.DataIdShape;
            var productShape = Config.GetProductShape(dataShape);
            var commandText = $"{toInstaller} /{CommandKey.UninstallProductId} {(int)productShape}";
            WinCtrl.RegUninstallInfo(toInstaller, commandText, productShape);
            return true;
        }
        /// <summary>
        /// Installed means three things hold: a recorded target directory exists, that directory is
        /// on disk, and the product's app code file exists inside it.
        /// </summary>
        public static bool IsInstalled(ProductShape shape)
        {
            if (!Config.ReadInstallTargetDir(out var installPath, shape))
            {
                return false;
            }
            if (!Directory.Exists(installPath)) { return false; }
            var el = Config.InstallAppCodeFilePath(shape);
            if (string.IsNullOrEmpty(el)) { return false; }
            var appCodeExportPath = Path.Combine(installPath, el);
            if (string.IsNullOrEmpty(appCodeExportPath)) { return false; }
            return System.IO.File.Exists(appCodeExportPath);
        }
        public static bool InstalledCPUProductExists()
        {
            return InstalledCPUProductExists(out _);
        }

        /// <summary>
        /// Checks every ProductShape except Non, CpuInfo, AsCloud and IxnerenDrive, and collects
        /// the installed ones; the result is true when at least one is found.
        /// </summary>
        public static bool InstalledCPUProductExists(out List<ProductShape> installedList)
        {
            installedList = new List<ProductShape>();
            foreach (ProductShape element in Enum.GetValues(typeof(ProductShape)))
            {
                switch (element)
                {
                    case ProductShape.Non: break;
                    case ProductShape.CpuInfo: break;
                    case ProductShape.AsCloud: break;
                    case ProductShape.IxnerenDrive: break;
                    default:
                        {
                            if (Install.IsInstalled(element))
                            {
                                installedList.Add(element);
                            }
                        }
                        break;
                }
            }
            return 0 < installedList.Count();
        }
        /// <summary>
        /// Reads the recorded install path, looks for program\PMAGIC_P.exe beside it, and returns
        /// true when the file's major version is 11 or lower. For example, 11.x gives true and 12.x
        /// gives false. A missing path or file gives false.
        /// </summary>
        public static bool InstalledPresenMagic()
        {
            var installed = Config.ReadPMAGICInstallPath();
            if (string.IsNullOrEmpty(installed)) { return false; }
            var installedAppPath = Path.Combine(Path.GetDirectoryName(installed), "program", "PMAGIC_P.exe");
            if (!System.IO.File.Exists(installedAppPath)) { return false; }
            var version = FileVersionInfo.GetVersionInfo(installedAppPath);
            int currentMajorVer = version.FileMajorPart;
            if (currentMajorVer <= 11) { { return true; } }
            else { return false; }
        }

        /// <summary>
        /// Combines the setting root with every AD1SettingDir name in enum order; returns null when
        /// no setting root is recorded.
        /// </summary>
        public static string[] GetAD1SettingPaths(OverwriteADPaths installedAD1Path)
        {
            if (string.IsNullOrEmpty(installedAD1Path.setting)) return null;
            return Enum.GetNames(typeof(AD1SettingDir)).Select(dir => Path.Combine(installedAD1Path.setting, dir)).ToArray();
        }
        /// <summary>
        /// Adds WinCtrl.GetDirectorySize for each settings folder, plus bukken and bukkenSkip when
        /// set. A null argument gives 0.
        /// </summary>
        public static double CheckOverwriteAD1Size(OverwriteADPaths installedAD1Path)
        {
            double result = 0;
            if (installedAD1Path != null)
            {
                var settingPaths = GetAD1SettingPaths(installedAD1Path);
                if (settingPaths != null) { result += settingPaths.Select(path => WinCtrl.GetDirectorySize(path)).Sum(); }
                if (!string.IsNullOrEmpty(installedAD1Path.bukken)) { result += WinCtrl.GetDirectorySize(installedAD1Path.bukken); }
                if (!string.IsNullOrEmpty(installedAD1Path.bukkenSkip)) { result += WinCtrl.GetDirectorySize(installedAD1Path.bukkenSkip); }
            }
            return result;
        }
        /// <summary>
        /// Runs the size walk on the thread pool so a page can await it without freezing the
        /// window.
        /// </summary>
        public static async Task<double> CheckOverwriteAD1SizeAsync(OverwriteADPaths installedAD1Path)
        {
            return await Task.Run(() => { return Install.CheckOverwriteAD1Size(installedAD1Path); });
        }
        static long GetDirectorySize(DirectoryInfo dirInfo)
        {
            long r = 0;
            // ディレクトリ内のファイルの容量を確認する
            foreach (FileInfo f in dirInfo.GetFiles())
            {
                r += f.Length;
            }
            // ディレクトリ内にあるディレクトリにかんして再帰的にファイルの容量を確認する
            foreach (DirectoryInfo d in dirInfo.GetDirectories())
            {
                r += GetDirectorySize(d);
            }
            return r;
        }
        /// <summary>
        /// Groups the bytes needed by the root drive of the target directory; a non-empty
        /// isntallTargetDir overrides each product's own. A file not yet downloaded counts in both
        /// DownloadSize and ExtractSize, so it is counted twice. For example, a missing 100 MB file
        /// on C: needs 200 MB, or 100 MB in Repair, which skips the extract part. Products whose
        /// drive name is empty are ignored.
        /// </summary>
        public static Dictionary<string, double> GetNeedFileSize(List<InstallProduct> list, InstallMode mode, string isntallTargetDir = null)
        {
            var needSizeDictionary = new Dictionary<string, double>();
            foreach (var product in list)
            {
                var installTargetDirForDriveName = string.IsNullOrEmpty(isntallTargetDir) ? product.installTargetDir : isntallTargetDir;
                var key = WinCtrl.GetRootDriveName(installTargetDirForDriveName);
                if (string.IsNullOrEmpty(key)) continue;
                var downloadSize = Install.CheckDataFileSize(product, CheckDataFileMode.DownloadSize);
                if (0 < downloadSize)
                {
                    if (needSizeDictionary.ContainsKey(key))
                    {
                        needSizeDictionary[key] += downloadSize;
                    }
                    else
                    {
                        needSizeDictionary.Add(key, downloadSize);
                    }
                }
                if (mode != InstallMode.Repair) //修復の場合はダウンロードしたデータで展開のため空き容量チェックをはずす
                {
                    var extractSumSize = Install.CheckDataFileSize(product, CheckDataFileMode.ExtractSize);
                    if (0 < extractSumSize)
                    {
                        if (needSizeDictionary.ContainsKey(key))
                        {
                            needSizeDictionary[key] += extractSumSize;
                        }
                        else
                        {
                            needSizeDictionary.Add(key, extractSumSize);
                        }
                    }
                }
            }
            return needSizeDictionary;
        }
        private static bool IsSystemDrive(string driveName)
        {
            var systemRootPath = WinCtrl.GetRootDriveName(Config.InstalledAppDataPath(ProductShape.Non));
            return string.Compare(driveName, systemRootPath, true) == 0;
        }
        /// <summary>
        /// An empty result means no shortage. Installable PR contents for the shape are added to a
        /// copy of the list first, using the first item's target directory. Space is then checked
        /// without the trailing hint. A null or empty list returns an empty builder at once.
        /// </summary>
        public static async Task<StringBuilder> CheckUpdateInstallFreeSpaceTaskAsync(List<InstallProduct> list, ProductShape shape, InstallMode mode)
        {
            if (list == null || list.Count == 0) return new StringBuilder();
            
            // アプリ本体だけだとアップデート対象追加対象のPRコンテンツが取得できない
            // そのため、先にインストール対象追加できるPRコンテンツを取得する
            // 対象となったPRコンテンツを元に容量チェックの用途で使用する
            var installablePRContentsList = await PRContents.GetInstallablePRContentsTaskAsync(shape, optionType: Config.LoadOptionType(shape), installTargetDir: list?.First()?.installTargetDir);
            var checkList = new List<InstallProduct>(list);
            PRContents.AddPRInstallContentsList(ref checkList, installablePRContentsList, false);

            return Install.CheckInstallFreeSpace(checkList, mode, null, false);
        }
        /// <summary>
        /// Returns one shortage message per drive, or an empty builder when space suffices; debug
        /// mode always returns empty. The overwrite size for AD settings is charged to the drive of
        /// the first As or Nenpinavi program product found. The hint line is appended once, only
        /// when there is a shortage and appendErrorMsg is true.
        /// </summary>
        public static StringBuilder CheckInstallFreeSpace(List<InstallProduct> list, InstallMode mode, OverwriteSettingPaths overwritePaths = null, bool appendErrorMsg = true)
        {
            if (Config.DebugMode) return new StringBuilder();

            var needSizeDictionary = Install.GetNeedFileSize(list, mode);
            if (overwritePaths != null && overwritePaths.ad != null)
            {
                var product = list.Find((d) => { return d.DataIdShape == DataShape.As_Program || d.DataIdShape == DataShape.Nenpinavi_Program; });
                if (product != null)
                {
                    var key = WinCtrl.GetRootDriveName(product.installTargetDir);
                    if (needSizeDictionary.ContainsKey(key))
                    {
                        needSizeDictionary[key] += overwritePaths.ad.installNeedFileSize;
                    }
                    else
                    {
                        needSizeDictionary.Add(key, overwritePaths.ad.installNeedFileSize);
                    }
                }
            }
            var sb = new StringBuilder();
            foreach (var pair in needSizeDictionary)
            {
                // CheckFreeSpace returns false when the drive is short, and reports the missing
                // amount in shortageSize for the message.
                if (!WinCtrl.CheckFreeSpace(out double shortageSize, pair.Value, pair.Key))
                {
                    var needSizeText = WinCtrl.FileSizeToString(shortageSize);
                    sb.AppendFormat("{0}ドライブの空き容量が{1}不足しています。", pair.Key, needSizeText);
                }
            }
            if (0 < sb.Length & appendErrorMsg)
            {
                sb.AppendLine();
                sb.AppendLine();
                sb.AppendLine("カスタムインストールで、使わないデータをインストール対象外（チェックを外す）に設定すれば、インストール出来る場合があります。");
            }
            return sb;
        }
        public static BitmapImage GetLogoImage(ProductShape shape)
        {
            var fileName = Config.ProductImageFileName(shape);
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"InsMan.Images.{fileName}");
            if (stream == null) { return null; }
            var image = new BitmapImage();
            image.BeginInit();
            image.StreamSource = stream;
            image.EndInit();
            if (image.CanFreeze && !image.IsFrozen) { image.Freeze(); }
            return image;
        }
        /// <summary>
        /// The embedded text is read as Shift_JIS. When the resource is absent, the message key
        /// itself is returned in place of the text.
        /// </summary>
        public static string GetCmnLicenseText()
        {
            var textFileName = "licenseText.txt";
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"InsMan.Texts.{textFileName}");
            if (stream == null) { return "msg_install_license_notfound"; }
            string text;
            using (var sr = new StreamReader(stream, Encoding.GetEncoding("shift_jis")))
            {
                text = sr.ReadToEnd();
            }
            return text;
        }
        /// <summary>
        /// Copies only .DLL and .EXE files from the EXES folder and advances Step once.
        /// </summary>
        public static async Task<bool> CopyAD1Exes(string targetPath, string ad1RootPath)
        {
            var exeDirName = Enum.GetName(typeof(AD1SettingDir), AD1SettingDir.EXES);
            var fromPath = Path.Combine(ad1RootPath, exeDirName);
            var toPath = Path.Combine(targetPath, exeDirName);
            ++Step;
            await File.CopyDirectoryTaskAsyncProgress(fromPath, toPath, new[] { ".DLL", ".EXE" });
            return true;
        }
        /// <summary>
        /// Copies PARTS and PARTSBMP, skipping the listed folder names, and advances Step once per
        /// folder.
        /// </summary>
        public static async Task<bool> CopyAD1Content(string targetPath, string ad1RootPath)
        {
            var contentDirTypeList = new[] { AD1SettingDir.PARTS, AD1SettingDir.PARTSBMP };
            var ignoreDirNames = new[] { "ｵﾘｼﾞﾅﾙ", "既製品", "LIXIL", "YKKAP", "カリモク家具", "松下電工", "松下電工2", "四国化成", "まどりくんＷＥＢ", "ニチハ", "タイプ別" };
            foreach (AD1SettingDir type in contentDirTypeList)
            {
                var dirName = Enum.GetName(typeof(AD1SettingDir), type);
                var fromPath = Path.Combine(ad1RootPath, dirName);
                var toPath = Path.Combine(targetPath, dirName);
                ++Step;
                await File.CopyDirectoryTaskAsyncProgress(fromPath, toPath, null, ignoreDirNames);
            }
            return true;
        }
        /// <summary>
        /// Copies two user folders and one database under Reflest. Step is not advanced here,
        /// unlike the other AD1 copy helpers.
        /// </summary>
        public static async Task CopyAD1Reflest(string targetPath, string ad1RootPath)
        {
            //Reflest
            // Reflest\USER
            // Reflest\PARTS\20_SPEED\02_USER
            // Reflest\PARTS\SPEED_USER.mdb
            var fromUserDir = Path.Combine(ad1RootPath, "Reflest", "USER");
            var toUserDir = Path.Combine(targetPath, "Reflest", "USER");
            await File.CopyDirectoryTaskAsyncProgress(fromUserDir, toUserDir);
            var fromDir = Path.Combine(ad1RootPath, "Reflest", "PARTS", "20_SPEED", "02_USER");
            var toDir = Path.Combine(targetPath, "Reflest", "PARTS", "20_SPEED", "02_USER");
            await File.CopyDirectoryTaskAsyncProgress(fromDir, toDir);
            var fromPath = Path.Combine(ad1RootPath, "Reflest", "PARTS", "SPEED_USER.mdb");
            var toPath = Path.Combine(targetPath, "Reflest", "PARTS", "SPEED_USER.mdb");
            File.CreateDir(Path.GetDirectoryName(toPath));     // この直下に置いてくれないと、ZIPファイルに置き換わる
            await File.CopyFile(fromPath, toPath);
        }
        /// <summary>
        /// Copies the CGBK\Sys config ini under an _OLD name, then the five listed files under
        /// their own names. Any source that does not exist is skipped without an error.
        /// </summary>
        public static async Task CopyAD1BukkenSysSetting(string targetPath, string ad1RootPath)
        {
            var installBukkenSysPath = Path.Combine(targetPath, "CGBK", "Sys");
            var ad1BukkenSysPath = Path.Combine(ad1RootPath, "CGBK", "Sys");
            File.CreateDir(installBukkenSysPath);
            {
                var fromPath = Path.Combine(ad1BukkenSysPath, "C01_CPUBKConfig.ini");
                var toPath = Path.Combine(installBukkenSysPath, "C01_CPUBKConfig_OLD.ini"); // 新しい設定ファイルが作られるので、旧ファイルとしてバックアップしておく
                if (System.IO.File.Exists(fromPath))
                {
                    await File.CopyFile(fromPath, toPath);
                }
            }
            var strList = new[]{
                    "C08_ServerList.ini",
                    "D01_UserList.mdb",
                    "D02_Master.mdb",
                    "D03_圧縮定義.mdb",
                    "D04_法規設定.mdb" };
            foreach (var item in strList)
            {
                var fromPath = Path.Combine(ad1BukkenSysPath, item);
                var toPath = Path.Combine(installBukkenSysPath, item);
                if (System.IO.File.Exists(fromPath))
                {
                    await File.CopyFile(fromPath, toPath);
                }
            }
        }
        /// <summary>
        /// Copies content and EXES first, then every other AD1SettingDir whose value falls outside
        /// the EXES..PARTSBMP range, so folders already handled are not copied twice. This relies
        /// on EXES through PARTSBMP forming one contiguous block in the enum: any other member
        /// placed inside that range would not be copied.
        /// </summary>
        public static async Task<bool> CopyAD1Setting(string targetPath, string ad1RootPath)
        {
            /*
             *  CGBK直下の定義ファイルと、他でコピーしているフォルダを除いてコピー
             */
            await CopyAD1Content(targetPath, ad1RootPath);
            await CopyAD1Exes(targetPath, ad1RootPath);

            foreach (AD1SettingDir item in Enum.GetValues(typeof(AD1SettingDir)))
            {
                var dirValue = (int)item;
                if (dirValue < (int)AD1SettingDir.EXES || (int)AD1SettingDir.PARTSBMP < dirValue)
                {
                    var copyTargetFolder = Enum.GetName(typeof(AD1SettingDir), item);
                    var fromPath = Path.Combine(ad1RootPath, copyTargetFolder);
                    var toPath = Path.Combine(targetPath, copyTargetFolder);
                    ++Step;
                    await File.CopyDirectoryTaskAsyncProgress(fromPath, toPath);
                }
            }
            return true;
        }
        /// <summary>
        /// Looks only for CGBK\DATA\D00_BUKKEN.mdb under the given directory, logging both the
        /// check and its result.
        /// </summary>
        public static bool AsBukkenMDBExists(string installDir)
        {
            Log.InstallStep($"{installDir}に「D00_BUKKEN.mdb」が存在しているか確認", debugOnly: false);
            bool asBukkenMDBExists = System.IO.File.Exists(Path.Combine(installDir, "CGBK", "DATA", "D00_BUKKEN.mdb"));
            Log.InstallStep($"「D00_BUKKEN.mdb」の確認結果：{asBukkenMDBExists}", debugOnly: false);
            return asBukkenMDBExists;
        }
        /// <summary>
        /// Synchronous GET that blocks the calling thread; any error is logged and returns null.
        /// </summary>
        public static MaintenanceInfo DonwloadMaintenanceInfo()
        {
            var path = new Uri(Config.ServerApi(WebAPI.Maintenance));
            var wc = new WebClientProxy();
            wc.Encoding = Encoding.UTF8;
            wc.Headers[System.Net.HttpRequestHeader.ContentType] = "application/json";
            try
            {
                var str = wc.DownloadString(path);
                return Json.ToMaintenanceInfo(str);
            }
            catch (Exception e)
            {
                Log.InstallStep($"{path}のアクセス失敗：{e.Message}", true);
                return null;
            }
            finally
            {
                wc.Dispose();
            }
        }
        /// <summary>
        /// Uses the trial account source in trial mode and the embedded account file otherwise;
        /// returns null when the load fails.
        /// </summary>
        public static EmbeddedData GetEmbeddedAccount()
        {
            if (Trial.TrialMode)
            {
                if (Trial.GetEmbeddedTrialAccount(out var outAccount)) return outAccount;
            }
            else
            {
                if (Config.LoadEmbeddedAccountFile(out var outAccount)) return outAccount;
            }
            return null;
        }
        /// <summary>
        /// Compares both paths after Path.GetFullPath with plain string equality, so case and a
        /// trailing separator matter. For example, C:\A\ and C:\A count as different.
        /// </summary>
        public static bool IsSameAD1InstallPath(string checkPath)
        {
            Log.InstallStep($"{checkPath}にAD-1がインストールされていないか確認", debugOnly: false);
            var installedAD1Path = Config.ReadAD1InstallPath();
            if (string.IsNullOrEmpty(installedAD1Path))
            {
                Log.InstallStep($"AD-1のインストール情報が見つかりません", debugOnly: false);
                return false;
            }
            var checkAD1PathFull = Path.GetFullPath(installedAD1Path);
            var checkPathFull = Path.GetFullPath(checkPath);
            if (checkAD1PathFull == checkPathFull)
            {
                Log.InstallStep($"インストール先にAD-1のインストールを確認", debugOnly: false);
                return true;
            }
            Log.InstallStep($"インストール先にAD-1はインストールされていない", debugOnly: false);
            return false;
        }

        /// <summary>
        /// Checks Reform and then MyHomePalette; when both are installed, MyHomePalette's shape and
        /// directory are used. Returns true only when that product was installed as Alone and
        /// File.IsSameDir matches its directory to installPath. installedShape is set even when the
        /// result is false.
        /// </summary>
        public static bool IsSameAloneProductInstallPath(out ProductShape installedShape, string installPath)
        {
            installedShape = ProductShape.Non;
            var installDir = string.Empty;
            if (Install.IsInstalled(ProductShape.Reform))
            {
                installedShape = ProductShape.Reform;
                if (!Config.ReadInstallTargetDir(out installDir, ProductShape.Reform)) return false;
            }
            if (Install.IsInstalled(ProductShape.MyHomePalette))
            {
                installedShape = ProductShape.MyHomePalette;
                if (!Config.ReadInstallTargetDir(out installDir, ProductShape.MyHomePalette)) return false;
            }
            if (string.IsNullOrEmpty(installDir)) return false;
            var installType = Config.LoadOptionType(installedShape);
            if (installType != OptionInstall.Alone) { return false; }
            return File.IsSameDir(installDir, installPath);
        }
        /// <param name="rootDrive">ドライブレターは不要</param>
        public static bool IsSameAloneProductInstallDrive(out string targetPath, out ProductShape installedShape, string rootDrive)
        {
            installedShape = ProductShape.Non;
            targetPath = string.Empty;
            targetPath = Config.GetDefaultInstallPath(ProductShape.As, rootDrive, false);
            return IsSameAloneProductInstallPath(out installedShape, targetPath);
        }
        /// <param name="installPath">絶対パスを指定</param>
        public static bool IsSameAsInstallPath(string installPath)
        {
            if (!Install.IsInstalled(ProductShape.As)) return false;
            if (!Config.ReadInstallTargetDir(out var installDir, ProductShape.As)) return false;
            return File.IsSameDir(installDir, installPath);
        }
        /// <param name="rootDrive">ドライブレターは不要</param>
        public static bool IsSameAsInstallDrive(string rootDrive)
        {
            var asPathText = Config.GetDefaultInstallPath(ProductShape.Reform, rootDrive, false);
            return Install.IsSameAsInstallPath(asPathText);
        }
        /// <summary>
        /// Only As and Nenpinavi updates can show a page; other shapes and the no-page case return
        /// true. The year shown is 2017 plus the first version component when that parses and
        /// exceeds 2020, otherwise "Ver" plus the component. For example, 5.00.000 gives 2022 and
        /// 3.10.0 gives Ver3. A version without a dot gives "Ver". Otherwise the result is the
        /// dialog's nullable result.
        /// </summary>
        public static bool? DispAsCloudVersionWarningPage(ProductShape UpdateProductShape, List<InstallProduct> UpdateInfoList)
        {
            if (UpdateProductShape != ProductShape.As && UpdateProductShape != ProductShape.Nenpinavi)
            {
                return true;
            }
            Config.GetUpdateMainProductVersionText(out string UpdateAsVersionText, UpdateInfoList, UpdateProductShape);
            var productVersionFirstNumber = UpdateAsVersionText.Contains('.') ? UpdateAsVersionText.Split('.')[0] : string.Empty;
            var parsed = Int32.TryParse(productVersionFirstNumber, out int firstnumber);
            int Asyear = 2017 + firstnumber;
            if (UpdateAsVersionText == "5.00.000" && Config.IsInstalledBukkenKanriCloud() && !Config.IsInstalledIxnerenDrive())
            {
                return new InsMan.InsPage.CmnAsCloud_2022WarningPage() { ProductName = Config.GetProductName(UpdateProductShape), UpdateVerText = parsed && Asyear > 2020 ? Asyear.ToString() : "Ver" + productVersionFirstNumber }.ShowDialog();
            }
            else if (Config.IsInstalledIxnerenDrive() && Config.IsDispUpdateIxnerenDriveVer(UpdateAsVersionText))
            {
                return new InsMan.InsPage.CmnAsCloud_VersionWarningPage() { ProductName = Config.GetProductName(UpdateProductShape), UpdateVerText = parsed && Asyear > 2020 ? Asyear.ToString() : "Ver" + productVersionFirstNumber }.ShowDialog();
            }
            return true;
        }

        /// <summary>
        /// Removes only a trailing .x64 or .x86, case-sensitively. For example, 5.1.0.x64 becomes
        /// 5.1.0, while 5.1.0.X64 is left unchanged.
        /// </summary>
        public static string RemoveArchitecture(string version)
        {
            return Regex.Replace(version, @"\.(x64|x86)$", "");
        }

        /// <summary>
        /// For IxnerenDrive and AsCloud, returns true unless Config.IsNewVer holds for the
        /// installed version against 5.1.0; every other shape gives false.
        /// </summary>
        public static bool IsOldIxnerenDrive(ProductShape productShape)
        {
            if (productShape == ProductShape.IxnerenDrive || productShape == ProductShape.AsCloud)
                if (!Config.IsNewVer(Config.GetInstalledVer(productShape, string.Empty), "5.1.0")) return true;
            return false;
        }
    }
}
