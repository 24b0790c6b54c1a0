/*
 * Resizes a square texture through TextureScale, then encodes it to PNG and loads that into a new
 * texture returned through dstImage. Both methods log a warning and leave dstImage null when the
 * source isn't square or loading fails.
 */
using UnityEngine;


namespace Assets.Scripts.Core.Utils
{
    public static class ImageProcessor
    {
        //------------------------------------------------------
        // Public: Function
        //------------------------------------------------------
        public static void BilinearTexture(string filename, Texture2D srcImage, out Texture2D dstImage, int size)
        {
            dstImage = null;
            int _newWidth = 0;
            if (srcImage.width != srcImage.height)
            {
                DebugWindow.Logging.Warning("Source Image is not Square.");
                return;
            }
            if (Mathf.IsPowerOfTwo(srcImage.width))
            {
                _newWidth = Mathf.Max(srcImage.width, 4);
            }
            else
            {
                DebugWindow.Logging.Warning("Size of source image is not power of 2.");
                // A width that isn't a power of two is rounded down to one, and is at least 4:
                // width 300 gives NextPowerOfTwo(301) / 2 = 256.
                _newWidth = Mathf.Max(Mathf.NextPowerOfTwo(srcImage.width + 1) / 2, 4);
            }
            // The requested size can only lower the width, and only when it is a power of two: 256
            // with size 128 becomes 128, but with size 100 it stays 256.
            if ((_newWidth >size) && Mathf.IsPowerOfTwo(size))
            {
                _newWidth = size;
            }
            var _bilinearImg = new Texture2D(_newWidth, _newWidth);
            TextureScale.Bilinear(srcImage, _newWidth, _newWidth);
            // LoadImage replaces the new texture's contents and dimensions with the PNG encoded
            // from srcImage, so the result takes srcImage's size at this point.
            if (!_bilinearImg.LoadImage(srcImage.EncodeToPNG()))
            {
                DebugWindow.Logging.Warning("Texture cannot be compressed : " + filename);
                return;
            }
            dstImage = _bilinearImg;
            DebugWindow.Logging.Debug("Texture has been re-sized.");
        }

        public static void PointTexture(string filename, Texture2D srcImage, out Texture2D dstImage, int size)
        {
            dstImage = null;
            if (srcImage.width != srcImage.height)
            {
                DebugWindow.Logging.Warning("Source Image is not Square.");
                return;
            }
            // The point version never enlarges: a size at or above the source width is replaced by
            // that width.
            if (srcImage.width <= size)
            {
                size = srcImage.width;
                DebugWindow.Logging.Warning("Source Image is smaller than re-size scale.");
            }
            var _pointImg = new Texture2D(size, size, TextureFormat.PVRTC_RGBA4, true, false);
            TextureScale.Point(srcImage, size, size);
            if (!_pointImg.LoadImage(srcImage.EncodeToPNG()))
            {
                DebugWindow.Logging.Warning("Texture cannot be compressed : " + filename);
                return;
            }
            dstImage = _pointImg;
            DebugWindow.Logging.Debug("Texture has been re-sized.");
        }
    }
}
