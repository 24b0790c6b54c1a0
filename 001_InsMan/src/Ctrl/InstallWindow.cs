/*
 * A NavigationWindow subclass with an empty constructor that adds no behaviour of its own.
 */
using Cons = InsMan.Cmn.Constans;

namespace InsMan.Ctrl
{
    /// <summary>
    /// インストール用ナビゲーションウィンドウ
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("コード スタイル", "IDE1006:命名スタイル", Justification = "<保留中>")]
    public class InstallWindow : System.Windows.Navigation.NavigationWindow
    {
        public InstallWindow()
        {
        }
    }
}
