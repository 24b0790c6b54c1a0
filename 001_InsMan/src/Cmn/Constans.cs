namespace InsMan.Cmn
{
    /// <summary>
    /// 共通の定数の置き場(usingの別名Consの参照先)。使われる定数はまだない
    /// </summary>
    public static class Constans
    {
    }
}
