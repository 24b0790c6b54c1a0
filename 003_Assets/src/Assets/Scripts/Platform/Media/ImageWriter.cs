/*
 * Saves a texture as a JPEG through a save dialog. The encoded bytes and the caller's callback
 * wait in static fields until the dialog reports a path to OnCompleted. OnCompleted then writes
 * the file and reports "saved" or "canceled". Because the bytes sit in one static field, a new
 * save replaces the bytes of any pending one.
 */
using System;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Platform.Storage;
using UnityEngine;

namespace Assets.Scripts.Platform.Media
{
    public static class ImageWriter
    {
        private static Action<string> OnSaved;
        private static byte[] image;

        public static void WriteImageToGarelly(Texture2D image, string cb_objectname, string cb_functionname, string filename, ImageType type, Action<string> onSaved = null)
        {
            ImageWriter.image = image.EncodeToJPG();
            WriteImage(ImageWriter.image, cb_objectname, cb_functionname, filename, type, onSaved);
        }

        public static void OnCompleted(string file)
        {
            // A null or empty path counts as a cancel; both outcomes then clear the callback, so
            // it fires once.
            if (file != null && file != string.Empty)
            {
                System.IO.File.WriteAllBytes(file, image);
                OnSaved?.Invoke("saved");
            }
            else
            {
                OnSaved?.Invoke("canceled");
            }
            OnSaved = null;
        }

        //privates
        private static void WriteImage(byte[] image, string cb_objectname, string cb_functionname, string filename, ImageType type, Action<string> onSaved = null)
        {
            // Adds the callback to the static delegate, then opens the save dialog with
            // OnCompleted as its result handler.
            OnSaved += onSaved;
            SingletonMonoBehaviour<FileAccessForWin>.Instance.SaveFile(OnCompleted);
        }
    }
}
