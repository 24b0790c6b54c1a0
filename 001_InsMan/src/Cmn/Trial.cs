/*
 * Holds the trial edition's fixed settings: which product the trial stands for, its installer
 * module name, history folder and embedded account, plus conversions between trial and regular
 * product and data IDs. The conversions do nothing unless TrialMode is true, while
 * CheckTrialAccount and HistoryDirName ignore the mode. TrialMode and TrialProduct are get-only,
 * so they are fixed when the class is initialized.
 */
using InsMan.MDL;
using System;
using System.Collections.Generic;

namespace InsMan.Cmn
{
    static public class Trial
    {
        public static bool TrialMode { get; } = false;
        public static ProductShape TrialProduct { get; } = ProductShape.As;
        /// <summary>
        /// Only Nenpinavi gets its own module name; every other product falls back to the As name.
        /// </summary>
        public static string TrialModuleName
        {
            get
            {
                if ((TrialProduct == ProductShape.Nenpinavi))
                {
                    return Trial_NenpinaviModuleName;
                }
                else
                {
                    return Trial_AsModuleName;
                }
            }
        }
        private static readonly string Trial_NenpinaviModuleName = "c_installer_trial_Nenpi.exe";
        private static readonly string Trial_AsModuleName = "c_installer_trial_As.exe";

        /// <summary>
        /// Maps each trial account ID to its accepted passwords; CheckTrialAccount accepts a match
        /// with any entry in the list.
        /// </summary>
        private static Dictionary<string, string[]> TrialAccounts = new Dictionary<string, string[]>
            {
                {
                    "AS_TAIKEN", new string[] { "<trial-password-1>", "<trial-password-2>", "<trial-password-3>", "<trial-password-4>", "<trial-password-5>" }
                },
                {
                    "N_TAIKEN", new string[] { "<trial-password-1>", "<trial-password-2>", "<trial-password-3>", "<trial-password-4>", "<trial-password-5>" }
                }
            };
        private static Dictionary<string, string> DispNames = new Dictionary<string, string>();

        /// <summary>
        /// Any product other than As gets the Nenpi folder name; Resume uses this as the history
        /// folder in trial mode.
        /// </summary>
        public static string HistoryDirName()
        {
            if (TrialProduct == ProductShape.As)
                return "HistoryAsTrial";
            else
                return "HistoryNenpiTrial";
        }

        /// <summary>
        /// Fills data with the fixed account for the current trial product (null for any other
        /// product), whatever the mode. The return value tells whether trial mode is on, so callers
        /// should use data only when it is true.
        /// </summary>
        public static bool GetEmbeddedTrialAccount(out EmbeddedData data)
        {
            switch (TrialProduct)
            {
                case ProductShape.As:
                    data = new EmbeddedData
                    {
                        Id = "AS_TAIKEN",
                        Pass = "<trial-password-6>"
                    };
                    break;
                case ProductShape.Nenpinavi:
                    data = new EmbeddedData
                    {
                        Id = "N_TAIKEN",
                        Pass = "<trial-password-6>"
                    };
                    break;
                default:
                    data = null;
                    break;
            }

            return Trial.TrialMode;
        }

        /// <summary>
        /// 体験版、現場DL版、それぞれで、出力専用として抜き出し直しが必要かもしれない
        /// </summary>
        /// <param name="list"></param>
        public static void ConvTrialLiInfo(ref List<LiInfo> list)
        {
            if (!Trial.TrialMode)
                return;

            // Items are changed in place; only the two trial product IDs become their full-product
            // IDs, and all other items are left as they are.
            foreach (LiInfo list_item in list)
            {
                switch (list_item.ProductId)
                {
                    case WebLiProductShape.IXNERENAs体験版:
                        {
                            list_item.ProductId = WebLiProductShape.IXNERENAs;
                            break;
                        }
                    case WebLiProductShape.建もの燃費ナビ体験版:
                        {
                            list_item.ProductId = WebLiProductShape.建もの燃費ナビ;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Outside trial mode, or when the ID has no entry in DispNames, the ID itself is returned
        /// as the display name.
        /// </summary>
        public static string ConvDispTrialName(string id)
        {
            if (!Trial.TrialMode)
                return id;

            if (!DispNames.ContainsKey(id))
                return id;

            return DispNames[id];
        }

        public static bool CheckTrialAccount(string id, string pass)
        {
            if (!TrialAccounts.ContainsKey(id))
                return false;

            string[] passes = TrialAccounts[id];
            if (passes == null)
                return false;

            // Uses a case-sensitive comparison, so the password must match one listed entry
            // exactly.
            return Array.Exists(passes, delegate(string checkPass) { return string.Compare(pass, checkPass) == 0; });
        }

        /// <summary>
        /// Maps program data shapes to their trial counterparts, the opposite direction of
        /// ConvTrialLiInfo; other values are left unchanged.
        /// </summary>
        public static void ConvTrialDataShape(ref DataShape dataShape)
        {
            if (!Trial.TrialMode)
                return;

            switch (dataShape)
            {
                case DataShape.As_Program:
                    dataShape = DataShape.As_Trial;
                    break;
                case DataShape.Nenpinavi_Program:
                    dataShape = DataShape.Nenpinavi_Trial;
                    break;
            }
        }
    }
}
