/*
 * Image-picker entry points: the open and path calls both throw NotSupportedException, and
 * GetHierarchyPath builds a transform's slash-separated scene path.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Platform.Media
{
    public static class ImagePicker
    {
        /// <summary>
        /// Transformの階層パスを取得する
        /// </summary>
        /// <param name="self">TransformのInstance</param> 
        public static string GetHierarchyPath(Transform self)
        {
            string path = self.name;
            // Walks up to the root, adding each parent name in front, so Canvas, then Panel, then
            // Button yields "Canvas/Panel/Button".
            for (var parent = self.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }
            return path;
        }

        public static void ImagePickerOpen(string cb_objectname, string cb_functionname)
        {
            throw new NotSupportedException();
        }

        public static string ImagePickerGetPath()
        {
            throw new NotSupportedException();
        }
    }

}
