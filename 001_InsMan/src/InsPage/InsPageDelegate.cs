namespace InsMan.InsPage
{
    /// <summary>
    /// 組み込みページ スキップを知らせる
    /// </summary>
    public delegate void HiddenPageDelegate();
    /// <summary>
    /// 組み込みページ 次のページ移動を知らせる
    /// </summary>
    public delegate void NextPageDelegate();
    /// <summary>
    /// 組み込みページ 前のページを知らせる
    /// </summary>
    public delegate void PrevPageDelegate();
    /// <summary>
    /// 組み込みページ ホームに戻ることを知らせる
    /// </summary>
    public delegate void HomeDelegate();
    /// <summary>
    /// 組み込みページ 対象のページ番号を知らせる
    /// </summary>
    /// <param name="pageNo"></param>
    public delegate void PageChangeDelegate(int pageNo);
    /// <summary>
    /// ウィンドウを閉じるを知らせる
    /// </summary>
    public delegate void ClosePageDelegate();
    /// <summary>
    /// その後にシャットダウンを知らせる
    /// </summary>
    public delegate void ShutdownDelegate();

}
