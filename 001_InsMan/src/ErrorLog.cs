/*
 * Appends error text to a per-day report file in the LOG folder under common application data,
 * creating that folder on first use.
 */
using System;
using System.IO;

namespace InsMan
{
    internal class ErrorLog
    {
        //エラーレポートの追記
        public static bool Write(string error)
        {
            try
            {
                string baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CPU Inc", "Installer");
                string filePath = Path.Combine(baseDir, "LOG", DateTime.Now.ToString("yyyyMMdd") + "_error_report.txt");
                string dir = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                // Prefixes a timestamp and a comma but adds no newline, so line breaks must come
                // from the caller. Any exception becomes a false return.
                File.AppendAllText(filePath, DateTime.Now.ToString("yyyyMMddHHmmss") + "," + error);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
