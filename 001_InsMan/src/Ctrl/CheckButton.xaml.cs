/*
 * Shows one product as a toggle tile with a logo, a title and an optional subtitle. Setting
 * Product looks up the title and logo. The title change then fills the name label through its own
 * callback. When the control is disabled, the logo is drawn in grey. Each click flips IsChecked
 * and then raises a bubbling Click routed event for parent elements.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NinoLib = InsMan.Cmn.NinoLib;

#pragma warning disable S1121
namespace InsMan.Ctrl
{
    /// <summary>
    /// CheckButton.xaml の相互作用ロジック
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("コード スタイル", "IDE1006:命名スタイル", Justification = "<保留中>")]
    public partial class CheckButton : UserControl
    {
        //プロダクトの種類、名称、サブタイトルなどを で画像が設定されると　UserControlLoad実装したいけど Hydraとか特殊な対応をしなければならないのでSetter固定化のアスキーコードで対応
        // Dependency Property
        #pragma warning disable S2743
        public static readonly DependencyProperty ImagePathProperty = DependencyProperty.Register("Product", typeof(ProductShape), typeof(CheckButton), new FrameworkPropertyMetadata(ProductShape.Non, OnImageChanged));

        // Image Path の Getter/Setter
        public ProductShape Product
        {
            get { return (ProductShape)GetValue(ImagePathProperty); }
            set { SetValue(ImagePathProperty, value); }
        }

        /// <summary>
        /// The change callback only runs when the value actually differs, so the label is refreshed
        /// only when Title changes.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CheckButton), new FrameworkPropertyMetadata(""
                                                                                                                                                        , new PropertyChangedCallback(OnTitleChanged)));
        // Title の Getter/Setter
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        static void OnTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is CheckButton owner)
            {
                owner.productName.Content = owner.Title;
            }
        }

        public static readonly DependencyProperty SubTitleProperty = DependencyProperty.Register("SubTitle", typeof(string), typeof(CheckButton), new FrameworkPropertyMetadata(""
                                                                                                                                                                 , new PropertyChangedCallback(OnSubTitleChanged)));
        // SubTitle の Getter/Setter
        public string SubTitle
        {
            get { return (string)GetValue(SubTitleProperty); }
            set { SetValue(SubTitleProperty, value); }
        }
        static void OnSubTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is CheckButton owner)
            {
                owner.subTitleText.Content = owner.SubTitle;
                // A null or empty subtitle collapses the label to zero height so the tile takes no
                // space for it; any other text gets a fixed height of 26.
                owner.subTitleText.Height = string.IsNullOrEmpty(owner.SubTitle) ? 0 : 26;
            }
        }
        #pragma warning restore S2743

        private LabelData nameLabel = new LabelData();


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CheckButton()
        {
            InitializeComponent();

            IsEnabledChanged += (Image_IsEnabledChanged);
        }

        //画像変更
        private static void OnImageChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            if (obj is CheckButton owner)
            {
                // Setting Title here triggers OnTitleChanged, which copies the product name into
                // the label, so one Product change updates both the image and the text.
                owner.Title = Cmn.Config.GetProductName(owner.Product);     //製品タイトルをセット

                // The enabled state at the moment Product changes decides which form of the logo
                // is shown; later enable or disable changes are handled by Image_IsEnabledChanged.
                if (owner.IsEnabled)
                {
                    owner.iconImage.Source = Cmn.Install.GetLogoImage(owner.Product);        //画像変更
                }
                else
                {
                    BitmapImage src = Cmn.Install.GetLogoImage(owner.Product);
                    // Gray32Float has no alpha channel, so the grey copy alone would lose the
                    // logo's transparent areas.
                    FormatConvertedBitmap bitmap = new FormatConvertedBitmap(src, PixelFormats.Gray32Float, null, 0);
                    if (bitmap.CanFreeze && !bitmap.IsFrozen)
                    {
                        // Frozen bitmaps cannot be changed afterward and can be shared and
                        // rendered more cheaply.
                        bitmap.Freeze();
                    }
                    owner.iconImage.Source = bitmap;

                    // The original coloured image is used as the opacity mask so that its
                    // transparency is reapplied to the grey copy.
                    ImageBrush myBrush = new ImageBrush(src);
                    owner.iconImage.OpacityMask = myBrush;
                }
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The state is flipped before the event is raised, so Click handlers read the new
            // value of IsChecked.
            IsChecked = !IsChecked;
            RaiseClickEvent();          //親ウィンドウに通知
        }

#pragma warning disable S2365
        /// <summary>
        /// Handlers are stored through the routed event system, so listeners on ancestors also
        /// receive Click as it bubbles up.
        /// </summary>
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }
#pragma warning restore S2365

#pragma warning disable S2743
        //依存関係プロパティはカテゴリー外
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CheckButton));
#pragma warning restore S2743
#pragma warning disable S2698
        private void RaiseClickEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(ClickEvent);
            RaiseEvent(args);
        }
#pragma warning restore S2698

#pragma warning disable S2743
        /// <summary>
        /// This property has no change callback, so the code in this class does nothing when
        /// IsChecked is set directly; only Button_Click changes it and raises Click.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(CheckButton), new PropertyMetadata(false));
#pragma warning restore S2743
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// This handler is registered in the constructor for every instance. It rebuilds the logo
        /// in the same way as OnImageChanged, so enabling or disabling the tile switches between
        /// the coloured logo and the grey one.
        /// </summary>
        private static void Image_IsEnabledChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            CheckButton cb = sender as CheckButton;

            if (cb.IsEnabled)
            {
                cb.iconImage.Source = Cmn.Install.GetLogoImage(cb.Product);        //画像変更
            }
            else
            {
                BitmapImage src = Cmn.Install.GetLogoImage(cb.Product);
                FormatConvertedBitmap bitmap = new FormatConvertedBitmap(src, PixelFormats.Gray32Float, null, 0);
                if (bitmap.CanFreeze && !bitmap.IsFrozen)
                {
                    bitmap.Freeze();
                }
                cb.iconImage.Source = bitmap;

                ImageBrush myBrush = new ImageBrush(src);
                cb.iconImage.OpacityMask = myBrush;
            }
        }
    }
}
#pragma warning restore S1121
