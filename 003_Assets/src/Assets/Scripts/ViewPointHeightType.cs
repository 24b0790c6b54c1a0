namespace Assets.Scripts
{
    /// <summary>
    /// 視点の高さの種類（高さは ViewPointHeightTypeInfo）
    /// </summary>
    public enum ViewPointHeightType
    {
        None,
        Man,
        Woman,
        Child,
    }
}
