/*
 * Writes the bytes of a Resources TextAsset to a file path, creating or overwriting the file; a
 * resource that doesn't load leaves the file system untouched.
 */
using System.IO;
using UnityEngine;

namespace Assets.Scripts.Core.Utils
{
    public static class ResourceUtil
    {
        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public static void CopyToFile(string resourcePath, string filePath)
        {
            var data = Resources.Load<TextAsset>(resourcePath)?.bytes;
            if (data is null)
            {
                return;
            }
            File.WriteAllBytes(filePath, data);
        }
    }
}
