using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Assets.Scripts;
using Assets.Scripts.Core;
using Assets.Scripts.Platform.Storage;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Viewer.Tests
{
    // The load job: each way in, then the outcomes and rules on its path.
    [Collection("Viewer")]
    public class LoadTests
    {
        readonly ViewerWorld world;
        public LoadTests(ViewerWorld world) { this.world = world; world.CloseDialogs(); world.Errors.Clear(); }

        static string Exe => typeof(LoadTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "PlayerExe").Value;

        // Way 1: the start command with a house file. The player runs Main.LateStart for real (it copies the file to the stored data
        // file, then ends at the refused licence); the load it starts is then run behind the licence by the same two steps in this world.
        [Fact]
        public void CommandLineCopyAndLoad()
        {
            var zip = new HouseData().Write();
            var data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "viewer_cli_" + Guid.NewGuid().ToString("N"))).FullName;
            var info = new ProcessStartInfo("mono", $"\"{Path.GetFullPath(Exe)}\" \"{zip}\"") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["XDG_DATA_HOME"] = data;
            using (var p = Process.Start(info))
            {
                var output = p.StandardOutput.ReadToEndAsync(); var error = p.StandardError.ReadToEndAsync();
                Assert.True(p.WaitForExit(60000));
                Assert.Contains("CommandLineArgs : " + zip, output.Result);
                Assert.Contains("CustomerMan: SV_InitWebLicense -> 0 (refused)", error.Result);
            }
            Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(Path.Combine(data, "Player", "3dcloud.bytes")));
            Directory.Delete(data, true);

            Assert.True(world.Load(zip), string.Join("\n", world.Errors));
            Assert.Equal(File.ReadAllBytes(zip), File.ReadAllBytes(DataManager.GetCADDataPath()));
            ViewerWorld.Frames(10);
            var scene = world.Main.SceneData;
            var root = scene.scene.gameObject.transform;
            Assert.Equal("House", root.name);
            Assert.Equal(new[] { "3D立体(壁)", "3D立体(床)", "Light(Clone)" }, root.Cast<Transform>().Select(t => t.name));
            Assert.Equal(new[] { "1F床", "2F床" }, root.Find("3D立体(床)").Cast<Transform>().Select(t => t.name));
            var floor1 = root.Find("3D立体(床)/1F床/1F床").GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal((4, 4, 6), (floor1.vertices.Length, floor1.uv.Length, floor1.GetIndices(0).Length));
            Assert.Equal(new[] { "F1", "F2", "W1" }, scene.codeGameObjectDic.Keys.OrderBy(k => k));
            var wood = root.Find("3D立体(床)/1F床/1F床").GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Same(wood, root.Find("3D立体(床)/2F床/2F床").GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Equal("Wood(Clone)", wood.name);
            Assert.Equal("Siding(Clone)", root.Find("3D立体(壁)/外壁/外壁").GetComponent<MeshRenderer>().sharedMaterial.name);
            Assert.NotNull(TextureDB.GetTexture("wood.png"));
            Assert.Same(TextureDB.GetTexture("wood.png"), wood.GetTexture("_MainTex"));
            var pl1 = root.Find("Light(Clone)/PL1");
            Assert.False(pl1.gameObject.activeSelf);
            Assert.Equal(1.3f, pl1.GetComponent<UnityEngine.Light>().intensity, 4);
            Assert.Equal(new Color(1f, 240 / 255f, 224 / 255f), pl1.GetComponent<UnityEngine.Light>().color);
            Assert.Null(world.Dialog);
            Assert.Equal(ToolShowMode.Show, ToolShowModeManager.Instance.Mode);
            Assert.Equal("山田様邸", ViewerWorld.PopupLabel(true).text);
            Assert.Equal(HDirection.Right, world.Main.SceneFront);
        }

        // Way 2: stored data at start: the Reload Dialog (opened by Main.ReadyToStart); yes loads the stored file.
        [Fact]
        public void ReloadFromStoredData()
        {
            DataManager.StoreCADData(File.ReadAllBytes(House("Stored").Write()));
            OpenReloadDialog();
            world.Press(true);
            Assert.True(world.WaitReady(also: () => SceneName() == "Stored"), string.Join("\n", world.Errors));
            Assert.Null(world.Dialog);
        }

        // Way 3: the Reload Dialog's "no" opens the file dialog of the real helper (WinFileAccess.exe --select --sv beside this
        // test), driven with xdotool: a picked file is stored and loaded; a cancel reopens the Reload Dialog.
        [Fact]
        public void FileDialogThroughTheHelper()
        {
            var picked = House("Picked").Write();
            DataManager.StoreCADData(File.ReadAllBytes(House("Stored").Write()));
            OpenReloadDialog();
            world.Press(false);
            Assert.False(world.Dialog.activeSelf);
            var dialog = Edge.HelperWindow("3Dデータを選択してください");
            Assert.NotNull(dialog);
            Assert.True(Edge.EnterFileName(dialog, picked));
            Assert.True(Edge.Wait(() => world.Main.IsReadySceneData && SceneName() == "Picked"), string.Join("\n", world.Errors));
            ViewerWorld.Frames(1);
            Assert.Equal(File.ReadAllBytes(picked), File.ReadAllBytes(DataManager.GetCADDataPath()));

            OpenReloadDialog();
            world.Press(false);
            dialog = Edge.HelperWindow("3Dデータを選択してください");
            Assert.NotNull(dialog);
            Assert.True(Edge.CancelDialog(dialog));
            Assert.True(Edge.Wait(() => world.Dialog?.activeSelf == true));
            Assert.Equal("Reload Dialog", world.Dialog.name);
        }

        // The outcomes the code defines for bad input: not a zip, no model.json → Load Error; OK closes it, tools shown.
        [Theory]
        [InlineData(null)]
        [InlineData("model.json")]
        public void BadFileShowsLoadError(string missing)
        {
            var zip = missing == null ? Path.GetTempFileName() : new HouseData().Without(missing).Write();
            if (missing == null) File.WriteAllText(zip, "not a zip");
            Assert.False(world.Load(zip, 60));
            Assert.Equal("Load Error Dialog", world.Dialog?.name);
            world.Press();
            ViewerWorld.Frames(2);
            Assert.Null(world.Dialog);
            Assert.Equal(ToolShowMode.Show, ToolShowModeManager.Instance.Mode);
        }

        // Data older than 1.2.1 gets the owner suffix "様邸", whatever plan.json says; data with no app.json counts as 1.0.0.
        [Theory]
        [InlineData("1.2.0", "山田様邸")]
        [InlineData("1.2.1", "山田さま")]
        [InlineData(null, "山田様邸")]
        public void OwnerSuffixOfOldData(string version, string owner)
        {
            var house = version == null ? new HouseData().Without("app.json") : new HouseData(version);
            house.With("plan.json", Encoding(house.Entries["plan.json"]).Replace("様邸", "さま"));
            Assert.True(world.Load(house.Write()), string.Join("\n", world.Errors));
            Assert.Equal(owner, CurrentSelfPosition.ownerName);
            Assert.Equal(owner, ViewerWorld.PopupLabel(true).text);
        }

        // The second load is started on its own file (the stored file is held open by the running load).
        [Fact]
        public void SecondLoadCancelsTheFirst()
        {
            world.Load(House("First").Write(), 0);
            ViewerWorld.Frames(2);
            world.Main.OnDataReceived(House("Second").Write());
            Assert.True(world.WaitReady(also: () => SceneName() == "Second"), string.Join("\n", world.Errors));
            ViewerWorld.Frames(10);
            Assert.Null(GameObject.Find("First"));
            Assert.Null(world.Dialog);
        }

        // LowerCompatibility compared part by part with the data version (a row for each branch); not three parts → Load Error.
        [Theory]
        [InlineData("2.1.0", null)]
        [InlineData("1.9.9", null)]
        [InlineData("2.0.12", null)]
        [InlineData("2.1.5", "App Update Dialog")]
        [InlineData("2.2.0", "App Update Dialog")]
        [InlineData("3.0.0", "App Update Dialog")]
        [InlineData("2.1", "Load Error Dialog")]
        [InlineData("2.x.0", "Load Error Dialog")]
        public void LowerCompatibilityComparison(string dataVersion, string dialog)
        {
            var prefs = world.Main.appPrefs;
            var kept = prefs.LowerCompatibility;
            prefs.LowerCompatibility = "2.1.0";
            try
            {
                Assert.Equal(dialog == null, world.Load(new HouseData(dataVersion).Write(), 300));
                Assert.Equal(dialog, world.Dialog?.name);
                if (dialog != null) Assert.Null(world.Main.SceneData);
            }
            finally { prefs.LowerCompatibility = kept; }
        }

        // components.json holds one component per line: the same components written over several lines do not load.
        [Fact]
        public void ComponentsOnePerLine()
        {
            var house = new HouseData();
            var lines = Encoding(house.Entries["components.json"]).Split('\n');
            Assert.True(world.Load(house.With("components.json", string.Join("\r\n", lines) + "\r\n").Write()));
            Assert.Equal(2, world.Main.SceneData.components.items.Count());
            Assert.False(world.Load(house.With("components.json", string.Join("\n", lines).Replace("{\"name\"", "\n{\"name\"")).Write(), 120));
            Assert.Null(GameObject.Find("House"));
        }

        // Encrypted entries are read with the settings' DataPassword; another password is a Load Error.
        [Theory]
        [InlineData("secret", true)]
        [InlineData("", false)]
        public void PasswordProtectedEntries(string password, bool loads)
        {
            var prefs = world.Main.appPrefs;
            var kept = prefs.DataPassword;
            prefs.DataPassword = password;
            try
            {
                Assert.Equal(loads, world.Load(new HouseData { Password = "secret" }.Write(), 120));
                Assert.Equal(loads ? null : "Load Error Dialog", world.Dialog?.name);
                if (loads) { ViewerWorld.Frames(10); Assert.NotNull(TextureDB.GetTexture("wood.png")); }
            }
            finally { prefs.DataPassword = kept; }
        }

        // A JPEG texture's alpha mask (<name>_a.jpg beside it, here at the textures/ root) is loaded and set on its material.
        [Fact]
        public void AlphaMaskOfARootTexture()
        {
            var house = new HouseData();
            house.With("components.json", Encoding(house.Entries["components.json"]).Replace("wood.png", "glass.jpg"));
            house.Entries["textures/glass.jpg"] = HouseData.Png(8, 4, System.Drawing.Color.LightBlue, System.Drawing.Imaging.ImageFormat.Jpeg);
            house.Entries["textures/glass_a.jpg"] = HouseData.Png(8, 4, System.Drawing.Color.Gray, System.Drawing.Imaging.ImageFormat.Jpeg);
            Assert.True(world.Load(house.Write()), string.Join("\n", world.Errors));
            ViewerWorld.Frames(10);
            var glass = world.Main.SceneData.scene.gameObject.transform.Find("3D立体(床)/1F床/1F床").GetComponent<MeshRenderer>().sharedMaterial;
            Assert.Same(TextureDB.GetTexture("glass.jpg"), glass.GetTexture("_MainTex"));
            Assert.NotNull(TextureDB.GetTexture("glass_a.jpg"));
            Assert.Same(TextureDB.GetTexture("glass_a.jpg"), glass.GetTexture("_AlphaTex"));
        }

        static HouseData House(string sceneName)
        {
            var house = new HouseData();
            return house.With("model.json", Encoding(house.Entries["model.json"]).Replace("\"House\"", "\"" + sceneName + "\""));
        }
        string SceneName() => world.Main.SceneData?.scene?.gameObject.name;
        static string Encoding(byte[] b) => System.Text.Encoding.UTF8.GetString(b);

        void OpenReloadDialog()
        {
            if (DeepLinkProvider.Instance == null) ViewerWorld.Make<DeepLinkProvider>("DeepLinkProvider");
            world.Main.ReadyToStart();
            Assert.Equal("Reload Dialog", world.Dialog?.name);
        }
    }
}
