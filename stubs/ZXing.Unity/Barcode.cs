// Stands in for ZXing.Net's Unity build: the non-generic BarcodeReader/BarcodeWriter over Color32[] pixels (rows as the array holds them), handing on to ZXing.Net.
using ZXing.Common;
using ZXing.Rendering;
using UnityEngine;

namespace ZXing
{
    public class BarcodeReader : BarcodeReaderGeneric
    {
        public Result Decode(Color32[] rawColor32, int width, int height)
        {
            var rgba = new byte[rawColor32.Length * 4];
            for (int i = 0; i < rawColor32.Length; i++)
            {
                var c = rawColor32[i];
                rgba[i * 4] = c.r; rgba[i * 4 + 1] = c.g; rgba[i * 4 + 2] = c.b; rgba[i * 4 + 3] = c.a;
            }
            return Decode(rgba, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
        }
    }

    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter() { Renderer = new Color32Renderer(); }

        sealed class Color32Renderer : IBarcodeRenderer<Color32[]>
        {
            public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);
            public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
            {
                var pixels = new Color32[matrix.Width * matrix.Height];
                for (int y = 0; y < matrix.Height; y++)
                    for (int x = 0; x < matrix.Width; x++)
                        pixels[y * matrix.Width + x] = matrix[x, y] ? new Color32(0, 0, 0, 255) : new Color32(255, 255, 255, 255);
                return pixels;
            }
        }
    }
}
