/*
 * A two-state on/off toggle: each left-button release flips the IsChecked dependency property. The
 * property's change callback then raises Open or Close, points the label at the matching string
 * resource and swaps the switch image. Code that sets IsChecked directly goes through the same
 * callback, so bound or programmatic changes raise the events too.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MonitorManage.Control
{
    /// <summary>
    /// UserOnOff.xaml 的交互逻辑
    /// </summary>
    public partial class UserOnOff : UserControl
    {
        /// <summary>
        /// The callback runs only when the stored value actually changes, so the default false
        /// raises no Close and leaves the label and image as the XAML set them.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked",
            typeof(bool), typeof(UserOnOff), new PropertyMetadata(false, OnIsCheckedChanged));
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public event RoutedEventHandler Open;

        public event RoutedEventHandler Close;

        public UserOnOff()
        {
            InitializeComponent();
        }


        private static void OnIsCheckedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var d = obj as UserOnOff;
            d.OnIsCheckedChanged(args);
        }

        private void OnIsCheckedChanged(DependencyPropertyChangedEventArgs args)
        {
            if (IsChecked == true)
            {
                if (Open != null)
                {
                    Open(this, new RoutedEventArgs());
                }
                // A resource reference, so the label follows a later dictionary swap made by
                // ChangeLanguage.
                lblName.SetResourceReference(ContentControl.ContentProperty, "Open");
                imgBg.Source = new BitmapImage(new Uri(@"/MonitorManage;component/Images/switch on.png", UriKind.Relative));
            }
            else if (IsChecked == false)
            {
                if (Close != null)
                {
                    Close(this, new RoutedEventArgs());
                }
                lblName.SetResourceReference(ContentControl.ContentProperty, "Close");
                imgBg.Source = new BitmapImage(new Uri(@"/MonitorManage;component/Images/switch off.png", UriKind.Relative));
            }

        }

        /// <summary>
        /// Handled is set first so that ancestor handlers not registered for handled events do not
        /// also react to this click; the toggle then goes through SetValue, which fires
        /// OnIsCheckedChanged.
        /// </summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs args)
        {
            args.Handled = true;
            IsChecked = !IsChecked;
            base.OnMouseLeftButtonUp(args);
        }
    }
}
