/*
 * Talks to the license server and keeps the per-user saved login on disk. GetAllInfo and
 * GetAllInfoTaskAsync post the company ID and password as form values, decode the reply as
 * Shift-JIS and parse its XML into LiInfo records. GetSelectLicenseInfo picks which records apply
 * to a product and whether the user must choose among several. DwonloadProductVer and
 * DownloadAsCloudVer use that choice to attach to each license the newest data version released by
 * its maintenance limit. Logins are stored as key=value lines in .dat files under
 * LocalApplicationData, per mode. CallCheckSupportLicense sends the saved account to a support
 * endpoint and turns the returned one-time password into a login URL.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml;
using System.Management;
using System.Diagnostics;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.IO;

namespace InsMan.Cmn
{
    public static class WebLi
    {
        //============================================================
        // *.datファイル
        //============================================================
        // 会社ID
        // パスワード
        // 使用者名
        // 保存

        private const string KeyId = "会社ID"                      ;
        /// <summary>
        /// These constants, with KeyId above, are the keys of the key=value lines in the saved
        /// login files. GetUserInfo switches on them and AppendOrUpdate writes them, so renaming
        /// one leaves existing files unreadable for that field.
        /// </summary>
        private const string KeyPass = "ﾊﾟｽﾜｰﾄﾞ"                    ;
        private const string KeyName = "使用者名"                    ;
        private const string keySave = "保存"                      ;
        //============================================================
        static bool ValidateRemoteCertificate(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
        {
            // If the certificate is a valid, signed certificate, return true.
            if (error == SslPolicyErrors.None)
            {
                return true;
            }

            Console.WriteLine("X509Certificate [{0}] Policy Error: '{1}'", cert.Subject, error.ToString());

            return false;
        }

        static bool OnRemoteCertificateValidationCallback(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        static void SetDebugSSL()
        {
        }

        /// <summary>
        /// サーバーと通信してライセンス情報を取得する。
        /// </summary>
        /// <example>
        /// <code>
        /// list = WebLi.GetAllInfo(newId, newPass);
        /// </code>
        /// </example>
        public static List<LiInfo> GetAllInfo(string companyId, string pass)
        {
            // Forces TLS 1.2 process-wide through ServicePointManager before the request. The
            // setting stays in force for every later request in the process.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            SetDebugSSL();

            // A malformed URL from Config.ServerApi makes this constructor throw outside the try,
            // so the exception reaches the caller instead of becoming null.
            var uri = new Uri(Config.ServerApi(WebAPI.License));

            var wc = new WebClientProxy();
            wc.Encoding = System.Text.Encoding.UTF8;

            try
            {
                var ps = new NameValueCollection()
                {
                    {KeyId,companyId},
                    {"パスワード", pass}
                };

                // UploadValues sends the collection as a POST form body and blocks until the
                // response bytes arrive. Network errors land in the catch below.
                byte[] resData = wc.UploadValues(uri, ps);
                // The reply bytes are decoded with Config.enc_shift_jis, not with the client's
                // UTF-8 setting.
                string result = Config.enc_shift_jis.GetString(resData);

                List<LiInfo> liInfo;
                // ToWebLiInfo's bool result is not used. A reply whose root has no children
                // returns an empty list, while malformed XML throws and ends as null.
                ToWebLiInfo(out liInfo, result);
                return liInfo;
            }
            catch (Exception e)
            {
                // Any failure here (network, decoding or XML parsing) is logged and returned as
                // null. Callers must tell null (failed) apart from an empty list (no licenses).
                Log.InstallStep("ライセンス認証失敗：" + e.Message, true);
                return null;
            }
            finally
            {
                wc.Dispose();
            }

        }

        /// <summary>
        /// 本指定日時の時点で最新となるDataのバージョンを返す。
        /// </summary>
        /// <param name="product"></param>
        /// <param name="checkTime"></param>
        /// <returns></returns>
        static string GetLatestDataVer(InstallProduct product, DateTime checkTime)
        {
            // A null product, such as a failed DownloadProductUpdateInfo, yields an empty version.
            if (product == null) { return string.Empty; }

            string ver = string.Empty;
            DateTime latest = DateTime.MinValue;
            // Keeps the installVer of the latest release time not after checkTime, and skips
            // entries whose release text does not parse. Example: releases at t1 < t2 with
            // checkTime between them give t1's version.
            foreach (var data in product.dataList)
            {
                DateTime t;
                if (DateTime.TryParse(data.release, out t) == false) { continue; }
                if (checkTime < t) { continue; }
                // Using <= means that among entries with the same release time, the one listed
                // last wins.
                if (latest <= t)
                {
                    latest = t;
                    ver = data.installVer;
                }
            }

            // Empty when no entry was released by checkTime.
            return ver;
        }

        /// <summary>
        /// 指定した製品の最新インストールデータ情報をCONSERVERからダウンロードする。
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        static async Task<InstallProduct> DownloadProductUpdateInfo(ProductShape shape)
        {
            //コンフィグ取得
            InstallProductConfig installProductConfig = new InstallProductConfig();
            // Fetches the product's install configuration, passing the ProductShape's numeric
            // value.
            InstallProduct product = await installProductConfig.DownloadInstallConfigTaskAsync((int)shape, false);
            if (product == null)
            {
                return null;
            }

            //内容チェック
            if (product.children == null)
            {
                //子供なし
                return null;
            }

            // The child whose DataIdShape equals the main program's data shape for this product
            // carries the dataList that GetLatestDataVer scans.
            DataShape dataShape = Config.GetMainProgramDataShape(shape);

            // リリース情報取得
            InstallProduct mainInstallProduct = product.children.Find(p => p.DataIdShape == dataShape);
            // A missing config, children list or matching child each yields null. GetLatestDataVer
            // turns that null into an empty version.
            if (mainInstallProduct == null)
            {
                return null;
            }

            return mainInstallProduct;
        }

        /// <summary>
        /// 表示するライセンスを設定する。
        /// </summary>
        /// <param name="license"></param>
        /// <param name="dispSelLicensePage"></param>
        /// <param name="productShape"></param>
        /// <param name="allLicenseList"></param>
        /// <returns>表示ページ設定ができたらTRUE.できない場合はfalse.</returns>
        public static bool GetSelectLicenseInfo(out List<LiInfo> license, out bool dispSelLicensePage, ProductShape productShape, List<LiInfo> allLicenseList)
        {
            // Both outs start as an empty list and false, so every early return leaves them
            // defined. A false return means no license matched the product.
            license = new List<LiInfo>();
            dispSelLicensePage = false;

            if (allLicenseList == null) { return false; }


            // Keeps only licenses whose ProductId equals the server-side id mapped from
            // productShape.
            List<LiInfo> list = allLicenseList.FindAll(info => info.ProductId == Config.GetWebLiProductShape(productShape));
            if (list == null) { return false; }
            if (list.Count() <= 0) { return false; }

            // Sorted by ascending LicenseId, so "first" in every branch below means the lowest id.
            list.Sort((a, b) => a.LicenseId - b.LicenseId);

            // Debug mode bypasses the trial and maintenance rules. A single license is used
            // directly, and two or more go to the selection page.
            if (Config.DebugMode == true)
            {
                if (list.Count() == 1)
                {
                    LiInfo l = list.FirstOrDefault();
                    if (l == null) { return false; }
                    dispSelLicensePage = false;
                    license.Add(l);
                }
                else
                {
                    dispSelLicensePage = true;
                    license.AddRange(list);
                }
                return true;
            }


            //お試し版は全製品に適用可能。
            if (Trial.TrialMode == true)
            {
                // In trial mode the lowest-id license is used without a selection page.
                LiInfo l = list.FirstOrDefault();
                if (l == null) { return false; }
                dispSelLicensePage = false;
                license.Add(l);
                return true;
            }

            //メンテナンスユーザーのみの場合ライセンス選択画面は開かない（ただし「ecoNavi」特殊製品以外の場合）             
            if (list.Exists(l => l.IsMaintenanceUser == false))
            {
                //優先するライセンスのある場合は複数ライセンス表示（そのまま選ばせる）
                dispSelLicensePage = true;
                // If even one license is not maintenance-only, the user chooses from all of this
                // product's licenses, maintenance-only ones included.
                license.AddRange(list);
            }
            else
            {
                // Here every license is maintenance-only, so one is picked automatically, by
                // default the lowest id.
                LiInfo l = list.FirstOrDefault();
                if (l == null) { return false; }

                // ecoNaviを見ることで、どのエコナビにするか選択するので、
                // 「有効なセンサーバージョン」を表示しないライセンスを優先して使わせる
                // （ecoNaviを見ないであえてエコナビを使う場合でも、AS画面上には設定ボタンがない）
                if (productShape == ProductShape.As && l.IsEcoNavi())
                {
                    // For ProductShape.As, an ecoNavi license at the front is replaced by the
                    // first non-ecoNavi one in id order. If there is none, the ecoNavi license
                    // stays.
                    LiInfo l2 = list.Find(li => !li.IsEcoNavi());
                    if (l2 != null) { l = l2; }
                }

                dispSelLicensePage = false;
                license.Add(l);
            }

            return true;
        }

        /// <summary>
        /// 有効ライセンスが使用できる製品バージョンをサーバーからダウンロードする。
        /// </summary>
        /// <param name="checkLicence">有効ライセンスのあるライセンス情報一覧</param>
        /// <returns>ライセンスリストのverにバージョン情報が格納されて返る</returns>
        public static async Task<List<LiInfo>> DwonloadProductVer(List<LiInfo> checkLicence)
        {
            // Builds the result grouped by product in ProductShape enum order. Licenses whose
            // ProductId matches no enum value other than Non and CpuInfo are left out.
            List<LiInfo> newList = new List<LiInfo>();
            
            foreach (ProductShape shape in Enum.GetValues(typeof(ProductShape)))
            {
                if (shape == ProductShape.Non || shape == ProductShape.CpuInfo)
                {
                    continue;
                }

                // 製品構成で分ける
                List<LiInfo> findLicenseList = checkLicence.FindAll(info => info.ProductId == Config.GetWebLiProductShape(shape));
                if (findLicenseList == null || findLicenseList.Count() <= 0)
                {
                    continue;
                }
                
                // 最優先で有効にするライセンスを取得（本体がインストールされているか判定する為）
                List<LiInfo> checkLicList;
                bool dispSelLicensePage;
                // GetSelectLicenseInfo is called here only to learn whether a selection page would
                // be shown for this product's licenses.
                GetSelectLicenseInfo(out checkLicList, out dispSelLicensePage, shape, findLicenseList);
                if (dispSelLicensePage)
                {
                    //プロダクトコンフィグダウンロード 
                    InstallProduct mainInstallProduct = await DownloadProductUpdateInfo(shape);

                    foreach (LiInfo info in findLicenseList)
                    {
                        // ダウンロードした製品の製品情報から、該当ライセンスがアクセス可能なバージョンを設定
                        info.Ver = GetLatestDataVer(mainInstallProduct, info.MaintenanceLimit);
                        newList.Add(info);
                    }
                    continue;
                }

                // Without a selection page the licenses are added as received, with Ver unchanged.
                newList.AddRange(findLicenseList);
            }
            
            return newList;
        }

        // 「AsCloud」は製品が1つしかなく、ライセンスも1つしかないのでこのシンプルな作りにする。
        public static async Task<List<LiInfo>> DownloadAsCloudVer(List<LiInfo> checkLicence)
        {
            // Same steps as DwonloadProductVer, but only for ProductShape.AsCloud. Licenses of
            // every other product are absent from the result.
            List<LiInfo> newList = new List<LiInfo>();
            
            foreach (ProductShape shape in Enum.GetValues(typeof(ProductShape)))
            {
                // AsCloudのみ
                if (shape != ProductShape.AsCloud)
                {
                    continue;
                }

                // 製品構成で分ける
                List<LiInfo> findLicenseList = checkLicence.FindAll(info => info.ProductId == Config.GetWebLiProductShape(shape));
                if (findLicenseList == null || findLicenseList.Count() <= 0)
                {
                    continue;
                }
                
                // 最優先で有効にするライセンスを取得（本体がインストールされているか判定する為）
                List<LiInfo> checkLicList;
                bool dispSelLicensePage;
                GetSelectLicenseInfo(out checkLicList, out dispSelLicensePage, shape, findLicenseList);
                if (dispSelLicensePage)
                {
                    //プロダクトコンフィグダウンロード 
                    InstallProduct mainInstallProduct = await DownloadProductUpdateInfo(shape);

                    foreach (LiInfo info in findLicenseList)
                    {
                        // ダウンロードした製品の製品情報から、該当ライセンスがアクセス可能なバージョンを設定
                        info.Ver = GetLatestDataVer(mainInstallProduct, info.MaintenanceLimit);
                        newList.Add(info);
                    }
                    continue;
                }

                newList.AddRange(findLicenseList);
            }
            
            return newList;
        }

        /// <summary>
        /// Async counterpart of GetAllInfo with the same request, decoding, parsing and
        /// null-on-failure behaviour.
        /// </summary>
        public static async Task<List<LiInfo>> GetAllInfoTaskAsync(string companyId, string pass)
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            SetDebugSSL();

            var uri = new Uri(Config.ServerApi(WebAPI.License));

            var wc = new WebClientProxy();
            wc.Encoding = System.Text.Encoding.UTF8;

            try
            {
                var ps = new NameValueCollection()
                {
                    {KeyId,companyId},
                    {"パスワード", pass}
                };

                Task<byte[]> task = wc.UploadValuesTaskAsync(uri, ps);
                // Awaits the upload through NetWork.Timeout, with NetWork.DefaultTimeout as the
                // limit.
                byte[] resData = await NetWork.Timeout(task, NetWork.DefaultTimeout);
                string result = Config.enc_shift_jis.GetString(resData);

                List<LiInfo> liInfo;
                ToWebLiInfo(out liInfo, result);
                return liInfo;

            }
            catch (Exception e)
            {
                Log.InstallStep("ライセンス認証失敗：" + e.Message, true);
                return null;
            }
            finally
            {
                wc.Dispose();
            }

        }

        /// <summary>
        /// Expects a root element holding LicenseSet elements, each child of which is one license.
        /// Returns false only when the root has no child nodes. Malformed XML throws from LoadXml.
        /// </summary>
        static bool ToWebLiInfo(out List<LiInfo> liList, string strXml)
        {
            liList = new List<LiInfo>();

            var xmlDoc = new XmlDocument();
            // A null XmlResolver stops the parser from resolving external DTDs or entities
            // referenced in the reply.
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(strXml);
            XmlNode parentNode = xmlDoc.DocumentElement;

            if (parentNode.HasChildNodes == false) { return false; }

            foreach (XmlNode node in parentNode.ChildNodes)
            {
                // ノード名でチェック
                if (node.HasChildNodes == false) { continue; }
                // Root children other than non-empty LicenseSet elements are ignored.
                if (node.Name != "LicenseSet") { continue; }

                foreach (XmlNode licenseInfoNode in node.ChildNodes)
                {
                    // Every non-empty child of a LicenseSet becomes one LiInfo, whatever its
                    // element name.
                    if (licenseInfoNode.HasChildNodes == false) { continue; }

                    LiInfo lInfo = new LiInfo();
                    foreach (XmlNode tagAndInfoNode in licenseInfoNode.ChildNodes)
                    {
                        string tagName = tagAndInfoNode.Name;
                        // Unlisted tags are ignored. A date or bool that fails to parse leaves the
                        // LiInfo default, while an int that fails to parse stores 0.
                        switch (tagName)
                        {
                            case "製品名":
                                lInfo.ProductName = tagAndInfoNode.InnerText;
                                break;

                            case "保守期限":
                                DateTime t;
                                if (DateTime.TryParse(tagAndInfoNode.InnerText, out t))
                                {
                                    lInfo.MaintenanceLimit = t;
                                }
                                break;

                            case "製品ID":
                                int i;
                                int.TryParse(tagAndInfoNode.InnerText, out i);
                                // Cast without a range check, so any integer, including 0 from a
                                // failed parse, becomes a WebLiProductShape.
                                lInfo.ProductId = (WebLiProductShape)i;
                                break;

                            case "ライセンス名":
                                lInfo.LicenseName = tagAndInfoNode.InnerText;
                                break;

                            case "ライセンスID":
                                int liceseId;
                                int.TryParse(tagAndInfoNode.InnerText, out liceseId);
                                lInfo.LicenseId = liceseId;
                                break;

                            // Each child has a 1-based "number" attribute, and its value is ORed
                            // into ProductCompositeBit[number-1]. Repeats and the Add tag below
                            // therefore accumulate bits: number 2 with 5 then 8 leaves element 1
                            // at 13. A missing or non-numeric attribute throws, so the whole fetch
                            // returns null.
                            case "製品構成BITSet":
                                {
                                    if (tagAndInfoNode.HasChildNodes == false) { break; }
                                    foreach (XmlNode bitNode in tagAndInfoNode.ChildNodes)
                                    {
                                        long data;
                                        long.TryParse(bitNode.InnerText, out data);

                                        int index;
                                        int.TryParse(bitNode.Attributes["number"].InnerText, out index);

                                        lInfo.ProductCompositeBit[index - 1] |= data;
                                    }
                                }
                                break;

                            // Merged into the same ProductCompositeBit elements as the tag above,
                            // by OR.
                            case "製品構成BITSetAdd":
                                {
                                    if (tagAndInfoNode.HasChildNodes == false) { break; }
                                    foreach (XmlNode bitNode in tagAndInfoNode.ChildNodes)
                                    {
                                        long data;
                                        long.TryParse(bitNode.InnerText, out data);

                                        int index;
                                        int.TryParse(bitNode.Attributes["number"].InnerText, out index);

                                        lInfo.ProductCompositeBit[index - 1] |= data;
                                    }
                                }
                                break;

                            case "所有本数":
                                int ct;
                                int.TryParse(tagAndInfoNode.InnerText, out ct);
                                lInfo.LicenseCount = ct;
                                break;

                            case "利用開始日":
                                if (DateTime.TryParse(tagAndInfoNode.InnerText, out DateTime dt))
                                {
                                    lInfo.ServerTime = dt;
                                }
                                break;
                            case "保守一時停止":
                                if (bool.TryParse(tagAndInfoNode.InnerText, out bool isStop))
                                {
                                    lInfo.StopMaintenance = isStop;
                                }
                                break;
                            case "保守停止理由":
                                lInfo.MaintenanceStopMsg = tagAndInfoNode.InnerText;
                                break;
                        }
                    }
                    // Added even when no known tag was present, with every field at its default.
                    liList.Add(lInfo);
                }
            }

            return true;
        }

        //============================================================
        private static string WebLicenseAppDir()
        {
            // The path is built under LocalApplicationData, and File.CreateDir is called on it on
            // every call. Here File resolves to a type with CreateDir, so reads and writes
            // elsewhere spell out System.IO.File.
            string appDir   
                = Path.Combine
                (
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "ExampleVendor",
                    "WebLicense"
                );
            File.CreateDir(appDir);


            return appDir;
        }
        private static string WebLiAD1UserFilePath()
        {
            // Read only as a fallback by LoadLoginUserText; no method here writes it.
            return Path.Combine(WebLicenseAppDir(), "Login.dat");
        }

        private static string WebLiUserFilePath()
        {
            string dir      = WebLicenseAppDir();
            // Trial mode switches to its own file. WebLiAsCloudUserFilePath uses the same trial
            // name, so trial logins are shared between AS and AsCloud.
            string filename = Trial.TrialMode ? "Login_as_trial.dat" : "Login_as.dat";

            return Path.Combine(dir, filename);
        }

        private static string WebLiAsCloudUserFilePath()
        {
            string dir      = WebLicenseAppDir();
            string filename = Trial.TrialMode ? "Login_as_trial.dat" : "Login_ascl.dat";

            return Path.Combine(dir, filename);
        }

        /// <summary>
        /// Reads the login file as Shift-JIS text split into lines. When the AS file is missing and
        /// loadAD1Info is true, Login.dat is tried instead. Returns false when no file exists,
        /// reading fails or the text is empty.
        /// </summary>
        private static bool LoadLoginUserText(out List<string> rows, bool loadAD1Info)
        {
            rows = new List<string>();

            // まずASの情報を取得
            string loadPath = WebLiUserFilePath();
            if (!System.IO.File.Exists(loadPath))
            {
                if (loadAD1Info)
                {
                    // ASの情報がなければAD1化情報を取得
                    loadPath = WebLiAD1UserFilePath();
                }
                else
                {
                    return false;
                }
            }

            if (!System.IO.File.Exists(loadPath)) { return false; }

            string text = string.Empty;
            try
            {
                text = System.IO.File.ReadAllText(loadPath, Config.enc_shift_jis);
            }
            catch (Exception e)
            {
                Log.InstallStep(loadPath + "読込失敗：" + e.Message, true);
                return false;
            }
            if (string.IsNullOrEmpty(text)) { return false; }

            // Splits only on Environment.NewLine, matching how the Save methods join rows. A file
            // with other line endings stays one row.
            string[] rowData = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            rows = new List<string>(rowData);
            if (rows.Count() <= 0) { return false; }
            return true;
        }

        private static bool LoadLoginAsCloudUserText(out List<string> rows, bool loadAD1Info)
        {
            rows = new List<string>();

            // まずAsCloudの情報を取得
            string loadPath = WebLiAsCloudUserFilePath();
            if (!System.IO.File.Exists(loadPath))
            {
                // Without an AsCloud file, loading falls back to the AS file, and to Login.dat
                // when loadAD1Info is true. AsCloud loads and saves then start from those rows.
                return LoadLoginUserText(out rows, loadAD1Info);
            }

            string text = string.Empty;
            try
            {
                text = System.IO.File.ReadAllText(loadPath, Config.enc_shift_jis);
            }
            catch (Exception e)
            {
                Log.InstallStep(loadPath + "読込失敗：" + e.Message, true);
                return false;
            }
            if (string.IsNullOrEmpty(text)) { return false; }

            string[] rowData = text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
            rows = new List<string>(rowData);
            if (rows.Count() <= 0) { return false; }
            return true;
        }
        private static (string key, string val) GetKeyAndVal(string line)
        {
            // Splits on every '=', so the value is the text between the first and second '='. For
            // example, "k=a=b" yields ("k","a"). A line without '=' gives an empty key, which
            // matches no constant.
            string[] keyAndVal = line.Split('=');
            if (keyAndVal.Count() < 2) { return (string.Empty, string.Empty); }
            return (keyAndVal[0], keyAndVal[1]);
        }
        private static (string id, string pass, string name, string save) GetUserInfo(List<string> rows)
        {
            string id = string.Empty;
            string pass = string.Empty;
            string name = string.Empty;
            string save = string.Empty;

            // A later row with the same key overwrites an earlier one. Unknown keys are skipped,
            // and missing keys stay empty.
            foreach (string row in rows)
            {
                (string key, string val) = GetKeyAndVal(row);
                switch (key)
                {
                    case KeyId:     id = val; break;
                    case KeyPass:   pass = val; break;
                    case KeyName:   name = val; break;
                    case keySave:   save = val; break;
                }
            }

            return (id, pass, name, save);
        }

        public static bool LoadLoginUserInfo(out string id, out string pass, out string name)
        {
            id = string.Empty;
            pass = string.Empty;
            name = string.Empty;

            // 各自のApplicationDataに保持
            List<string> rows;
            // Passing true lets Login.dat supply the login when the AS file is absent. The save
            // flag is read but not returned.
            if (!LoadLoginUserText(out rows, true)) { return false; }
            (id, pass, name, _) = GetUserInfo(rows);

            return true;
        }

        public static bool LoadLoginAsCloudUserInfo(out string id, out string pass, out string name)
        {
            id = string.Empty;
            pass = string.Empty;
            name = string.Empty;

            // 各自のApplicationDataに保持
            List<string> rows;
            if (!LoadLoginAsCloudUserText(out rows, true)) { return false; }
            (id, pass, name, _) = GetUserInfo(rows);

            return true;
        }

        /// <summary>
        /// ログイン情報ユーザー情報が保存済みか
        /// </summary>
        /// <returns></returns>
        public static bool LoginUserInfoExists()
        {
            List<string> rows;
            // Unlike LoadLoginUserInfo, the fallback file is not consulted. Both id and password
            // must be non-empty.
            if (!LoadLoginUserText(out rows, false)) { return false; }
            (string id, string pass, _, _) = GetUserInfo(rows);

            if (string.IsNullOrEmpty(id)) { return false; }
            if (string.IsNullOrEmpty(pass)) { return false; }

            return true;
        }

        /// <summary>
        /// 指定したrowsのkeyからrowを取得し、見つからなかった場合は追記する
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="key"></param>
        /// <param name="val"></param>
        private static void AppendOrUpdate(ref List<string> rows, string key, string val)
        {
            // Replaces the first row with this key in place, or appends one. Rows with other keys
            // are kept. The value is written raw, so a value containing '=' or a newline does not
            // read back unchanged.
            string query = string.Format("{0}={1}", key, val);
            int i = rows.FindIndex(row => GetKeyAndVal(row).key == key);
            if (i < 0)
            {
                rows.Add(query);
            }
            else
            {
                rows[i] = query;
            }
        }

        public static bool SaveLoginUserInfo(string id, string pass, string name)
        {
            List<string> rows;
            // The load result is ignored. When nothing was read, rows is empty and the file is
            // written with just the four keys. Login.dat is never read here.
            LoadLoginUserText(out rows, false);
            var userInfo = GetUserInfo(rows);
            // Returns false when nothing would change, the same as on a write error, so false
            // alone does not mean failure.
            if ((id == userInfo.id) && (pass == userInfo.pass) && (name == userInfo.name) && (userInfo.save == "true"))
            {
                return false;    // すでに保存されている場合は保存しない
            }

            AppendOrUpdate(ref rows, KeyId, id);
            AppendOrUpdate(ref rows, KeyPass, pass);
            AppendOrUpdate(ref rows, KeyName, name);
            // The save flag is always the exact string "true", which the equality check above
            // compares against.
            AppendOrUpdate(ref rows, keySave, "true");



            // 各自のApplicationDataに保持
            string saveStr = string.Join(Environment.NewLine, rows.ToArray());
            string savePath = WebLiUserFilePath();
            try
            {
                // Overwrites the whole file in Shift-JIS, the encoding the loaders read with.
                System.IO.File.WriteAllText(savePath, saveStr, Config.enc_shift_jis);
            }
            catch (Exception e)
            {
                Log.InstallStep(savePath + "書込失敗：" + e.Message, true);
                return false;
            }

            return true;
        }

        public static bool SaveLoginAsCloudUserInfo(string id, string pass, string name)
        {
            List<string> rows;
            // If no AsCloud file exists, rows come from the AS file through the fallback. Any
            // extra rows it holds are copied into the new AsCloud file.
            LoadLoginAsCloudUserText(out rows, false);
            var userInfo = GetUserInfo(rows);
            if ((id == userInfo.id) && (pass == userInfo.pass) && (name == userInfo.name) && (userInfo.save == "true"))
            {
                return false;    // すでに保存されている場合は保存しない
            }

            AppendOrUpdate(ref rows, KeyId, id);
            AppendOrUpdate(ref rows, KeyPass, pass);
            AppendOrUpdate(ref rows, KeyName, name);
            AppendOrUpdate(ref rows, keySave, "true");



            // 各自のApplicationDataに保持
            string saveStr = string.Join(Environment.NewLine, rows.ToArray());
            string savePath = WebLiAsCloudUserFilePath();
            try
            {
                System.IO.File.WriteAllText(savePath, saveStr, Config.enc_shift_jis);
            }
            catch (Exception e)
            {
                Log.InstallStep(savePath + "書込失敗：" + e.Message, true);
                return false;
            }

            return true;
        }

        // CallCheckSupportLicense メソッドの定義
        public static Tuple<bool, string> CallCheckSupportLicense(string AccessUrl, out string ResultUrl)
        {
            // Sets TLS 1.2 process-wide, then blocks the calling thread on the async request with
            // GetAwaiter().GetResult().
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                // 非同期メソッドを呼び出して結果を取得
                var result = CheckSupportLicenseAsync(AccessUrl).GetAwaiter().GetResult();
                ResultUrl = result.Item1;

                // Item1が空文字でないかをチェックして成功/失敗を判定
                bool success = !string.IsNullOrEmpty(ResultUrl);
                // A non-empty URL means success. In that case Item2 is the empty string; otherwise
                // it carries the error text from CheckSupportLicenseAsync.
                return Tuple.Create(success, result.Item2);
            }
            catch (Exception ex)
            {
                // 例外発生時の処理、スタックトレースを含めたエラーメッセージを返す
                ResultUrl = string.Empty;
                string errorDetails = $"Exception occurred: {ex.Message}\n{ex.StackTrace}";
                return Tuple.Create(false, errorDetails);
            }
        }

        // CheckSupportLicenseAsync メソッドの定義
        private static async Task<Tuple<string, string>> CheckSupportLicenseAsync(string AccessUrl)
        {
            try
            {
                // Creates a new HttpClient per call and disposes it with the using block. When the
                // 30-second Timeout expires, the request fails with the TaskCanceledException
                // handled below.
                using (HttpClient client = new HttpClient())
                {
                    // タイムアウト設定を30秒に延長
                    client.Timeout = TimeSpan.FromSeconds(30);

                    // POSTリクエストのURLを設定
                    string postUrl = "https://support.service.example/auth/otprequest";
                    // GetWebLicenseAccount関数を呼び出してCoIDとCoPASSを取得
                    GetWebLicenseAccount(out string CoID, out string CoPASS);

                    // PCのMACアドレス、コンピューター名、ユーザー名を取得し、ハイフンを挿入
                    string macAddress = GetMacAddress();
                    // The account comes only from the non-trial AS login file.
                    // GetWebLicenseAccount's result is not checked, so without a saved login an
                    // empty id and pw are sent.
                    string computerName = Environment.MachineName;
                    string userName = Environment.UserName;

                    // POSTリクエストの内容をフォーマット
                    string content = "{\"id\":\"" + CoID + "\",\"pw\":\"" + CoPASS + "\",\"pcinfo\":\"" + macAddress + "&" + computerName + "&" + userName + "\"}";

                    // Values are inserted unescaped, so the id, password and machine details must
                    // contain no quote or backslash for the body to remain valid JSON. pcinfo
                    // joins MAC, machine name and user name with '&'.
                    System.Net.Http.StringContent stringContent = new StringContent(content, Encoding.UTF8, "application/json");

                    // POSTリクエストを送信
                    Console.WriteLine("Sending POST request to " + postUrl);
                    // The logged copy masks the password with asterisks; the rest matches the body
                    // being sent.
                    Console.WriteLine("Request content: " + "{\"id\":\"" + CoID + "\",\"pw\":\"****\",\"pcinfo\":\"" + macAddress + "&" + computerName + "&" + userName + "\"}");
                    // ConfigureAwait(false) lets the continuations run without the caller's
                    // synchronization context. That matters because CallCheckSupportLicense blocks
                    // on this task.
                    HttpResponseMessage response = await client.PostAsync(postUrl, stringContent).ConfigureAwait(false);

                    // 応答が成功した場合
                    if (response.IsSuccessStatusCode)
                    {
                        // 応答の内容を読み取る
                        string responseBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        Console.WriteLine("Response received.");
                        // 応答からOTPを抽出
                        var match = Regex.Match(responseBody, "\"otp\":\"(.*?)\"");
                        // The OTP comes from the first "otp":"..." pair found by regex, not by a
                        // JSON parser. The lazy group stops at the next quote, and whitespace
                        // around the colon prevents a match.
                        if (match.Success)
                        {
                            // The otp and AccessUrl are inserted into the query string without URL
                            // encoding, so both must already be URL-safe.
                            string otp = match.Groups[1].Value;
                            // 成功時はOTPを含むURLと空文字列を返す
                            return Tuple.Create($"https://support.service.example/auth/otplogin?otp={otp}&url={AccessUrl}", string.Empty);
                        }
                        else
                        {
                            // 応答にOTPが含まれていない場合はエラーメッセージを返す
                            return Tuple.Create(string.Empty, "OTP not found in the response.");
                        }
                    }
                    else
                    {
                        // HTTPリクエストに失敗した場合はエラーメッセージを返す
                        return Tuple.Create(string.Empty, $"Error: HTTP request failed with status code {response.StatusCode}");
                    }
                }
            }
            catch (HttpRequestException e)
            {
                // HTTPリクエスト例外の場合、エラーメッセージを返す
                Console.WriteLine("HttpRequestException occurred: " + e.Message);
                // Each failure path returns an empty URL with a message and stack trace.
                // CallCheckSupportLicense treats the empty URL as failure.
                string errorDetails = $"HttpRequestException: {e.Message}\n{e.StackTrace}";
                return Tuple.Create(string.Empty, errorDetails);
            }
            catch (TaskCanceledException e)
            {
                // タスクキャンセル例外の場合
                Console.WriteLine("TaskCanceledException occurred: The request timed out.");
                string errorDetails = $"TaskCanceledException: The request timed out.\n{e.Message}\n{e.StackTrace}";
                return Tuple.Create(string.Empty, errorDetails);
            }
            catch (Exception e)
            {
                // その他の例外の場合、エラーメッセージを返す
                Console.WriteLine("Exception occurred: " + e.Message);
                string errorDetails = $"Exception: {e.Message}\n{e.StackTrace}";
                return Tuple.Create(string.Empty, errorDetails);
            }
        }

        // GetWebLicenseAccount メソッドの定義
        static bool GetWebLicenseAccount(out string CoID, out string CoPASS)
        {
            // 出力パラメータを空文字列で初期化
            CoID = "";
            CoPASS = "";

            // エンコードタイプを指定
            Encoding enc = Encoding.GetEncoding("shift-jis");

            // ファイルパスを取得
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ExampleVendor", "WebLicense", "Login_as.dat");

            // ファイルが存在しない場合は false を返す
            if (!System.IO.File.Exists(path))
                return false;

            // ファイルの内容を格納する変数を初期化
            string ID = string.Empty;
            // The path is fixed to the non-trial AS file, independent of Trial.TrialMode and the
            // AsCloud file. The folder is not created here.
            string PASS = string.Empty;

            // ファイルの全行を読み込んで処理
            foreach (var line in System.IO.File.ReadAllLines(path, enc))
            {
                // 会社IDの取得
                int ret = line.IndexOf(KeyId);
                // The key may appear anywhere in the line, but the value is cut from position key
                // length + 1, which assumes the line starts with "key=". A later matching line
                // overwrites an earlier one.
                if (0 <= ret)
                {
                    ID = line.Substring(KeyId.Length + 1);
                }

                // パスワードの取得
                ret = line.IndexOf(KeyPass);
                if (0 <= ret)
                {
                    // For example, a line of KeyPass, '=' and "abc" yields "abc"; both values are
                    // trimmed after the loop.
                    PASS = line.Substring(KeyPass.Length + 1);
                }
            }

            // 読み出した値が無ければ処理を抜ける
            if (string.IsNullOrEmpty(ID) || string.IsNullOrEmpty(PASS))
                return false;

            // 前後のトリム処理
            CoID = ID.Trim();
            CoPASS = PASS.Trim();

            // 処理が成功した場合は true を返す
            return true;
        }

        // GetMacAddress メソッドの定義
        static string GetMacAddress()
        {
            // 物理アドレスのリスト
            List<PhysicalAddress> macAddresses = new List<PhysicalAddress>();

            // すべてのネットワークインターフェイスを取得し、物理アドレスをリストに追加
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // 動作が有効であり、タイプが不明またはループバック以外のインターフェイスを選択
                if (nic.OperationalStatus == OperationalStatus.Up &&
                    nic.NetworkInterfaceType != NetworkInterfaceType.Unknown &&
                    !(nic.NetworkInterfaceType == NetworkInterfaceType.Loopback))
                {
                    // インターフェイスの物理アドレスをリストに追加
                    macAddresses.Add(nic.GetPhysicalAddress());
                }
            }
            // Only the last qualifying interface, in GetAllNetworkInterfaces order, survives the
            // loop below. With none, the empty string makes InsertHyphens return empty.
            string macStr = "";
            // リスト内の各物理アドレスを文字列に変換
            foreach (PhysicalAddress macAddress in macAddresses)
            {
                macStr = macAddress.ToString();
            }


            // ハイフンを挿入して返す
            return InsertHyphens(macStr);
        }

        // InsertHyphens メソッドの定義
        static string InsertHyphens(string input)
        {
            // 入力文字列の長さが12でない場合は空文字列を返す
            if (input.Length != 12)
                return "";

            // ハイフンを挿入
            for (int i = 2; i < input.Length; i += 3)
            {
                // Each insert shifts later characters right, so stepping by 3 lands after every
                // pair. For example, 001122334455 becomes 00-11-22-33-44-55. Input whose length is
                // not 12 returns empty earlier.
                input = input.Insert(i, "-");
            }

            return input;
        }
    }
}
