/*
 * Values that DanmenModeManager.Mode takes; None is its value while the section view is off.
 */
namespace Assets.Scripts.Core
{
    /// <summary>
    /// 断面モード（F1～F4 は階の平断面、Forward～Right は正面基準の立断面）
    /// </summary>
    public enum DanmenMode
    {
        None,
        F1,
        F2,
        F3,
        F4,
        Forward,
        Back,
        Left,
        Right,
    }
}
