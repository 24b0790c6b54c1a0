/*
 * Opens zip archives either from bytes stored as a Resources TextAsset or from a file path,
 * decoding entry names as Shift_JIS, and opens a named entry for reading with or without a
 * password.
 */
using System.IO;
using Ionic.Zip;
using UnityEngine;

namespace Assets.Scripts.Core.Utils
{
    public static class DotNetZipUtils
    {
        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public static ZipFile GetZipFileFromResource(string path)
        {
            var data = Resources.Load<TextAsset>(path)?.bytes;
            // A resource that doesn't load yields null instead of an archive.
            if (data is null)
            {
                return(null);
            }
            return(ZipFile.Read(new MemoryStream(data), new ReadOptions { Encoding = Encoding.ShiftJis }));
        }
        public static ZipFile GetZipFileFromLocalStorage(string path)
        {
            return(ZipFile.Read(path, new ReadOptions { Encoding = Encoding.ShiftJis }));
        }

        public static Ionic.Crc.CrcCalculatorStream OpenReader(ZipFile zip, string fileName, string password)
        {
            if (password is null)
            {
                // A null zip, or an entry the indexer doesn't find, gives null rather than an
                // exception.
                return(zip?[fileName]?.OpenReader());
            }
            return(zip?[fileName]?.OpenReader(password));
        }
    }
}
