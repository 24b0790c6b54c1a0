using System;
using System.IO;
using UnityEngine;
using Xunit;

public class BitmapHeaderTests
{
    // A BMP file as Windows writes it: 14-byte file header, 40-byte info header, bottom-up rows padded to 4 bytes.
    static MemoryStream Bmp(int width, int height, int bits, Func<int, int, byte[]> pixel)
    {
        int row = (width * bits / 8 + 3) / 4 * 4;
        var s = new MemoryStream();
        var w = new BinaryWriter(s);
        w.Write((ushort)0x4D42); w.Write(54 + row * Math.Abs(height)); w.Write(0); w.Write(54);
        w.Write(40); w.Write(width); w.Write(height); w.Write((ushort)1); w.Write((ushort)bits);
        w.Write(0); w.Write(row * Math.Abs(height)); w.Write(2835); w.Write(2835); w.Write(0); w.Write(0);
        for (int y = 0; y < Math.Abs(height); y++)
        {
            var line = new byte[row];
            for (int x = 0; x < width; x++) Array.Copy(pixel(x, y), 0, line, x * bits / 8, Math.Max(1, bits / 8));
            w.Write(line);
        }
        s.Position = 0;
        return s;
    }

    [Theory]
    [InlineData(24, 5)]   // 15-byte rows padded to 16
    [InlineData(32, 2)]   // the fourth byte is skipped: alpha 255
    public void ReadsBgrRowsBottomUp(int bits, int width)
    {
        var tex = Bitmap.LoadImage(Bmp(width, 2, bits, (x, y) => new byte[] { (byte)x, (byte)y, 200, 7 }));
        Assert.Equal((width, 2), (tex.width, tex.height));
        var px = tex.GetPixels32();
        for (int y = 0; y < 2; y++)
            for (int x = 0; x < width; x++)
                Assert.Equal(new Color32(200, (byte)y, (byte)x, 255), px[y * width + x]);   // file row 0 is the bottom row, y = 0
    }

    [Theory]
    [InlineData(8, 2, 2)]     // palette images are not read
    [InlineData(24, 2, -2)]   // top-down rows
    [InlineData(24, 16385, 1)]   // wider than SystemInfo.maxTextureSize
    public void UnsupportedImagesGiveNull(int bits, int width, int height)
        => Assert.Null(Bitmap.LoadImage(Bmp(width, height, bits, (x, y) => new byte[4])));
}
