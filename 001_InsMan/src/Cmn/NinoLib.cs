namespace InsMan.Cmn
{
    /// <summary>
    /// 共通部品の置き場(usingの別名NinoLibの参照先)。呼ばれる部品はまだない
    /// </summary>
    public static class NinoLib
    {
    }
}
