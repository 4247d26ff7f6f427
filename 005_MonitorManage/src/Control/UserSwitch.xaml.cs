/*
 * A slide switch drawn from six images, one for each pairing of the on/off state with a normal,
 * hover or press look. IsChecked holds the state; its change callback raises Open or Close and
 * shows the normal image of the new state. The mouse and touch overrides only swap between the
 * look images of the current state. A left-button release toggles IsChecked and then replaces the
 * normal image with the hover image, since the pointer is still over the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MonitorManage.Control
{
    /// <summary>
    /// 自定义滑动开关控件
    /// </summary>
    public partial class UserSwitch : UserControl
    {
        /// <summary>
        /// Off-state images, used by every handler whenever IsChecked is false.
        /// </summary>
        private static readonly string uriSwitchOffNormal = @"..\Images\btn_switchoff_normal.png";
        private static readonly string uriSwitchOffHover = @"..\Images\btn_switchoff_hover.png";
        private static readonly string uriSwitchOffPress = @"..\Images\btn_switchoff_press.png";

        /// <summary>
        /// On-state images, used whenever IsChecked is true.
        /// </summary>
        private static readonly string uriSwitchOnNormal = @"..\Images\btn_switchon_normal.png";
        private static readonly string uriSwitchOnHover = @"..\Images\btn_switchon_hover.png";
        private static readonly string uriSwitchOnPress = @"..\Images\btn_switchon_press.png";

        //是否滑动
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked",
           typeof(bool), typeof(UserSwitch), new PropertyMetadata(false, OnIsCheckedChanged));
        /// <summary>
        /// Default false with no callback on the default. imgSwitch shows the XAML's off image until IsChecked
        /// first changes.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        /// <summary>
        /// Open is raised when IsChecked becomes true and Close when it becomes false, from the
        /// change callback, so programmatic changes raise them as well as clicks.
        /// </summary>
        public event RoutedEventHandler Open;

        public event RoutedEventHandler Close;

        public UserSwitch()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static callback required by PropertyMetadata; it forwards to the instance method on the
        /// switch whose property changed.
        /// </summary>
        private static void OnIsCheckedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var d = obj as UserSwitch;
            d.OnIsCheckedChanged(args);
        }

        private void OnIsCheckedChanged(DependencyPropertyChangedEventArgs args)
        {
            // The event is raised before the image changes, so handlers already see the new
            // IsChecked value but the old picture.
            if (IsChecked == true)
            {//开
                if (Open != null)
                {
                    Open(this, new RoutedEventArgs());
                }

                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOnNormal, UriKind.Relative));
            }
            else if (IsChecked == false)
            {//关
                if (Close != null)
                {
                    Close(this, new RoutedEventArgs());
                }

                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOffNormal, UriKind.Relative));
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if(IsChecked == true)
            {//开
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOnHover , UriKind.Relative));
            }
            else if (IsChecked == false)
            {//关
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOffHover, UriKind.Relative));
            }

            base.OnMouseEnter(e);
        }

        /// <summary>
        /// Leaving returns to the normal look of the current state, undoing any hover or press
        /// image.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            if (IsChecked == true)
            {//开
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOnNormal, UriKind.Relative));
            }
            else if (IsChecked == false)
            {//关
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOffNormal, UriKind.Relative));
            }

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// The press image stays until the release toggles the state or the pointer leaves.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (IsChecked == true)
            {//开
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOnPress, UriKind.Relative));
            }
            else if (IsChecked == false)
            {//关
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOffPress, UriKind.Relative));
            }
            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Touch follows the mouse pattern: down shows the press image, up and leave show the
        /// normal image, and enter shows the hover image; none of the touch overrides changes
        /// IsChecked.
        /// </summary>
        protected override void OnTouchDown(TouchEventArgs e)
        {
            if (IsChecked == true)
            {//开
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOnPress, UriKind.Relative));
            }
            else if (IsChecked == false)
            {//关
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOffPress, UriKind.Relative));
            }

            base.OnTouchDown(e);
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            if (IsChecked == true)
            {//开
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOnNormal, UriKind.Relative));
            }
            else if (IsChecked == false)
            {//关
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOffNormal, UriKind.Relative));
            }

            base.OnTouchUp(e);
        }

        protected override void OnTouchEnter(TouchEventArgs e)
        {
            if (IsChecked == true)
            {//开
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOnHover, UriKind.Relative));
            }
            else if (IsChecked == false)
            {//关
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOffHover, UriKind.Relative));
            }

            base.OnTouchEnter(e);
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            if (IsChecked == true)
            {//开
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOnNormal, UriKind.Relative));
            }
            else if (IsChecked == false)
            {//关
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOffNormal, UriKind.Relative));
            }

            base.OnTouchLeave(e);
        }


        /// <summary>
        /// Handled is set so that ancestor handlers not registered for handled events ignore this
        /// click.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs args)
        {
            args.Handled = true;
            IsChecked = !IsChecked;

            // Example: while off, a press shows btn_switchoff_press; the release sets IsChecked
            // true, the callback raises Open and shows btn_switchon_normal, and this branch then
            // replaces it with btn_switchon_hover.
            if (IsChecked == true)
            {//开
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOnHover, UriKind.Relative));
            }
            else if (IsChecked == false)
            {//关
                imgSwitch.Source = new BitmapImage(new Uri(uriSwitchOffHover, UriKind.Relative));
            }

            base.OnMouseLeftButtonUp(args);
        }
    }
}
