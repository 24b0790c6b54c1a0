/*
 * Finds the extra content on offer for a product and adds the chosen items to the install list.
 * The first method fetches the server's PR list, drops entries already installed at the same
 * version, downloads the update config for the rest and returns install entries tagged with the
 * target folder, product and license. The second method optionally asks the user through
 * PRContentsWindow, then merges the results into the caller's list by dataId.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using InsMan.InsPage;

namespace InsMan.Cmn
{
    /// <summary>
    /// 製品に追加でインストールできるお知らせ(PR)コンテンツ
    /// </summary>
    public static class PRContents
    {
        /// <summary>
        /// サーバーのPRコンテンツのうち、インストール先に同じバージョンが入っていないもの
        /// </summary>
        public static async Task<List<InstallProduct>> GetInstallablePRContentsTaskAsync(ProductShape shape, LiInfo? licenseInfo = null, OptionInstall optionType = OptionInstall.Non, string? installTargetDir = null)
        {
            var config = new InstallProductConfig();
            List<PRData> prList = await config.GetAllPRInstallConfigTaskAsync((int)shape);
            var installedList = new List<InstallProduct>();
            // Installed info is read only when a target folder is given; otherwise nothing is
            // treated as installed.
            if (!string.IsNullOrEmpty(installTargetDir) && Config.LoadInstalledProductInfo(out var loaded, installTargetDir, shape, true) && loaded != null) installedList = loaded;
            // A PR entry is dropped when an installed product with the same dataId has any data
            // entry whose installVer matches prVer. With an installed version of 1.2 and a prVer
            // of 1.2 the entry is dropped; with 1.1 it is kept.
            prList = prList.FindAll(pr => !installedList.Exists(i => i.dataId == pr.dataId && (i.dataList?.Exists(d => Config.IsSameVer(d.installVer, pr.prVer)) ?? false)));
            if (prList.Count == 0) return new List<InstallProduct>();

            var result = new List<InstallProduct>();
            try
            {
                // A null parse result is treated as an empty list.
                foreach (var product in Json.ToInstallProductList(config.DonwloadPRContentsUpdateConfig(prList)) ?? new List<InstallProduct>())
                {
                    // Entries without a data list, or entries that the option type says to skip,
                    // are left out.
                    if (product.dataList == null || Config.IsSkipInstallData(product.DataIdShape, optionType)) continue;
                    product.installTargetDir = installTargetDir ?? string.Empty;
                    product.ProductIdShape = shape;
                    product.licenseId = licenseInfo?.LicenseId ?? 0;
                    // The PR text comes from the matching PR entry, and falls back to the
                    // product's own text when there is none.
                    product.prItemText = prList.Find(pr => pr.dataId == product.dataId)?.dataText ?? product.text;
                    result.Add(product);
                }
            }
            catch (System.Exception e)
            {
                // Logged as an error step, which caches and posts it; any entries collected before
                // the failure are still returned.
                Log.InstallStep($"PRコンテンツ情報の取得失敗：{e.Message}", true);
            }
            return result;
        }

        /// <summary>
        /// PRコンテンツをインストール対象に加える。selectByUserなら選択画面で選ばれたものだけ。既にある項目は加えない
        /// </summary>
        public static void AddPRInstallContentsList(ref List<InstallProduct> installList, List<InstallProduct> prContentsList, bool selectByUser)
        {
            if (prContentsList == null || prContentsList.Count == 0) return;
            if (selectByUser)
            {
                var window = new PRContentsWindow(prContentsList);
                window.ShowDialog();
                // The dialog's chosen list replaces the offered list, so unchosen items are not
                // added.
                prContentsList = window.needInstallContentsList;
            }
            var list = installList ?? new List<InstallProduct>();
            // An item is skipped when the list already holds an entry with the same dataId. A null
            // installList becomes a new list and is written back through ref.
            list.AddRange(prContentsList.Where(pr => !list.Exists(i => i.dataId == pr.dataId)));
            installList = list;
        }
    }
}
