namespace Assets.Scripts
{
    /// <summary>
    /// アプリケーションモード
    /// </summary>
    public enum ApplicationMode
    {
        As3DViewer,
    }
}
