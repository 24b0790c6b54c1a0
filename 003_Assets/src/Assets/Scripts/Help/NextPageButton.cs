/*
 * Advances the help pages by one and is disabled once a scroll toward the last page starts. It
 * finds the PageScrollRect under its parent and reacts to each scroll start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Help
{
    /// <summary>
    /// ヘルプ（使い方）の次へボタンのコントローラ
    /// </summary>
    public class NextPageButton : MonoBehaviour
    {
        /// <summary>
        /// ボタンコンポーネント
        /// </summary>
        private Button button;

        /// <summary>
        /// ページスクロールコンポーネント
        /// </summary>
        private Lib.PageScrollRect pageScrollRect;

        /// <summary>
        /// インスタンスが呼び出された後に一番最初に呼び出される
        /// </summary>
        void Awake()
        {
            button = GetComponent<Button>();
            // Searches the parent's whole subtree, so the scroll rect must sit beside this button
            // or below one of its siblings.
            pageScrollRect = transform.parent.GetComponentInChildren<Lib.PageScrollRect>();
            pageScrollRect.OnScrollStart += OnScrollStart;
        }

        private void OnDestroy()
        {
            pageScrollRect.OnScrollStart -= OnScrollStart;
        }

        /// <summary>
        /// ページスクロールが開始された時
        /// </summary>
        /// <param name="page">スクロール先のページ番号</param>
        private void OnScrollStart(int page)
        {
            // Set only at scroll start, so until the first scroll the inspector state holds.
            button.interactable = !pageScrollRect.IsTargetLastPage;
        }

        /// <summary>
        /// ボタンクリック時に呼び出される
        /// </summary>
        public void OnClick()
        {
            pageScrollRect.ScrollTo(pageScrollRect.NextPage);
        }
    }
}
