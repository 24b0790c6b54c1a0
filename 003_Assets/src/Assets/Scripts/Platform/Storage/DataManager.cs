/*
 * Keeps one CAD data file, 3dcloud.bytes, under Application.persistentDataPath, at a fixed path
 * built once when the class initializes. StoreCADData writes bytes there, ReplaceCADData copies
 * another file over it, and GetCADDataPath gives that path to readers.
 */
using System.IO;
using UnityEngine;

namespace Assets.Scripts.Platform.Storage
{
    public static class DataManager
    {
        static readonly string CAD_DATA_NAME = "3dcloud.bytes";
        static readonly string CAD_DATA_PATH = Application.persistentDataPath + Path.DirectorySeparatorChar + CAD_DATA_NAME;
        public static bool CADDataExists()
        {
            return File.Exists(CAD_DATA_PATH);
        }

        public static string StoreCADData(byte[] data)
        {
            if (CADDataExists())
            {
                DebugWindow.Logging.Warning("File already exists, Delete File");
                File.Delete(CAD_DATA_PATH);
            }

            File.WriteAllBytes(CAD_DATA_PATH, data);

            return CAD_DATA_PATH;
        }

        public static void ReplaceCADData(string filepath)
        {
            // overwrite is true, so an existing CAD file is replaced; File.Copy throws if the
            // source file does not exist.
            File.Copy(filepath, CAD_DATA_PATH, true);
        }

        public static string GetCADDataPath()
        {
            return CAD_DATA_PATH;
        }
    }
}
