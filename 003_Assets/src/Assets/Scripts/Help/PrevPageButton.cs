/*
 * Moves the help pages back by one and is disabled once a scroll toward the first page starts; the
 * scroll rect is found under its parent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Help
{
    /// <summary>
    /// ヘルプ（使い方）の前へボタンのコントローラ
    /// </summary>
    public class PrevPageButton : MonoBehaviour
    {
        /// <summary>
        /// ボタンのコンポーネント
        /// </summary>
        private Button button;

        /// <summary>
        /// ページスクロールのコンポーネント
        /// </summary>
        private Lib.PageScrollRect pageScrollRect;

        /// <summary>
        /// インスタンスが呼び出されて、一番最初に呼び出される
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
        /// ページスクロールが開始された直後
        /// </summary>
        /// <param name="page">スクロール先のページ番号</param>
        private void OnScrollStart(int page)
        {
            // Set only at scroll start, so until the first scroll the inspector state holds.
            button.interactable = !pageScrollRect.IsTargetFirstPage;
        }

        /// <summary>
        /// ボタンクリック時
        /// </summary>
        public void OnClick()
        {
            pageScrollRect.ScrollTo(pageScrollRect.PrevPage);
        }
    }
}
