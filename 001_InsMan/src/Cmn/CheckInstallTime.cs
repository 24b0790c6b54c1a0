/*
 * Estimates how long installing each selected product shape will take and builds a display text
 * from the estimates. CalcInstallTime needs installProductShapeList set first. It checks the
 * server connection and downloads the product list if installProductList was not supplied. It then
 * benchmarks the machine against the first product's install directory through WinCtrl. Finally,
 * for each shape, it converts the summed download, extract and overwrite sizes to megabytes and
 * times them with WinCtrl's calculators. Results land in calcInstallTimeText, and on failure
 * ErrorMessage carries the user-facing reason while the method returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace InsMan.Cmn
{
    public class CheckInstallTime
    {
        /// <summary>
        /// Shapes to estimate, in output order; if this is null, CalcInstallTime returns false
        /// without setting ErrorMessage.
        /// </summary>
        public List<ProductShape> installProductShapeList { get; set; }
        /// <summary>
        /// Optional preloaded products; when null, CalcInstallTime downloads them and stores the
        /// result here, so a later call reuses that list.
        /// </summary>
        public List<InstallProduct> installProductList { get; set; }
        public List<LiInfo> liList { get; set; }
        public OverwriteADPaths overwritePaths { get; set; }
        public OptionInstall optionType { get; set; }
        /// <summary>
        /// When true, the download phase is counted as zero megabytes and its breakdown line is
        /// left out of the text.
        /// </summary>
        public bool localInstallMode { get; set; }
        public string easyInstallDrive { set; get; } = string.Empty;
        public string ErrorMessage { set; get; } = string.Empty;
        public string calcInstallTimeText { get; set; } = string.Empty;

        public CheckInstallTime()
        {

        }

        /// <summary>
        /// Converts bytes to mebibytes by dividing by 1024 squared; for example, 5,242,880 bytes
        /// gives 5.
        /// </summary>
        private double ByteToMByte(double val)
        {
            return val / Math.Pow(1024, 2);
        }

        /// <summary>
        /// Returns true once calcInstallTimeText has been rebuilt. Every false return except the
        /// null shape list also sets ErrorMessage, and the failures after the download step are
        /// also logged.
        /// </summary>
        public async Task<bool> CalcInstallTime()
        {
            if (installProductShapeList == null) return false;
            if (!NetWork.CheckWebliServer())
            {
                ErrorMessage = "ネットが切断されている等の理由により、サーバーに接続できません。";
                return false;
            }
            if (installProductList == null)
            {
                installProductList = await Install.DownlaodAllInstallProductList(installProductShapeList, liList, easyInstallDrive, optionType);
            }
            if (installProductList == null)
            {
                ErrorMessage = "インストールを行う情報の取得に失敗しました。";
                Log.InstallStep("インストールを行う情報の取得に失敗しました", true);
                return false;
            }

            // Only the first product's installTargetDir is used for the benchmark, so every shape
            // is timed against that one location.
            InstallProduct lastInstallProduct = installProductList.FirstOrDefault();
            if (lastInstallProduct == null)
            {
                ErrorMessage = "インストールを行う情報が見つかりません。";
                Log.InstallStep("インストールを行う情報が見つかりません", true);
                return false;
            }

            // The benchmark fills WinCtrl.baseInfo, which the log lines below read, so it has to
            // succeed before any estimate is made.
            if (!await WinCtrl.BenchmarkDownloadTime(lastInstallProduct.installTargetDir, overwritePaths))
            {
                ErrorMessage = "環境の測定に失敗しました。";
                Log.InstallStep("環境の測定に失敗しました", true);
                return false;
            }
            // The measured rates are divided by 1000 only for these log lines.
            Log.InstallStep($"ダウンロード速度：{WinCtrl.baseInfo.download / 1000} sec/MB");
            Log.InstallStep($"解凍速度：{WinCtrl.baseInfo.extract / 1000} sec/MB");
            Log.InstallStep($"コピー速度：{WinCtrl.baseInfo.copy / 1000} sec/MB");

            StringBuilder sb = new StringBuilder();
            foreach (var shape in installProductShapeList)
            {
                // Products are matched to a shape by ProductIdShape; a shape with no products gets
                // zero sizes and still gets a line in the text.
                List<InstallProduct> products = installProductList.FindAll(pro => pro.ProductIdShape == shape);
                if (products != null)
                {
                    double downloadSize = products.Select(pro => Install.CheckDataFileSize(pro, Install.CheckDataFileMode.DownloadSize)).Sum();
                    double extractSize = products.Select(pro => Install.CheckDataFileSize(pro, Install.CheckDataFileMode.ExtractSize)).Sum();
                    // Only 0.7 of the summed download size is timed; in local mode the download
                    // megabytes are forced to 0.
                    double dowMByte = ByteToMByte(downloadSize * 0.7);
                    if (localInstallMode) { dowMByte = 0; }
                    double extMByte = ByteToMByte(extractSize);
                    double adMByte = 0;
                    // Only the As and Nenpinavi shapes add the overwrite copy size; other shapes
                    // keep adMByte at 0, and the copy line below appears only when copyTime is
                    // positive.
                    if (shape == ProductShape.As || shape == ProductShape.Nenpinavi)
                    {
                        adMByte = ByteToMByte(Install.CheckOverwriteAD1Size(overwritePaths));
                    }

                    double downTime = WinCtrl.CalcDownloadTime(dowMByte);
                    double extTime = WinCtrl.CalcExtrTime(extMByte);
                    double copyTime = WinCtrl.CalcCopyTime(adMByte);
                    // The three Calc results are treated as milliseconds and summed into one span.
                    TimeSpan totalTime = TimeSpan.FromMilliseconds(downTime + extTime + copyTime);
                    // Any positive total up to one minute is raised to exactly one minute so a
                    // short install never shows zero minutes; for example, 20 seconds is shown as
                    // 0 時間1 分, while an exact zero stays zero.
                    if (0 < totalTime.TotalMilliseconds && totalTime.TotalMinutes <= 1) totalTime = TimeSpan.FromMinutes(1);

                    // The %h and %m custom formats print the hours and minutes components of the
                    // span without padding.
                    string totalTimeText = $"{totalTime:%h} 時間{totalTime:%m} 分";
                    sb.AppendFormat("　　{0} ： {1} {2}", Config.GetProductName(shape), totalTimeText, Environment.NewLine);
                    if (!localInstallMode)
                    {
                        sb.AppendFormat("  　(ダウンロード/{0}){1}", $"{TimeSpan.FromMilliseconds(downTime):%h} 時間{TimeSpan.FromMilliseconds(downTime):%m} 分", Environment.NewLine);
                        Log.InstallStep($"インストール予測：{Config.GetProductName(shape)}：ダウンロード {dowMByte} MByte {TimeSpan.FromMilliseconds(downTime).ToString()}");
                    }
                    sb.AppendFormat("  　(展開/{0}){1}", $"{TimeSpan.FromMilliseconds(extTime):%h} 時間{TimeSpan.FromMilliseconds(extTime):%m} 分", Environment.NewLine);
                    Log.InstallStep($"インストール予測：{Config.GetProductName(shape)}：解凍 {extMByte} MByte {TimeSpan.FromMilliseconds(extTime).ToString()}");
                    if (0 < copyTime)
                    {
                        sb.AppendFormat("  　(環境引継ぎ/{0}){1}", $"{TimeSpan.FromMilliseconds(copyTime):%h} 時間{TimeSpan.FromMilliseconds(copyTime):%m} 分", Environment.NewLine);
                        Log.InstallStep($"インストール予測：{Config.GetProductName(shape)}：環境引継ぎ {adMByte} MByte {TimeSpan.FromMilliseconds(copyTime).ToString()}");
                    }
                }
            }

            string text = sb.ToString();
            // An empty shape list leaves the builder empty, so calcInstallTimeText becomes empty
            // while the method still returns true.
            if (string.IsNullOrEmpty(text)) calcInstallTimeText = string.Empty;
            else calcInstallTimeText = text;

            return true;
        }

    }
}
