/*
 * Keeps two text logs in the LOG folder under common application data. One is an installer step
 * log, split into a normal and a debug file. The other is a comma-separated result report that can
 * be read back filtered by key. Both writers create the folder when it is missing and turn any
 * exception into a false return. The reader swallows errors and returns whatever it has collected
 * by then.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace InsMan
{
    internal class InstallLog
    {
        public static readonly string ErrorKey = "ERROR";
        public static readonly string SuccessKey = "SUCCESS";

        //ログフォルダ
        private static string LogDir()
        {
            string baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CPU Inc", "Installer");
            return Path.Combine(baseDir, "LOG");
        }

        //インストール手順ログのパス
        private static string InstallerLogFilePath(bool debug = false)
        {
            string fileName = debug ? "installerDebug.txt" : "installer.txt";
            return Path.Combine(LogDir(), fileName);
        }

        //結果レポートのパス
        private static string LogFilePath()
        {
            return Path.Combine(LogDir(), "report.txt");
        }

        //結果レポートの追記
        public static bool Write(string key, string msg, bool error = false)
        {
            try
            {
                string filePath = LogFilePath();
                string dir = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // Report lines have four comma-separated fields: timestamp, key, SUCCESS or ERROR,
                // then the message. ReadInstallationMsg relies on this field order.
                string line = string.Format("{0},{1},{2},{3}{4}",
                    DateTime.Now.ToString("yyyyMMddHHmmss"),
                    key,
                    error ? ErrorKey : SuccessKey,
                    msg,
                    Environment.NewLine);
                File.AppendAllText(filePath, line);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //インストール手順ログの追記
        public static bool WriteInstallStep(string logMsg, bool debug = false)
        {
            try
            {
                string filePath = InstallerLogFilePath(debug);
                string dir = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // Unlike Write, no timestamp or newline is added, so the caller's text goes in
                // unchanged.
                File.AppendAllText(filePath, logMsg);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string MakeUniqKey()
        {
            // Each call returns a new random GUID in its default hyphenated form.
            return Guid.NewGuid().ToString();
        }

        //指定キーの結果レポートを読み込む
        public static List<StepData> ReadInstallationMsg(string key)
        {
            List<StepData> result = new List<StepData>();
            try
            {
                string filePath = LogFilePath();
                if (!File.Exists(filePath))
                {
                    return result;
                }
                foreach (string line in File.ReadAllLines(filePath))
                {
                    string[] cols = line.Split(',');
                    // Lines with fewer than four fields or a different key are skipped. Error is
                    // set only when the third field is exactly ERROR.
                    if (cols.Length < 4) continue;
                    if (cols[1] != key) continue;

                    result.Add(new StepData
                    {
                        Msg = cols[3],
                        Error = cols[2] == ErrorKey
                    });
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
    }
}
