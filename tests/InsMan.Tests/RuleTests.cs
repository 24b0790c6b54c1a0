/*
 * Checks rules in the shared library that the install jobs rest on: numeric version comparison,
 * encrypted saving and loading of the installed-product and maintenance-limit records, the
 * install-path drive check and the free-space message. Each test works in its own Sandbox folder
 * Dir, so the saves and loads in one test see only the files that test wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using InsMan.Cmn;
using Xunit;

namespace InsMan.Tests
{
    /// <summary>
    /// The rules the jobs rest on.
    /// </summary>
    public class RuleTests : Sandbox
    {
        [Fact]
        public void VersionComparison()
        {
            // Parts compare as numbers, so the leading zero in "02" makes no difference.
            Assert.True(Config.IsSameVer("5.02.0", "5.2.0"));
            Assert.False(Config.IsSameVer("5.2.1", "5.2.0"));
            // 10 beats 9 as a number, although "1.10.0" would sort before "1.9.9" as text.
            Assert.True(Config.IsNewVer("1.10.0", "1.9.9"));
            Assert.False(Config.IsNewVer("1.9.9", "1.10.0"));
            Assert.False(Config.IsNewVer("2.0.0", "2.0.0"));
            // An empty version is never newer, and any version counts as newer than an empty one.
            Assert.False(Config.IsNewVer("", "1.0.0"));
            Assert.True(Config.IsNewVer("1.0.0", ""));
            // The unreadable part "x" comes back as 0, so "5.2.x" gives (5, 2, 0).
            Config.GetVer(out var major, out var revision, out var build, "5.2.x");
            Assert.Equal((5, 2, 0), (major, revision, build));
        }

        [Fact]
        public void ObjLoadRecordsRoundTripEncrypted()
        {
            // The Japanese line, the pipe-separated fields and the 100-character line make the
            // round trip cover multibyte characters, separators and line breaks.
            var text = string.Join(Environment.NewLine, "一行目の説明文", "second|line|with|fields|1", new string('x', 100));
            Assert.Equal(text, Crypt.DeCrypt(Crypt.EnCrypt(text)));

            var product = new InstallProduct
            {
                installTargetDir = Dir, ProductIdShape = ProductShape.smartviewer, DataIdShape = DataShape.AsSmartViewer_Program, licenseId = 7, text = "プログラム",
                dataList = new List<Data> { new Data { installVer = "1.2.3", release = "2026/01/01" } },
            };
            // The product's installTargetDir is Dir and the limit is saved with Dir, so both
            // records land where the loads below look.
            Assert.True(Config.SaveInstalledProductInfo(new List<InstallProduct> { product }, ProductShape.smartviewer));
            Assert.True(Config.SaveMaintenanceLimit(new DateTime(2027, 3, 31), Dir, ProductShape.smartviewer));

            var file = Path.Combine(Dir, "ObjLoad.dat");
            // Read back as Shift-JIS, the version must not show in plain text, which proves the
            // record is stored encrypted.
            Assert.DoesNotContain("1.2.3", System.IO.File.ReadAllText(file, Config.enc_shift_jis));
            Assert.True(Config.LoadInstalledProductInfo(out var loaded, Dir, ProductShape.smartviewer, true));
            var record = Assert.Single(loaded);
            Assert.Equal((DataShape.AsSmartViewer_Program, "1.2.3", "2026/01/01", 7, "プログラム"),
                (record.DataIdShape, record.dataList[0].installVer, record.dataList[0].release, record.licenseId, record.text));
            Assert.True(Config.LoadMaintenanceLimit(out var limit, Dir, ProductShape.smartviewer));
            Assert.Equal(new DateTime(2027, 3, 31), limit);
        }

        [Fact]
        public void DriveCheckGivesTheDriveOfThePath()
        {
            // CpuProductList.CheckInstallPath shows "{drive} 他のパスを指定してください。" when this is false.
            Assert.True(WinCtrl.CanInstallPath(out var drive, Dir));
            Assert.Equal(Path.GetPathRoot(Dir), drive);
            // A relative path has no root, so the check fails and the drive comes back empty.
            Assert.False(WinCtrl.CanInstallPath(out drive, "relative"));
            Assert.Equal("", drive);
        }

        [Fact]
        public void FreeSpaceCheckNamesTheDriveAndTheShortage()
        {
            // The test expects its drive to lack room for a size of 1e12, and to have room for the
            // size of 1 set further down.
            var product = new InstallProduct
            {
                installTargetDir = Dir,
                dataList = new List<Data> { new Data { dataPath = new List<DataPath> { new DataPath { localPath = "none.zip", fileSize = 1e12 } } } },
            };
            var list = new List<InstallProduct> { product };
            var root = Path.GetPathRoot(Dir);
            var message = Install.CheckInstallFreeSpace(list, InstallMode.New).ToString();
            Assert.StartsWith($"{root}ドライブの空き容量が", message);
            Assert.Contains("不足しています。", message);
            Assert.Contains("カスタムインストール", message);
            // Passing false as the fourth argument leaves the custom-install part out of the
            // message.
            Assert.DoesNotContain("カスタムインストール", Install.CheckInstallFreeSpace(list, InstallMode.New, null, false).ToString());

            product.dataList[0].dataPath[0].fileSize = 1;
            // When the space suffices, the message is empty.
            Assert.Equal("", Install.CheckInstallFreeSpace(list, InstallMode.New).ToString());
        }
    }
}
