/*
 * Decodes a 24- or 32-bit BMP into a Unity Texture2D. The path overload strips a fixed prefix,
 * opens the file and hands the stream to the stream overload. That overload reads the file header
 * and the info header field by field, and returns null for bit depths or sizes it does not
 * support. Otherwise it reads each padded pixel row and copies it into the texture. The stream is
 * closed on every return path, whether the image is rejected or loaded.
 */
using System;
using UnityEngine;
using System.IO;

public class Bitmap
{
    public static Texture2D LoadImage(string filePath)
    {
        var filePathPrefix = "file://";
        var stream = File.Open(filePath.Substring(filePathPrefix.Length), FileMode.Open, FileAccess.Read);
        return LoadImage(stream);
    }

    public static Texture2D LoadImage(Stream stream)
    {
        // Scratch buffer reused for every header field; a two-byte read overwrites only its first
        // two bytes, which is all ToUInt16 looks at.
        var intData = new byte[4];
        //FileHeader
        stream.Read(intData, 0, 2);
        var bfType = BitConverter.ToUInt16(intData, 0);
        stream.Read(intData, 0, 4);
        var bfSize = BitConverter.ToUInt32(intData, 0);
        stream.Read(intData, 0, 2);
        var bfReserved1 = BitConverter.ToUInt16(intData, 0);
        stream.Read(intData, 0, 2);
        var bfReserved2 = BitConverter.ToUInt16(intData, 0);
        stream.Read(intData, 0, 4);
        var bfOffBits = BitConverter.ToUInt32(intData, 0);
        BITMAPFILEHEADER bitMapFileHeader;
        bitMapFileHeader.bfType = bfType;
        bitMapFileHeader.bfSize = bfSize;
        bitMapFileHeader.bfReserved1 = bfReserved1;
        bitMapFileHeader.bfReserved2 = bfReserved2;
        bitMapFileHeader.bfOffBits = bfOffBits;

        //infoHeader
        stream.Read(intData, 0, 4);
        var biSize = BitConverter.ToUInt32(intData, 0);
        stream.Read(intData, 0, 4);
        var biWidth = BitConverter.ToInt32(intData, 0);
        stream.Read(intData, 0, 4);
        var biHeight = BitConverter.ToInt32(intData, 0);
        stream.Read(intData, 0, 2);
        var biPlanes = BitConverter.ToUInt16(intData, 0);
        stream.Read(intData, 0, 2);
        var biBitCount = BitConverter.ToUInt16(intData, 0);
        stream.Read(intData, 0, 4);
        var biCompression = BitConverter.ToUInt32(intData, 0);
        stream.Read(intData, 0, 4);
        var biSizeImage = BitConverter.ToUInt32(intData, 0);
        stream.Read(intData, 0, 4);
        var biXPelsPerMeter = BitConverter.ToInt32(intData, 0);
        stream.Read(intData, 0, 4);
        var biYPelsPerMeter = BitConverter.ToInt32(intData, 0);
        stream.Read(intData, 0, 4);
        var biClrUsed = BitConverter.ToUInt32(intData, 0);
        stream.Read(intData, 0, 4);
        var biClrImportant = BitConverter.ToUInt32(intData, 0);
        BITMAPINFOHEADER bitMapInfoHeader;
        bitMapInfoHeader.biSize = biSize;
        bitMapInfoHeader.biWidth = biWidth;
        bitMapInfoHeader.biHeight = biHeight;
        bitMapInfoHeader.biPlanes = biPlanes;
        bitMapInfoHeader.biBitCount = biBitCount;
        bitMapInfoHeader.biCompression = biCompression;
        bitMapInfoHeader.biSizeImage = biSizeImage;
        bitMapInfoHeader.biXPelsPerMeter = biXPelsPerMeter;
        bitMapInfoHeader.biYPelsPerMeter = biYPelsPerMeter;
        bitMapInfoHeader.biClrUsed = biClrUsed;
        bitMapInfoHeader.biClrImportant = biClrImportant;

        // Only 24 and 32 bits per pixel are decoded; any other depth closes the stream and yields
        // null.
        if (bitMapInfoHeader.biBitCount != 24 && bitMapInfoHeader.biBitCount != 32)
        {
            //not supported type
            stream.Close();
            stream.Dispose();
            return null;
        }

        // Height must be positive, so top-down images stored with a negative height are rejected,
        // as are dimensions above the device texture limit.
        if (bitMapInfoHeader.biWidth <= 0 || bitMapInfoHeader.biHeight <= 0 ||
            bitMapInfoHeader.biWidth > SystemInfo.maxTextureSize ||
            bitMapInfoHeader.biHeight > SystemInfo.maxTextureSize)
        {
            //not supported size
            stream.Close();
            stream.Dispose();
            return null;
        }
        var texture = new Texture2D(bitMapInfoHeader.biWidth, bitMapInfoHeader.biHeight);

        // Bytes per pixel: 3 for 24-bit, 4 for 32-bit.
        int bitCountByte = bitMapInfoHeader.biBitCount / 8;
        int imageByte = bitMapInfoHeader.biWidth * bitCountByte;

        if (imageByte % 4 != 0) //1行のデータは4byte境界に揃えられている。なので、余りが出た場合は4byteの倍数に切り上げる
        {
            // Example: width 5 at 24 bits is 15 bytes, rounded up to 16; 32-bit rows are already
            // multiples of four.
            imageByte = ((imageByte / 4) + 1) * 4;
        }

        // One row buffer is reused, and each read takes the padding bytes too, so the next row
        // starts at its aligned position.
        var imageDateArray = new byte[imageByte];
        // Rows arrive bottom row first, which matches Texture2D's bottom-left origin, so y needs
        // no flipping.
        for (int y = 0; y < bitMapInfoHeader.biHeight; y++)
        {
            stream.Read(imageDateArray, 0, imageByte);
            for (int x = 0; x < bitMapInfoHeader.biWidth; x++)
            {
                // Pixels are stored blue, green, red; for 32-bit data the fourth byte is skipped
                // and alpha is fixed at 255.
                byte b = imageDateArray[x * bitCountByte];
                byte g = imageDateArray[(x * bitCountByte) + 1];
                var col = (Color32) new Color32(imageDateArray[(x * bitCountByte) + 2], g, b, 255);
                texture.SetPixel(x, y, col);
            }
        }

        // Uploads the SetPixel changes; without it the texture keeps its initial contents on the
        // GPU.
        texture.Apply();

        stream.Close();
        stream.Dispose();
        return texture;
    }

    public struct BITMAPFILEHEADER
    {
        public ushort bfType;
        public uint bfSize;
        public ushort bfReserved1;
        public ushort bfReserved2;
        public uint bfOffBits;
    }

    public struct BITMAPINFOHEADER
    {
        public uint biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint biCompression;
        public uint biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public uint biClrUsed;
        public uint biClrImportant;
    }
}
