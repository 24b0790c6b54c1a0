/*
 * Talks to the server's update, tree-info and PR-info APIs by POSTing JSON with WebClientProxy and
 * turning the replies into product data. The update-config calls share one client setup helper
 * that forwards upload progress to OnUploadProgressChanged. The synchronous variants block, while
 * the async ones pass the request through NetWork.Timeout. Tree info per product id is cached in a
 * static map shared by all instances. The tree and PR calls catch failures, log them, and return
 * null or an empty list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace InsMan.Cmn
{
    public class InstallProductConfig
    {
        public delegate void DownloadProgressChangedHandler(object sender, System.Net.DownloadProgressChangedEventArgs e);
        /// <summary>
        /// Both events start with an empty delegate so they can be invoked without a null check
        /// even when nothing has subscribed.
        /// </summary>
        public event DownloadProgressChangedHandler OnDownloadProgressChanged = delegate { };

        public delegate void UploadProgressChangedHandler(object sender, System.Net.UploadProgressChangedEventArgs e);
        public event UploadProgressChangedHandler OnUploadProgressChanged = delegate { };

        // 更新情報接続コンフィグ
        private void MakeUpdateConfigWebClient(out WebClientProxy wc, out Uri url)
        {
            // Returns a fresh endpoint and client through out parameters, so each call gets its
            // own WebClientProxy with UTF-8 encoding, a JSON content type and progress forwarding
            // attached.
            url = new Uri(Config.ServerApi(WebAPI.Update));
            wc = new WebClientProxy();
            wc.Encoding = Encoding.UTF8;
            wc.Headers[HttpRequestHeader.ContentType] = @"application/json";
            wc.UploadProgressChanged += (sencer, e) =>
            {
                OnUploadProgressChanged(sencer, e);
            };
        }

        /// <summary>
        /// Sends the products as JSON and returns the raw reply string; the call blocks, and any
        /// exception from the upload reaches the caller.
        /// </summary>
        public string DonwloadUpdateConfig(List<InstallProduct> productList)
        {
            WebClientProxy wc;
            Uri url;
            MakeUpdateConfigWebClient(out wc, out url);
            string post = Json.MakeUpdateConfigPostData(productList);
            return wc.UploadString(url, "POST", post);
        }

        /// <summary>
        /// Same request as DonwloadUpdateConfig; only the Json.MakeUpdateConfigPostData overload
        /// differs, chosen by the list's element type.
        /// </summary>
        public string DonwloadPRContentsUpdateConfig(List<PRData> productList)
        {
            WebClientProxy wc;
            Uri url;
            MakeUpdateConfigWebClient(out wc, out url);
            string post = Json.MakeUpdateConfigPostData(productList);
            return wc.UploadString(url, "POST", post);
        }

        /// <summary>
        /// Same request again, with the data shapes serialized as the post body.
        /// </summary>
        public string DonwloadTargetContentsUpdateConfig(List<DataShape> dataShapeList)
        {
            WebClientProxy wc;
            Uri url;
            MakeUpdateConfigWebClient(out wc, out url);
            string post = Json.MakeUpdateConfigPostData(dataShapeList);
            return wc.UploadString(url, "POST", post);
        }

        public async Task<string> DonwloadUpdateConfigTaskAsync(List<InstallProduct> productList)
        {
            WebClientProxy wc;
            Uri url;
            MakeUpdateConfigWebClient(out wc, out url);
            string post = Json.MakeUpdateConfigPostData(productList);
            // The upload task is wrapped by NetWork.Timeout with NetWork.DefaultTimeout; there is
            // no catch here, so any exception propagates to the caller.
            return await NetWork.Timeout(wc.UploadStringTaskAsync(url, "POST", post), NetWork.DefaultTimeout);
        }


        // ツリー情報接続コンフィグ
        static Dictionary<int, InstallProduct> installProductMap = new Dictionary<int, InstallProduct>();

        /// <summary>
        /// Returns the cached tree for productId unless changeTreeInfo forces a new download. On
        /// success the cache entry is replaced; on failure the error is logged, null is returned,
        /// and any earlier entry is left in place.
        /// </summary>
        public async Task<InstallProduct> DownloadInstallConfigTaskAsync(int productId, bool changeTreeInfo)
        {
            if (installProductMap.ContainsKey(productId) && !changeTreeInfo)
            {
                return installProductMap[productId];
            }

            Uri url = new Uri(Config.ServerApi(WebAPI.TreeInfo));
            WebClientProxy wc = new WebClientProxy();
            wc.Encoding = Encoding.UTF8;
            wc.Headers[HttpRequestHeader.ContentType] = @"application/json";
            wc.UploadProgressChanged += (sencer, e) =>
            {
                OnUploadProgressChanged(sencer, e);
            };

            string post = null;
            post = Json.MakeDownloadConfigPostData(productId);
            try
            {
                string data = await NetWork.Timeout(wc.UploadStringTaskAsync(url, "POST", post), NetWork.DefaultTimeout);
                InstallProduct product = Json.ToInstallProduct(data);
                // The remove comes before Add because Dictionary.Add throws on an existing key,
                // which happens when changeTreeInfo refetches an id that is already cached.
                if (installProductMap.ContainsKey(productId))
                {
                    installProductMap.Remove(productId);
                }
                installProductMap.Add(productId, product);
                return product;
            }
            catch (Exception ex)
            {
                Log.InstallStep(url?.ToString() + "のアクセス失敗：" + ex.Message, true);
                return null;
            }
        }

        /// <summary>
        /// Recursively stamps productId on every node of the tree, depth first. A null children
        /// list ends the recursion there, but data itself must not be null. Children pass through a
        /// local because a property cannot be passed by ref.
        /// </summary>
        void ModifyProductId(ref List<InstallProduct> data, int productId)
        {
            foreach (InstallProduct ele in data)
            {
                ele.productId = productId;
                if (ele.children != null)
                {
                    var tmpChildren = ele.children;
                    ModifyProductId(ref tmpChildren, productId);
                    ele.children = tmpChildren;
                }
            }
        }

        // PR情報接続コンフィグ
        public async Task<List<PRData>> GetAllPRInstallConfigTaskAsync(int productId)
        {
            // Unlike the other requests, this one attaches no upload progress handler.
            Uri url = new Uri(Config.ServerApi(WebAPI.PRInfo));
            WebClientProxy wc = new WebClientProxy();
            wc.Encoding = Encoding.UTF8;
            wc.Headers[HttpRequestHeader.ContentType] = @"application/json";

            string post = Json.MakeDownloadConfigPostData(productId);
            try
            {
                string data = await NetWork.Timeout(wc.UploadStringTaskAsync(url, "POST", post), NetWork.DefaultTimeout);
                return Json.ToPRContentsDataList(data).prContentsDataList;
            }
            catch (Exception ex)
            {
                Log.InstallStep(ex.Message, true);
            }
            // Any failure is logged and turned into an empty list, so the error path never returns
            // null.
            return new List<PRData>();
        }

    }
}
