/*
 * Directions for the shader's _DanmenMode; declaration order fixes the values 0 (None) to 5.
 */
namespace Assets.Scripts.Core
{
    /// <summary>
    /// シェーダーに渡す断面の向き（_DanmenMode）
    /// </summary>
    public enum ShaderDanmenMode
    {
        None,
        XMin,
        XMax,
        YMax,
        ZMin,
        ZMax,
    }
}
