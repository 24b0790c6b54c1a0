/*
 * The main metro-styled window, which hosts a frame and exposes that frame's NavigationService for
 * page navigation. After the window loads, it hooks the Win32 message loop. If Windows asks to end
 * the session, the app shuts itself down. When the user closes the window during an installation,
 * the close is confirmed with a dialog. If the user goes ahead, the sleep setting is restored and
 * the abort is logged.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.ComponentModel;
using NinoLib = InsMan.Cmn.NinoLib;

#pragma warning disable S100, S125, S2221, S3459, S1215, S2696
namespace InsMan.Window
{
    /// <summary>
    /// NaviWindow.xaml の相互作用ロジック
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("コード スタイル", "IDE1006:命名スタイル", Justification = "<保留中>")]
    public partial class NaviWindow : MahApps.Metro.Controls.MetroWindow
    {
        #region Pu private メンバー

        //NavigationWindowのラッパー
        public System.Windows.Navigation.NavigationService PART_Frame;    //広い.NamingRule(ReSharper)は抑止されます。他で使っているかららしい／S100
        #endregion

        #region 定数 private メンバー

        /// <summary>
        /// The Win32 message sent to each top-level window when the session is about to end.
        /// </summary>
        private static int WM_QUERYENDSESSION = 0x0011;     //ウィンドウが終了中
        #endregion


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NaviWindow()
        {
            InitializeComponent();

            PART_Frame = frame.NavigationService;

            //Windows終了前に、アプリ終了側でフックして確認する。
            //これは、Windowsの終了を抑止はしないが、誤ってアプリ終了してしまうことは防ぐ
            Loaded += (o, e) =>
            {
                HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);

                source.AddHook(new HwndSourceHook(WndProc));
            };
        }

        /// <summary>
        /// Windows終了前は抑止できませんが、アプリ終了転として扱いNaviwindowの正常終了へ誘導。
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            //ウィンドウが終了中ならアプリ側を終了させる。
            //これは、ウインドウズの終了を中止はさせられないが、アプリを終了するこによって子プロセス兼バックグラウンド処理は終了してしまう
            //ので、アプリ側を終了させることでバックグラウンドも停止させる。

            if (msg == WM_QUERYENDSESSION)
            {
                // Marking the message handled stops WPF's own processing of it. The app shuts
                // itself down and returns nonzero so that Windows may end the session.
                handled = true;
                Application.Current?.Shutdown();
                return new IntPtr(1);
            }

            // Other messages return zero and leave handled unchanged, so WPF processes them as
            // usual.
            return IntPtr.Zero;
        }

        /// <summary>
        /// NavigationServiceの拡張メソッドであるNavigateを公開する
        /// </summary>
        /// <param name="content">遷移先ページを示すオブジェクト</param>
        /// <returns>遷移成功ならTrue。</returns>
        public bool Navigate(object content)
        {
            // Returns false when the navigation is cancelled.
            return PART_Frame.Navigate(content);
        }

        /// <summary>
        /// 遷移先ページのViewModelからNavigationServiceの操作がしたいので、拡張メソッドを使ってアクセスできるように、
        /// NavigationWindowのNavigationServiceを取れるようにNavigationServiceプロパティを定義する。
        /// </summary>
        public new System.Windows.Navigation.NavigationService NavigationService
        {
            get { return this.PART_Frame; }
        }

        /// <summary>
        /// ユーザー インターフェイスにおいて閉じるボタンが押されると呼ばれる処理をここに記載します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            // Closing is checked only while the frame shows an install page; on any other page the
            // window closes without asking.
            if(!(PART_Frame.Content is InsPage.InstallPage contents))
            {
                return;
            }

            if (contents.IsInstallNow())
            {
                if (MessageBox.Show("インストールを中断して終了します。よろしいですか？", (Cmn.Install.MakeTitleText()), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    // Answering No cancels the close and leaves the installation running.
                    e.Cancel = true;
                    return;
                }
                else
                {
                    // Answering Yes lets the window close, after the sleep setting is restored and
                    // the interruption is logged.
                    Cmn.WinCtrl.DeterWindowsSleepOFF();                                                 //スリープ設定制御
                    Cmn.Log.InstallStep("閉じるボタンによるインストールの中断", false);
                    return;
                }
            }
        }
    }
}
#pragma warning restore S100, S125, S2221, S3459, S1215, S2696
