/*
 * A TreeView of CheckTreeSource items with a checkbox on each item. It keeps parent and child
 * check states consistent after a click. A checkbox click updates the clicked item's children and
 * its ancestors, then recomputes every branch from the leaves upward. Mouse enter and leave on an
 * item are reported through two public events, which other views can use, for example to show
 * details of the hovered item.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;
using NinoLib = InsMan.Cmn.NinoLib;

#pragma warning disable S100, S4136, S1871, S907, S139, S125, S3459, S1656  
namespace InsMan.Ctrl
{
    /// <summary>
    /// CheckTreeView.xaml の相互作用ロジック
    /// </summary>
    public partial class CheckTreeView : TreeView
    {
        #region 公開デリゲート型

        /// <param name="source">マウスポインタが入った項目</param>
        public delegate void ItemMouseEnterHandler(CheckTreeSource source);

        /// <summary>
        /// Has no parameter, because leaving an item reports no source.
        /// </summary>
        public delegate void ItemMouseLeaveHandler();
        #endregion


        #region 公開イベント（デリゲート型フィールド）

        /// <summary>
        /// TreeViewItemにマウスポインタが入ったときのイベント。
        /// </summary>
        public event ItemMouseEnterHandler OnItemMouseEnter = (CheckTreeSource a) => { };


        /// <summary>
        /// TreeViewItemからマウスポインタが出たときのイベント。
        /// </summary>
        public event ItemMouseLeaveHandler OnItemMouseLeave = () => { };
        #endregion


        /// <summary>
        /// 初期化処理
        /// </summary>
        public CheckTreeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 親の状態を更新する
        /// </summary>
        /// <param name="item"></param>
        private void UpdateParentCheckBox(ref CheckTreeSource item)
        {
            // Items with null Children are leaves and are not changed. For branches, all children
            // are processed before UpdateTreeRootStatus, so each parent is computed from children
            // that are already up to date.
            if (item.Children != null)
            {
                for (int j = 0; j < item.Children.Count(); j++)
                {
                    CheckTreeSource child = item.Children[j];
                    this.UpdateParentCheckBox(ref child);
                }
                item.UpdateTreeRootStatus();
            }
        }

        #region 公開メソッド

        /// <summary>
        /// 親の状態を更新する
        /// </summary>
        public void UpdateParentItemStatus()
        {
            // The explicit cast requires ItemsSource to be an
            // ObservableCollection<CheckTreeSource> or null; any other collection type throws
            // here.
            ObservableCollection<CheckTreeSource> sources = (ObservableCollection<CheckTreeSource>)this.ItemsSource;
            if (sources == null)
            {
                return;
            }
            for (int i = 0; i < sources.Count(); i++)
            {
                CheckTreeSource item = sources[i];
                this.UpdateParentCheckBox(ref item);
            }
        }

        #endregion

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            CheckTreeSource source = (CheckTreeSource)cb.DataContext;

            // The order matters. First the new state is pushed down to the children, then the path
            // up to the root is adjusted, and finally the whole tree is recomputed from its
            // leaves.
            source.UpdateChildStatus();
            source.UpdateParentStatus();
            UpdateParentItemStatus();
        }

        private void SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            CheckTreeSource newItem = e.NewValue as CheckTreeSource;
            if (newItem != null)
            {
                // Clears the selection flag on the newly selected data item, so the checkbox, not
                // item selection, is the only thing that carries state.
                newItem.IsSelected = false;
            }
        }

        /// <summary>
        /// TreeViewItemにマウスポインタが入ったときのイベント。
        /// </summary>
        private void TreeViewItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // OriginalSource is used, not sender, and only events raised by a TreeViewItem bound
            // to a CheckTreeSource are passed on.
            TreeViewItem item = e.OriginalSource as TreeViewItem;
            if (item == null)
            {
                return;
            }
            CheckTreeSource source = item.DataContext as CheckTreeSource;

            if (source == null)
            {
                return;
            }

            OnItemMouseEnter(source);
        }

        /// <summary>
        /// TreeViewItemからマウスポインタが出たときのイベント。
        /// </summary>
        private void TreeViewItem_MouseLeave(object sender, MouseEventArgs e)
        {
            OnItemMouseLeave();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            CheckTreeSource source = (CheckTreeSource)cb.DataContext;
            if (source == null)
            {
                return;
            }

            // Recomputes an unchecked branch from all of its descendants. Each descendant that is
            // checked or indeterminate (null) counts toward sum. With no children, sum is 0 and
            // the item becomes false.
            if (source.Children != null)
            {
                System.Collections.Generic.List<CheckTreeSource> items = new System.Collections.Generic.List<CheckTreeSource>();
                for (int i = 0; i < source.Children.Count(); i++)
                {
                    CheckTreeSource cts = source.Children[i];
                    CheckTreeSource.GetAllChildItem(out System.Collections.Generic.List<CheckTreeSource> lists, cts);
                    items.AddRange(lists);
                }
                int sum = items.Count((i) => i.IsChecked.GetValueOrDefault() == true || (i.IsChecked == null));
                if (sum == 0)
                {
                    source.IsChecked = false;
                }
                else
                {
                    // Example: with 3 descendants and 1 counted, 1 != 3 sets true. With all 3
                    // counted, sum equals the count and the result is false.
                    source.IsChecked = sum != items.Count();
                }
            }
        }
    }
}
#pragma warning restore S100, S4136, S1871, S907, S139, S125, S3459, S1656
