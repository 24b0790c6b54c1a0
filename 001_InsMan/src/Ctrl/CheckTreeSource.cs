/*
 * View-model items for a tri-state check tree. Each item raises PropertyChanged for IsChecked and
 * IsSelected so that bindings update. UpdateChildStatus pushes an item's state down to all of its
 * descendants, and UpdateParentStatus recomputes each ancestor from its children. Calling the
 * first and then the second after a change keeps the whole tree consistent.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace InsMan.Ctrl
{
    /// <summary>
    /// CheckTreeViewの項目。チェック状態は子から親へ、親から子へ伝える(子の一部だけならnull)
    /// </summary>
    public class CheckTreeSource : INotifyPropertyChanged
    {
        /// <summary>
        /// true is checked and false is unchecked; null means only some of the children are
        /// checked.
        /// </summary>
        private bool? isChecked = false;
        private bool isSelected;

        public event PropertyChangedEventHandler? PropertyChanged;

        public CheckTreeSource? Parent { get; set; }
        public ObservableCollection<CheckTreeSource>? Children { get; set; }

        public bool? IsChecked
        {
            get => isChecked;
            // Setting the value raises PropertyChanged even when it does not change, and it does
            // not update parents or children by itself.
            set { isChecked = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked))); }
        }

        public bool IsSelected
        {
            get => isSelected;
            set { isSelected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected))); }
        }

        /// <summary>
        /// 子の状態からこの項目の状態を決める
        /// </summary>
        public void UpdateTreeRootStatus()
        {
            if (Children == null || Children.Count == 0) return;
            // For example, children with true and false give null, and children that are all true
            // give true. An item without children keeps its own value.
            if (Children.All(c => c.IsChecked == true)) IsChecked = true;
            else if (Children.All(c => c.IsChecked == false)) IsChecked = false;
            else IsChecked = null;
        }

        /// <summary>
        /// この項目の状態を子孫すべてに伝える
        /// </summary>
        public void UpdateChildStatus()
        {
            // A null state is not pushed down, so children keep their own mixed values. The
            // recursion goes through every level below.
            if (IsChecked == null || Children == null) return;
            foreach (var child in Children)
            {
                child.IsChecked = IsChecked;
                child.UpdateChildStatus();
            }
        }

        /// <summary>
        /// 祖先の状態を子から決め直す
        /// </summary>
        public void UpdateParentStatus()
        {
            // Goes up one level at a time, so each parent sees the state just recomputed for the
            // level below it before the next parent is computed.
            for (var parent = Parent; parent != null; parent = parent.Parent) parent.UpdateTreeRootStatus();
        }

        /// <summary>
        /// itemとその子孫すべて
        /// </summary>
        public static void GetAllChildItem(out List<CheckTreeSource> items, CheckTreeSource item)
        {
            // Pre-order: the item comes first, then each child's whole subtree in order.
            items = new List<CheckTreeSource> { item };
            foreach (var child in item.Children ?? Enumerable.Empty<CheckTreeSource>())
            {
                GetAllChildItem(out var childItems, child);
                items.AddRange(childItems);
            }
        }
    }
}
