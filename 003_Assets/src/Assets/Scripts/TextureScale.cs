/*
 * Resamples a Texture2D in place: each new pixel maps onto the source grid and either blends four
 * neighbours (Bilinear) or takes the nearest one (Point).
 */
using UnityEngine;

/// <summary>
/// テクスチャの画素を指定の大きさに拡大縮小する（元のテクスチャを書き換える）
/// </summary>
public static class TextureScale
{
    /// <summary>
    /// 双線形補間
    /// </summary>
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
        => Scale(tex, newWidth, newHeight, true);

    /// <summary>
    /// 最近傍
    /// </summary>
    public static void Point(Texture2D tex, int newWidth, int newHeight)
        => Scale(tex, newWidth, newHeight, false);

    private static void Scale(Texture2D tex, int newWidth, int newHeight, bool bilinear)
    {
        var src = tex.GetPixels();
        int w = tex.width, h = tex.height;
        var dst = new Color[newWidth * newHeight];
        // 新しい画素の位置を元画像の座標に写す（両端の画素どうしを合わせる）
        float rx = newWidth > 1 ? (w - 1f) / (newWidth - 1) : 0;
        // Ends align: height 5 to 3 gives ry 2, so rows 0, 1, 2 read source rows 0, 2, 4; a target
        // of 1 reads row 0 only.
        float ry = newHeight > 1 ? (h - 1f) / (newHeight - 1) : 0;
        for (int y = 0; y < newHeight; y++)
        {
            float fy = y * ry;
            // Clamping y1 keeps the last row, at fy = h-1, inside the source.
            int y0 = Mathf.FloorToInt(fy), y1 = Mathf.Min(y0 + 1, h - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float fx = x * rx;
                int x0 = Mathf.FloorToInt(fx), x1 = Mathf.Min(x0 + 1, w - 1);
                dst[y * newWidth + x] = bilinear
                    ? Color.Lerp(Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], fx - x0),
                                 Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], fx - x0), fy - y0)
                    : src[Mathf.FloorToInt(fy + 0.5f) * w + Mathf.FloorToInt(fx + 0.5f)];
            }
        }
        // Resize leaves the pixels undefined, so src was read first; Apply sends the new pixels to
        // the GPU.
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(dst);
        tex.Apply();
    }
}
