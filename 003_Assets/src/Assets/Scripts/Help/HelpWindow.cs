/*
 * Controls the paged help window: its visibility, its page-stepping button and two sample-content
 * buttons. Awake hooks the child PageScrollRect and copies two sample values from Main's appPrefs
 * into static fields; Start waits one frame, then sizes each page to the scroll view and
 * re-applies the current visibility. Show keeps the active flag, PopupBackground registration and
 * OnShow listeners in step, and the step button closes the window on the last page, optionally
 * launching the QR reader.
 */
using UniRx;
using Assets.Scripts.Core.Utils;
using Assets.Scripts.Preference;
using UnityEngine;

namespace Assets.Scripts.Help
{
    /// <summary>
    /// ヘルプ（使い方）画面
    /// </summary>
    public class HelpWindow : SingletonMonoBehaviour<HelpWindow>
    {
        /// <summary>
        /// 本画面の表示状態に変化があるタイミングで呼び出されるデリゲート
        /// </summary>
        public static System.Action<bool> OnShow = null;

        /// <summary>
        /// 本画面を構成するUpsideのゲームオブジェクト
        /// </summary>
        [SerializeField]
        private GameObject windowUpsideObject = null;

        /// <summary>
        /// ページスクロールのコンポーネント
        /// </summary>
        [SerializeField]
        private Lib.PageScrollRect scrollView = null;

        /// <summary>
        /// 進むボタン
        /// </summary>
        [SerializeField]
        private UnityEngine.UI.Button stepButton = null;

        /// <summary>
        /// ページ番号指定ページスクロールのコンポーネント
        /// </summary>
        private Lib.PageScrollRect pageScrollRect;

        /// <summary>
        /// インスタンスの生成時
        /// </summary>
        override protected void Awake()
        {
            base.Awake();
            pageScrollRect = GetComponentInChildren<Lib.PageScrollRect>();
            pageScrollRect.OnScrollStart += OnScrollStart;

            // Main must already exist here, since its appPrefs are read without a null check.
            var prefs = SingletonMonoBehaviour<Main>.Instance.appPrefs;

            SAMPLE_URL_1 = prefs.DataSample1;
            SAMPLE_URL_2 = prefs.DataSample2;
        }

        /// <summary>
        /// 開始処理
        /// </summary>
        private void Start()
        {
            // Deferred by one frame through UniRx; AddTo(this) disposes the subscription if this
            // object is destroyed first.
            Observable.NextFrame().Subscribe(_ =>
            {
                UpdateContentSize();
                // Show(IsShow) re-runs Show with the scene's starting state so PopupBackground and
                // OnShow listeners see it.
                Show(IsShow);
            }).AddTo(this);
        }

        private void OnDestroy()
        {
            pageScrollRect.OnScrollStart -= OnScrollStart;
            SingletonMonoBehaviour<PopupBackground>.Instance.Unset(windowUpsideObject);
        }

        /// <summary>
        /// ページスクロールが開始された直後
        /// </summary>
        /// <param name="page">スクロール先のページ番号</param>
        private void OnScrollStart(int page)
        {
            // The target page decides the text: 閉じる on the last page, 次へ otherwise, matching what
            // OnStepButtonClick will do.
            stepButton.GetComponentInChildren<UnityEngine.UI.Text>().text = pageScrollRect.IsTargetLastPage ? "閉じる" : "次へ";

        }

        public bool IsShow
        {
            get
            {
                // A missing window object counts as hidden.
                return windowUpsideObject?.activeSelf ?? false;
            }
        }

        public void Show(bool val)
        {
            windowUpsideObject.SetActive(val);
            SingletonMonoBehaviour<PopupBackground>.Instance.SetUnset(windowUpsideObject, val);
            // Re-applies the current target page each time visibility changes.
            pageScrollRect.SetPage(pageScrollRect.TargetPage);
            OnShow?.Invoke(val);
        }

        public void Show()
        {
            Show(true);
        }

        public void Hide()
        {
            Show(false);
        }

        private void Hide(bool launchQR)
        {
            if (launchQR)
            {
                // Launch(false) runs before the window hides.
                QRCode.QRCodeReaderIF.Instance.Launch(false);
            }

            Show(false);
        }

        /// <summary>
        /// 進むボタンのクリック時
        /// </summary>
        public void OnStepButtonClick()
        {
            if(pageScrollRect.IsTargetLastPage)
            {
                // On the last page the click closes instead of scrolling; Main.userManualMode
                // decides whether the QR reader is launched.
                Hide(SingletonMonoBehaviour<Main>.Instance.userManualMode);
                return;
            }

            pageScrollRect.ScrollTo(pageScrollRect.NextPage);
        }

        /// <summary>
        /// コンテンツ部分のサイズをスクロールの窓のサイズに合わせる
        /// </summary>
        private void UpdateContentSize()
        {
            var size = ((RectTransform)scrollView.transform).rect.size;
            var content = scrollView.content;

            // サイズを合わせる
            foreach (RectTransform page in content.transform)
            {
                page.anchorMin = new Vector2(0f, 1f);
                page.anchorMax = new Vector2(0f, 1f);
                // Each page takes the scroll view's full rect size, so one page fills the view;
                // e.g. an 800 by 600 view gives 800 by 600 pages.
                page.sizeDelta = size;
            }

            // コンテンツ全体の左上を固定させると、横スクロールが出来なくなるのでマニュアル上横スクロール不必要
            // 縦スクロールが出来なくなるのも、マニュアル上縦スクロール不必要。
            content.anchorMax = new Vector2(0f, 1f);

            // UIの強制更新
            foreach (var com in content.GetComponents<UnityEngine.EventSystems.UIBehaviour>())
            {
                com.enabled = true;
            }
        }

        /// <summary>
        /// サンプルコンテンツ1ボタンのクリック時
        /// </summary>
        public void OnSampleContent1Clicked()
        {
            // Uses the value cached in Awake; it stays empty until a HelpWindow has awoken.
            QRCode.QRCodeReaderIF.Instance.StartGetPropertyAndData(SAMPLE_URL_1);
        }

        /// <summary>
        /// サンプルコンテンツ2ボタンのクリック時
        /// </summary>
        public void OnSampleContent2Clicked()
        {
            QRCode.QRCodeReaderIF.Instance.StartGetPropertyAndData(SAMPLE_URL_2);
        }

        /// <summary>
        /// サンプルURL（サンプルコンテンツ表示ボタン1用）
        /// </summary>
        private static string SAMPLE_URL_1 = string.Empty;
        /// <summary>
        /// サンプルURL（サンプルコンテンツ表示ボタン2用）
        /// </summary>
        private static string SAMPLE_URL_2 = string.Empty;
    }
}
