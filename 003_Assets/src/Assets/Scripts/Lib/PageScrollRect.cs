/*
 * Turns a ScrollRect into a paged scroller whose pages are the content's children, spread evenly
 * along one normalized axis. Dragging moves freely; on release, UpdateTargetPage picks the next,
 * previous or same page. Update then eases toward that page each frame until it is close enough to
 * snap. OnScrollStart fires when a target is chosen and OnScrollCompleted when it is reached.
 * SetPage jumps directly, while ScrollTo only retargets and lets Update animate.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.Lib
{
    public class PageScrollRect : ScrollRect
    {
        public enum ScrollDirection
        {
            Horizontal, Vertical
        }

        public int TargetPage { get; private set; }

        public int PageCount { get { return content.transform.childCount; } }

        public bool IsTargetFirstPage { get { return TargetPage == 0; } }

        public bool IsTargetLastPage { get { return TargetPage == PageCount - 1; } }

        /// <summary>
        /// スクロール可能なら、今のページ+1を、そうでないなら、今のページを返す
        /// </summary>
        /// <value>次ページ</value>
        public int NextPage { get { return IsTargetLastPage ? TargetPage : TargetPage + 1; } }

        /// <summary>
        /// スクロール可能なら、今のページ-1を、そうでないなら、今のページを返す
        /// </summary>
        /// <value>前ページ</value>
        public int PrevPage { get { return IsTargetFirstPage ? TargetPage : TargetPage-1; } }

        [SerializeField]
        private PageScrollRect.ScrollDirection scrollDirection;

        [SerializeField]
        private float scrollWeight = 0.1f;

        [SerializeField]
        private float scrollSpeed = 10f;

        public Action<int> OnScrollStart;
        public Action<int> OnScrollCompleted;

        private bool scrollCompleted = false;
        private bool dragging = false;

        /// <summary>
        /// Pages are spread evenly over normalized 0..1; for example, 5 pages give 0.25 per page.
        /// With a single page the whole range counts as one page.
        /// </summary>
        private float PerPage { get { return PageCount > 1 ? 1f / (PageCount - 1) : 1f; } }

        /// <summary>
        /// Gives the normalized position of the target page; with 5 pages, page 3 sits at 3 × 0.25
        /// = 0.75.
        /// </summary>
        private float TargetPosition
        {
            get { return TargetPage * PerPage; }
        }

        private float ScrollNormalizedPosition
        {
            get { return scrollDirection == ScrollDirection.Horizontal ? normalizedPosition.x : normalizedPosition.y; }
            set
            {
                Vector2 pos = normalizedPosition;
                if (scrollDirection == ScrollDirection.Horizontal)
                    pos.x = value;
                else
                    pos.y = value;
                normalizedPosition = pos;
            }
        }

        void Update()
        {
            // Nothing animates while the user drags, or after arrival until a new target clears
            // scrollCompleted.
            if (dragging || scrollCompleted) return;

            // Each frame moves a fixed fraction of the remaining distance, e.g. 10 × 0.016 s =
            // 0.16 at 60 fps, so the approach slows near the target.
            ScrollNormalizedPosition = Mathf.Lerp(ScrollNormalizedPosition, TargetPosition, scrollSpeed * Time.deltaTime);
            if (Mathf.Abs(ScrollNormalizedPosition - TargetPosition) < 0.01f)
            {
                // Snaps exactly onto the page without a second OnScrollStart. SetPage clears
                // scrollCompleted, so the flag must be set after this call.
                SetPage(TargetPage, false);
                scrollCompleted = true;
                if (OnScrollCompleted != null) OnScrollCompleted(TargetPage);
            }
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            base.OnBeginDrag(eventData);
            dragging = true;
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);
            UpdateTargetPage();
            dragging = false;
        }

        private void UpdateTargetPage()
        {
            // Measures the offset from the target page in pages. With 5 pages, position 0.3 and
            // target 1, delta = 0.3 / 0.25 − 1 = 0.2, which meets the default weight of 0.1 and
            // moves to page 2. A delta of 0.05 stays on page 1.
            float delta = ScrollNormalizedPosition / PerPage - TargetPage;
            if (delta >= scrollWeight)
                TargetPage = Mathf.Min(PageCount - 1, TargetPage + 1);
            else if (delta <= -scrollWeight)
                TargetPage = Mathf.Max(0, TargetPage - 1);

            scrollCompleted = false;
            // This fires even when the target did not change, and the cleared flag restarts the
            // ease back to the current page.
            if (OnScrollStart != null) OnScrollStart(TargetPage);
        }

        public void SetPage(int page)
        {
            SetPage(page, true);
        }

        private void SetPage(int page, bool sendEvent)
        {
            ScrollTo(page, sendEvent);
            // Places the content at once. scrollCompleted stays false, so the next Update finds it
            // within 0.01 and reports completion.
            ScrollNormalizedPosition = TargetPosition;
        }

        public void ScrollTo(int page)
        {
            ScrollTo(page, true);
        }

        private void ScrollTo(int page, bool sendEvent)
        {
            TargetPage = page;
            scrollCompleted = false;
            if (sendEvent)
            {
                if (OnScrollStart != null) OnScrollStart(page);
            }
        }
    }
}
