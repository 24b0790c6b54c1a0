/*
 * Keys of lockable features; CameraMove comes first, so it is the default (0).
 */
namespace Assets.Scripts.Core
{
    /// <summary>
    /// 機能ロックのキー
    /// </summary>
    public enum FuncKey
    {
        CameraMove,
        SmoothMove,
        Danmen,
        LowQuality,
        NoPhoto,
        PopupBackground,
        QRCodeReader,
    }
}
