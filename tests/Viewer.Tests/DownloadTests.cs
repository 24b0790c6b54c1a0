/*
 * Runs each download way in against one shared ViewerWorld. The constructor copies one house file
 * under the three sample names into a temporary folder, which ContentServer serves with the
 * preferences' API key, and points both preference URLs at that server. The reader and deep-link
 * objects are made only while none exists, so later tests reuse the first ones and their
 * listeners. A way in that succeeds is checked by AssertLoaded, and one that fails is checked by
 * Notice. Dispose stops the server, restores both URLs and deletes the folder, since the
 * preferences object is shared with later tests in the process.
 */
using System;
using System.IO;
using Assets.Scripts;
using Assets.Scripts.Core.UIComponent;
using Assets.Scripts.Help;
using Assets.Scripts.Platform.Network;
using Assets.Scripts.Platform.Storage;
using Assets.Scripts.Preference;
using Assets.Scripts.QRCode;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Viewer.Tests.ViewerWorld;

namespace Viewer.Tests
{
    // QR code, sample and deep-link download: against the content server stand-in (stubs/ContentServer) on a free port.
    [Collection("Viewer")]
    public sealed class DownloadTests : IDisposable
    {
        readonly ViewerWorld world;
        readonly string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "content_" + Guid.NewGuid().ToString("N"))).FullName;
        readonly ContentServer.ContentServer server;
        readonly ApplicationPreferences prefs = (ApplicationPreferences)Resources.Load(ApplicationPreferences.GetPreferenceResourcePath());
        readonly string[] urls;
        /// <summary>
        /// Static because the reader, and with it the listener that counts here, is made only by
        /// the first test instance; later instances read the same count.
        /// </summary>
        static int cancels;   // the reader's onCanceled, as QRCodeReaderIF hands it on

        public DownloadTests(ViewerWorld world)
        {
            this.world = world;
            var house = new HouseData().Write();
            // The same house bytes go under each sample name, so any sample request serves a
            // loadable house; the written original is deleted afterwards.
            foreach (var name in new[] { prefs.DataSample1, prefs.DataSample2, prefs.DataSample3 }) File.Copy(house, Path.Combine(folder, name));
            File.Delete(house);
            server = new ContentServer.ContentServer(folder, prefs.ApiKey);
            // Saved before the two URLs below are replaced, so Dispose can put them back.
            urls = new[] { prefs.ServerUrl, prefs.ServerUrl_sns };
            prefs.ServerUrl = server.BaseUrl + "qr";
            prefs.ServerUrl_sns = server.BaseUrl + "sns";
            // xunit builds a new class instance for each test, while QRCodeReaderIF.Instance
            // stays, so the reader is made once per process.
            if (QRCodeReaderIF.Instance == null)
                Make<QRCodeReaderIF>("QRCodeReaderIF", q => { q.onDataReceived.AddListener(world.Main.OnDataReceived); q.onCancel.AddListener(world.Main.OnCancel); q.onCancel.AddListener(() => cancels++); });
            if (DeepLinkProvider.Instance == null) Make<DeepLinkProvider>("DeepLinkProvider");
            // Removes the data file stored by an earlier test, so the existence check in
            // AssertLoaded passes only on this test's download.
            File.Delete(DataManager.GetCADDataPath());
        }

        // The house file stored as the stored data file and loaded by Main.OnDataReceived.
        void AssertLoaded(string token)
        {
            // Both conditions must hold together; the stored bytes are then compared with the
            // served file for that token.
            Assert.True(Edge.Wait(() => File.Exists(DataManager.GetCADDataPath()) && world.Main.IsReadySceneData));
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, token)), File.ReadAllBytes(DataManager.GetCADDataPath()));
            Assert.Equal("House", world.Main.SceneData.scene.gameObject.name);
            Frames(2);
            // The reader field is read after two frames, which gives the reader's close time to
            // run.
            Assert.Null(Get(QRCodeReaderIF.Instance, "reader") as GameObject);
        }

        // The sample button of the Help window that the help button opened (Prefabs/Help): its house loads and Help closes.
        [Fact]
        public void HelpSampleButton()
        {
            // The finally below hides Help and destroys this button even when an assertion fails,
            // so later tests start without them.
            var button = Make<HelpModeButton>("HelpModeButton", null, typeof(Button), typeof(Image));
            try
            {
                button.OnClick();
                Frames(2);
                // Found by its path in the Help window and clicked through onClick.Invoke, without
                // any pointer input.
                HelpWindow.Instance.transform.Find("Window/SampleContent1Button").GetComponent<Button>().onClick.Invoke();
                AssertLoaded(prefs.DataSample1);
                Assert.False(HelpManager.IsWindowShow);
            }
            finally { HelpManager.HideWindow(); UnityEngine.Object.Destroy(button.gameObject); }
        }

        [Fact]
        public void ReaderSampleButton()
        {
            QRCodeReaderIF.Instance.Launch(false);
            Frames(2);
            // Read from the private reader field two frames after Launch; the sample buttons must
            // already be shown before Sample2 is clicked.
            var reader = (GameObject)Get(QRCodeReaderIF.Instance, "reader");
            Assert.True(reader.transform.Find("SampleDownloadButtons").gameObject.activeSelf);
            var sample2 = reader.transform.Find("SampleDownloadButtons/Sample2").GetComponent<Button>();
            Assert.True(sample2.gameObject.activeSelf);
            sample2.onClick.Invoke();
            AssertLoaded(prefs.DataSample2);
        }

        [Fact]
        public void DeepLink()
        {
            // The sample name is handed straight to Main as the token; no reader is opened for it.
            world.Main.LoadSceneImmediate(prefs.DataSample3);
            AssertLoaded(prefs.DataSample3);
        }

        // The content client with no progress callback still hands the downloaded bytes on.
        [Fact]
        public void GetWithoutProgressCallback()
        {
            byte[] body = null;
            var client = new WWWClient();
            // Open gets null where the progress callback goes; only the callback that receives the
            // bytes is watched.
            client.Open(null, b => body = b, (result, response) => { });
            client.Get(server.BaseUrl + "data/" + prefs.DataSample1, null, int.MaxValue);
            Assert.True(Edge.Wait(() => body != null));
            Assert.Equal(File.ReadAllBytes(Path.Combine(folder, prefs.DataSample1)), body);
        }

        // The notice that a way in ends with; OK closes it. The reader that it leaves open (no download running) is closed by its
        // cancel button's onClick (Prefabs/QRCodeReader): the reader goes and its onCanceled runs.
        static string Notice()
        {
            CommonDialog dialog = null;
            // A way in may end with either of the two dialogs, found by title; the wait fails the
            // test when neither shows.
            Assert.True(Edge.Wait(() => (dialog = Edge.Dialog("Sample Data Dialog") ?? Edge.Dialog("QR Code Dialog")) != null));
            var text = dialog.message.text;
            dialog.rightButton.onClick.Invoke();
            var reader = (GameObject)Get(QRCodeReaderIF.Instance, "reader");
            // With no reader left open, the text is returned at once and no cancel is counted.
            if (reader == null) return text;
            var before = cancels;
            reader.transform.Find("CancelButton").GetComponent<Button>().onClick.Invoke();
            Frames(2);
            Assert.Equal(before + 1, cancels);
            // Unity's == also gives true for a destroyed object, which Assert.Null would not
            // accept.
            Assert.True(reader == null);
            return text;
        }

        [Fact]
        public void ErrorMessages()
        {
            // An unknown token: the content folder has no such file.
            world.Main.LoadSceneImmediate("unknown.zip");
            Assert.Equal("No house data for this code.", Notice());

            // A free port with nothing listening on it, so the request cannot connect; the app
            // reports code 998.
            prefs.ServerUrl_sns = "http://127.0.0.1:" + ContentServer.ContentServer.FreePort() + "/sns";
            world.Main.LoadSceneImmediate(prefs.DataSample1);
            Assert.Equal("情報を取得できませんでした。[998]", Notice());

            // A path under the server that it does not serve.
            prefs.ServerUrl_sns = server.BaseUrl + "nothing";
            world.Main.LoadSceneImmediate(prefs.DataSample1);
            Assert.Equal("QRコード読込に失敗しました。", Notice());

            prefs.ServerUrl_sns = server.BaseUrl + "sns";
            // A 1025 MiB file, 1025 << 20 = 1,074,790,400 bytes, made by SetLength without writing
            // any content; the expected result is error 900 and no stored data file.
            using (var big = File.Create(Path.Combine(folder, "big.zip"))) big.SetLength(1025L << 20);
            world.Main.LoadSceneImmediate("big.zip");
            Assert.Equal("読み込みに失敗しました。[900]", Notice());
            Assert.False(File.Exists(DataManager.GetCADDataPath()));
        }

        public void Dispose()
        {
            server.Dispose();
            prefs.ServerUrl = urls[0];
            prefs.ServerUrl_sns = urls[1];
            Directory.Delete(folder, true);
        }
    }
}
