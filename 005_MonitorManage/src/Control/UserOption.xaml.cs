/*
 * A selectable option row: a left-button press and release on the content grid sets IsCheck to
 * true. The IsCheck callback then swaps between the selected and unselected radio images and
 * raises ItemChooseChangeEvent with the new value. A click never clears the option; only Reset or
 * outside code sets IsCheck back to false, which also raises the event with false. TxtContent is
 * copied into the description text block whenever it changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MonitorManage.Control
{
    /// <summary>
    /// UserOption.xaml 的交互逻辑
    /// </summary>
    public partial class UserOption : UserControl
    {
        #region 依赖属性 绑定 IsCheck
        public static readonly DependencyProperty IsCheckProperty = DependencyProperty.Register("IsCheck",
           typeof(bool), typeof(UserOption), new PropertyMetadata(false, OnIsCheckChanged));
        public bool IsCheck
        {
            get { return (bool)GetValue(IsCheckProperty); }
            set { SetValue(IsCheckProperty, value); }
        }
        #endregion
        #region 依赖属性 绑定 TxtContent
        public static readonly DependencyProperty TxtContentProperty = DependencyProperty.Register("TxtContent",
           typeof(string), typeof(UserOption), new PropertyMetadata(null, OnTxtContentChanged));
        public string TxtContent
        {
            get { return (string)GetValue(TxtContentProperty); }
            set { SetValue(TxtContentProperty, value); }
        }
        #endregion

        /// <summary>
        /// Raised on every IsCheck change in either direction, after the image has been updated,
        /// including the change made by Reset.
        /// </summary>
        public event ItemChooseChangeEventHandler ItemChooseChangeEvent;
        public delegate void ItemChooseChangeEventHandler(object sender, bool ischeck);

        /// <summary>
        /// Set by a press on the grid and cleared when the pointer leaves it, so a press that
        /// starts elsewhere and ends on the grid does not select the option.
        /// </summary>
        private bool isPressed = false;

        public UserOption()
        {
            InitializeComponent();
        }

        private static void OnTxtContentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var d = obj as UserOption;
            d.OnTxtContentArrived((string)args.NewValue);
        }

        private static void OnIsCheckChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var d = obj as UserOption;
            d.OnIsCheckArrived((bool)args.NewValue);
        }

        private void OnTxtContentArrived(string content)
        {
            txtDescription.Text = content;
        }

        private void OnIsCheckArrived(bool ischeck)
        {
            if (ischeck)
            {
                //btn_radio
                imgOption.Source = new BitmapImage(new Uri(@"..\Images\btn_radio.png", UriKind.Relative));
            }
            else
            {
                //btn_radio_unselect
                imgOption.Source = new BitmapImage(new Uri(@"..\Images\btn_radio_unselect.png", UriKind.Relative));
            }
            if (ItemChooseChangeEvent != null)
            {
                ItemChooseChangeEvent(this, ischeck);
            }
        }

        public void Reset()
        {
            IsCheck = false;
        }

        private void ContentGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isPressed = true;
        }

        private void ContentGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (isPressed == true)
            {
                // Setting true when IsCheck is already true is no change, so the callback and the
                // event do not fire again.
                IsCheck = true;
            }
        }

        private void ContentGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            isPressed = false;
        }



    }
}
