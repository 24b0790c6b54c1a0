/*
 * A card-like toggle control that flips an inner check box when its button is clicked, recolors
 * its frame and background to match, and then raises a bubbling routed Click event. Title and
 * SubTitle are dependency properties whose change callbacks copy the values into two labels.
 * IsChecked reads and writes the check box directly and recolors on every set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace InsMan.Ctrl
{
    public partial class SwitchButton : UserControl
    {
        public SwitchButton()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string SubTitle
        {
            get { return (string)GetValue(SubTitleProperty); }
            set { SetValue(SubTitleProperty, value); }
        }

        public bool IsChecked
        {
            // An indeterminate (null) check box state reads as false.
            get { return checkBox.IsChecked.HasValue ? checkBox.IsChecked.Value : false; }
            set { checkBox.IsChecked = value; ChangeColor(); }
        }

        /// <summary>
        /// WPF does not invoke this callback for the registered default value, so the label keeps
        /// its XAML content until Title is actually set.
        /// </summary>
        private static void OnTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = obj as SwitchButton;
            if (ctrl != null)
            {
                ctrl.label_Title.Content = ctrl.Title;
            }
        }

        private static void OnSubTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = obj as SwitchButton;
            if (ctrl != null)
            {
                ctrl.label_SubTitle.Content = ctrl.SubTitle;
            }
        }

        /// <summary>
        /// Builds new brushes on each call and picks the checked or unchecked pair from the check
        /// box state.
        /// </summary>
        private void ChangeColor()
        {
            SolidColorBrush checkedBdBrush = new SolidColorBrush { Color = Color.FromRgb(159, 38, 60) };
            SolidColorBrush unCheckedBdBrush = new SolidColorBrush { Color = Color.FromRgb(203, 203, 203) };
            SolidColorBrush checkedBgBrush = new SolidColorBrush { Color = Color.FromRgb(253, 243, 243) };
            SolidColorBrush unCheckedBgBrush = new SolidColorBrush { Color = Colors.White };
            gridArea.Background = checkBox.IsChecked.Value ? checkedBgBrush : unCheckedBgBrush;
            frame.BorderBrush = checkBox.IsChecked.Value ? checkedBdBrush : unCheckedBdBrush;
        }

        /// <summary>
        /// The steps run as toggle, recolor, then raise Click, so handlers already see the new
        /// IsChecked value and colors.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            checkBox.IsChecked = !checkBox.IsChecked;
            ChangeColor();
            RaiseClickEvent();
        }


        /// <summary>
        /// デリゲート宣言
        /// </summary>
        public event RoutedEventHandler Click
        {
            // The CLR event only wraps AddHandler and RemoveHandler on ClickEvent, so XAML and
            // code subscriptions share the same routed event.
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// クリックイベント発行メソッド
        /// </summary>
        private void RaiseClickEvent()
        {
            var args = new RoutedEventArgs(ClickEvent);
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Both properties default to an empty string and route changes to the static callbacks
        /// above.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SwitchButton), new FrameworkPropertyMetadata("", OnTitleChanged));
        public static readonly DependencyProperty SubTitleProperty = DependencyProperty.Register("SubTitle", typeof(string), typeof(SwitchButton), new FrameworkPropertyMetadata("", OnSubTitleChanged));
        /// <summary>
        /// Bubble routing lets parent elements also handle Click coming from this control.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",                    // ルーティングイベント名
            RoutingStrategy.Bubble,       // ルーティング方向
            typeof(RoutedEventHandler),    // イベントハンドラーの型
            typeof(SwitchButton)            // このイベント属性を所有する型
        );

    }
}
