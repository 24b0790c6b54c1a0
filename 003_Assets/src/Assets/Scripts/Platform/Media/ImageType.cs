/*
 * Kinds of saved image: a QR code or a screen capture.
 */
namespace Assets.Scripts.Platform.Media
{
    /// <summary>
    /// 保存する画像の種類
    /// </summary>
    public enum ImageType
    {
        QR_CODE,
        SCREEN_CAPTURE,
    }
}
