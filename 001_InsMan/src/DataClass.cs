/*
 * Plain data types for the installer: product trees with their versioned data files, overwrite
 * path settings, license details, report steps and release or PR notes. Several flags are kept as
 * strings and turned into bools by read-only properties that each accept only one exact spelling.
 * Integer ids are exposed again as enum views that share the same storage. LabelData adds change
 * notification for binding, and LiInfo decides feature availability from a bit table and builds a
 * maintenance status text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace InsMan
{
    /// <summary>
    /// MaintenanceLimit starts at DateTime.MinValue, so any date that is actually set compares
    /// later than the default.
    /// </summary>
    public class LocalInstallData
    {
        public ProductShape shape { get; set; }
        public List<InstallProduct>? productList { get; set; }
        public List<InstallationConfig>? installationList { get; set; }
        public DateTime MaintenanceLimit { get; set; } = DateTime.MinValue;
    }

    /// <summary>
    /// One node of a product tree: children nest further products, and dataList holds versioned
    /// data sets. IsInstalledSmartViewer reads the first of these as the installed version.
    /// </summary>
    public class InstallProduct
    {
        public InstallProduct()
        {
        }

        /// <summary>
        /// Creates new children and dataList lists, but the InstallProduct and Data items inside
        /// them are the same objects as in the source, so editing an item affects both copies.
        /// </summary>
        public InstallProduct(InstallProduct source)
        {
            text = source.text;
            productId = source.productId;
            dataId = source.dataId;
            children = source.children == null ? null : new List<InstallProduct>(source.children);
            dataList = source.dataList == null ? null : new List<Data>(source.dataList);
            licenseId = source.licenseId;
            installTargetDir = source.installTargetDir;
            comment = source.comment;
            expanded = source.expanded;
            need = source.need;
            defaultChecked = source.defaultChecked;
            prItemText = source.prItemText;
        }

        public string text { get; set; } = string.Empty;
        public int productId { get; set; }
        /// <summary>
        /// Enum view over productId. Setting either one changes the same stored int, and any int
        /// converts even when no enum member matches it.
        /// </summary>
        public ProductShape ProductIdShape
        {
            get { return (ProductShape)productId; }
            set { productId = (int)value; }
        }
        public int dataId { get; set; }
        /// <summary>
        /// The same kind of view over dataId; App compares it against the main program's data
        /// shape.
        /// </summary>
        public DataShape DataIdShape
        {
            get { return (DataShape)dataId; }
            set { dataId = (int)value; }
        }
        public List<InstallProduct>? children { get; set; }
        public List<Data>? dataList { get; set; }
        public int licenseId { get; set; }
        public string installTargetDir { get; set; } = string.Empty;
        public string comment { get; set; } = string.Empty;
        public string expanded { get; set; } = string.Empty;
        /// <summary>
        /// Any value other than exactly "false" counts as expanded, including the empty default and
        /// "False".
        /// </summary>
        public bool IsExpanded
        {
            get { return expanded != "false"; }
        }
        public string need { get; set; } = string.Empty;
        /// <summary>
        /// Only an exact lowercase "true" counts as needed, so the empty default gives false.
        /// </summary>
        public bool IsNeed
        {
            get { return need == "true"; }
        }
        public bool defaultChecked { get; set; }
        public string prItemText { get; set; } = string.Empty;
        public int parentLinkId { get; set; }
    }

    public class OverwriteSettingPaths
    {
        public OverwriteADPaths? ad { get; set; }
        public string pmagic { get; set; } = string.Empty;
        public string flesty { get; set; } = string.Empty;
        public string flestySystemFile { get; set; } = string.Empty;
        public string reform { get; set; } = string.Empty;
        public string myhomepalette { get; set; } = string.Empty;
        public string madricsuccess { get; set; } = string.Empty;

        /// <summary>
        /// Keeps the ad object and empties its fields rather than setting it to null. A null ad
        /// stays null.
        /// </summary>
        public void Clear()
        {
            if (ad != null)
            {
                ad.Clear();
            }
            pmagic = string.Empty;
            flesty = string.Empty;
            flestySystemFile = string.Empty;
            reform = string.Empty;
            myhomepalette = string.Empty;
            madricsuccess = string.Empty;
        }
    }

    public class OverwriteADPaths
    {
        public string setting { get; set; } = string.Empty;
        public string bukken { get; set; } = string.Empty;
        public string bukkenSkip { get; set; } = string.Empty;
        public double installNeedFileSize { get; set; }

        public void Clear()
        {
            setting = string.Empty;
            bukken = string.Empty;
            bukkenSkip = string.Empty;
            installNeedFileSize = 0d;
        }

        /// <summary>
        /// Counts as empty only when all three paths are null or empty and installNeedFileSize is
        /// not above zero, so a negative size also counts as empty.
        /// </summary>
        public bool IsEmpty()
        {
            if (!string.IsNullOrEmpty(setting)) return false;
            if (!string.IsNullOrEmpty(bukken)) return false;
            if (!string.IsNullOrEmpty(bukkenSkip)) return false;
            if (0d < installNeedFileSize) return false;
            return true;
        }
    }

    public class Data
    {
        public bool majorVerUpdate { get; set; }
        public List<DataPath>? dataPath { get; set; }
        /// <summary>
        /// Defaults to "0.00.000", so a Data item built without a version still carries a non-empty
        /// version string.
        /// </summary>
        public string installVer { get; set; } = "0.00.000";
        public string release { get; set; } = string.Empty;
    }

    public class DataPath
    {
        public string? localPath { get; set; }
        public string? remotePath { get; set; }
        public double fileSize { get; set; }
        public string? fullLocalPath { get; set; }
        public string? fullRemotePath { get; set; }
        public double fullFileSize { get; set; }
        public string? admini { get; set; }
        /// <summary>
        /// Same exact-"true" rule as IsNeed: null or any other text gives false.
        /// </summary>
        public bool IsAdmini
        {
            get { return admini == "true"; }
        }
    }

    public class LabelData : INotifyPropertyChanged
    {
        private string _text = string.Empty;

        public string Text
        {
            get { return _text; }
            // Every set raises PropertyChanged for Text, even when the new value equals the old
            // one, so bound UI refreshes each time.
            set
            {
                _text = value;
                NotifiyPropertyChanged("Text");
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void NotifiyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class InstallerUpdate
    {
        public string path { get; set; } = string.Empty;
        public string ver { get; set; } = string.Empty;
        public string installerId { get; set; } = string.Empty;
    }

    public class InstallationConfig
    {
        public string remotePath { get; set; } = string.Empty;
        public string localPath { get; set; } = string.Empty;
        public string ver { get; set; } = string.Empty;
    }

    public class MaintenanceInfo
    {
        public bool installStop { get; set; }
        public string installerId { get; set; } = string.Empty;
        public string stopMsg { get; set; } = string.Empty;
    }

    public class UpdateInfo
    {
        public DateTime? nextCheckDay { get; set; }
        public NetConnectionType? netType { get; set; }
        public string ver { get; set; } = string.Empty;
    }

    public class LiInfo
    {
        private const int ProductCompositeColSize = 10;

        public int LicenseId { get; set; }
        public WebLiProductShape ProductId { get; set; }
        public string ProductName { get; set; } = string.Empty;
        public string LicenseName { get; set; } = string.Empty;
        public DateTime MaintenanceLimit { get; set; } = DateTime.MinValue;
        public bool StopMaintenance { get; set; }
        /// <summary>
        /// Ten columns of 64 bits each. IsAvailableApp addresses them with a 1-based row for the
        /// bit and a 1-based column for the array slot.
        /// </summary>
        public long[] ProductCompositeBit { get; set; } = new long[ProductCompositeColSize];
        public string Ver { get; set; } = string.Empty;
        public string MaintenanceStopMsg { get; set; } = string.Empty;
        public DateTime ServerTime { get; set; } = DateTime.Now;
        public int LicenseCount { get; set; }

        //製品構成ビットで利用可否を判定
        public bool IsAvailableApp(int row, int col)
        {
            // An out-of-range row or column returns false rather than throwing. For example, row 3
            // and col 2 test bit value 4 (1L << 2) in ProductCompositeBit[1].
            if (row < 1 || 64 < row) return false;
            if (col < 1 || ProductCompositeColSize < col) return false;
            return (ProductCompositeBit[col - 1] & Convert.ToInt64(1L << (row - 1))) != 0L;
        }

        public bool IsEcoNavi()
        {
            return ProductId == WebLiProductShape.IXNERENAs && IsAvailableApp(3, 39);
        }

        public bool IsMaintenanceUser
        {
            // Compares ServerTime, which starts as DateTime.Now, with the limit inclusively. With
            // MaintenanceLimit left at MinValue the result is false.
            get { return ServerTime <= MaintenanceLimit; }
        }

        public string UpdateLimitVer
        {
            get { return Ver; }
        }

        public string Bikou
        {
            get
            {
                // Order matters here. A maintenance user gets "会員" even when StopMaintenance is
                // set; otherwise the stop message wins over the limit date formatted as yyyy/MM/dd
                // followed by 解約.
                if (IsMaintenanceUser) return "会員";
                if (StopMaintenance) return MaintenanceStopMsg;
                return MaintenanceLimit.ToString("yyyy/MM/dd") + "解約";
            }
        }
    }

    public class StepData
    {
        public bool Error { get; set; }
        public string Msg { get; set; } = string.Empty;
    }

    public class UpdateModuleInfo
    {
        public string productId { get; set; } = string.Empty;
        public string ver { get; set; } = string.Empty;
        public List<string> paths { get; set; } = new List<string>();
    }

    public class BenchmarkInfo
    {
        public double download { get; set; }
        public double extract { get; set; }
        public double copy { get; set; }
    }

    public class EmbeddedData
    {
        public DateTime? MaintenanceLimit { get; set; }
        public string Id { get; set; } = string.Empty;
        public string Pass { get; set; } = string.Empty;
    }

    public class ObjLoadData
    {
        public List<InstallProduct>? verInfoList;
        public DateTime? maintenanceLimit { get; set; }
        public string uniqueKey = string.Empty;
    }

    public class LocalPaths
    {
        /// <summary>
        /// Relative paths with backslash separators; nothing in this type combines them with a base
        /// directory.
        /// </summary>
        public string Privacypolicy = "DATA\\File\\Privacypolicy.pdf";
        public string AsManual = "DATA\\File\\TakeOverFromAnotherPC_As.pdf";
        public string DesignerManual = "DATA\\File\\TakeOverFromAnotherPC_Designer.pdf";
        public string OpenLicense = "DATA\\File\\LibraryUsedByCPUWebInstaller.pdf";
    }

    public class InstallerData
    {
        public NetConnectionType NetType { get; set; }
        public OptionInstall Option { get; set; }
    }

    public class ReleaseNoteData
    {
        public int productId { get; set; }
        /// <summary>
        /// Same enum view over productId as in InstallProduct; both accessors share one stored int.
        /// </summary>
        public ProductShape ProductIdShape
        {
            get { return (ProductShape)productId; }
            set { productId = (int)value; }
        }
        public string path { get; set; } = string.Empty;
        public string text { get; set; } = string.Empty;
    }

    public class NewFeatureNoteData
    {
        public int productId { get; set; }
        public List<PdfData>? pdfDataList { get; set; }
        public string text { get; set; } = string.Empty;
    }

    public class PRContentsData
    {
        public int productId { get; set; }
        public List<PRData>? prContentsDataList { get; set; }
        public string text { get; set; } = string.Empty;
    }

    public class PRData
    {
        public int dataId { get; set; }
        public string prVer { get; set; } = string.Empty;
        public string dataText { get; set; } = string.Empty;
    }

    public class PdfData
    {
        public string? pdfUrl { get; set; }
        public string? pdfVer { get; set; }
    }

    public class ResumeStep
    {
        public StepShape stepShape { get; set; }
        public DataShape dataId { get; set; }
        public string installVer { get; set; } = string.Empty;
    }
}
