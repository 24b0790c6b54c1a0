namespace Assets.Scripts.Core
{
    /// <summary>
    /// 水平方向（Forward = +Z, Right = +X）
    /// </summary>
    public enum HDirection
    {
        None,
        Forward,
        Back,
        Left,
        Right,
    }
}
