/*
 * Image button that repaints the rectangle rectBK with a different bitmap for the normal, hover,
 * pressed and disabled states. The paths are string dependency properties; only NormalImagePath
 * and DisableTag have change callbacks, so the other paths are read only when a mouse event or a
 * DisableTag change needs them. While DisableTag is true the control is not hit-testable, and
 * every mouse handler leaves the disabled image in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MessageCenterUI.View.SimpleControls
{
    /// <summary>
    /// ToolsButton.xaml 的交互逻辑
    /// </summary>
    public partial class ToolsButton : UserControl
    {
        public ToolsButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Like the other image paths, this is appended to the pack URI prefix in
        /// ChangeRectBKImage.
        /// </summary>
        public string PressImagePath
        {
            get { return (string)GetValue(PressImagePathProperty); }
            set { SetValue(PressImagePathProperty, value); }
        }
        public static readonly DependencyProperty PressImagePathProperty =
            DependencyProperty.Register("PressImagePath", typeof(string), typeof(ToolsButton),
                new PropertyMetadata(""));

        public string HoverImagePath
        {
            get { return (string)GetValue(HoverImagePathProperty); }
            set { SetValue(HoverImagePathProperty, value); }
        }
        public static readonly DependencyProperty HoverImagePathProperty =
            DependencyProperty.Register("HoverImagePath", typeof(string), typeof(ToolsButton),
                new PropertyMetadata(""));

        public string NormalImagePath
        {
            get { return (string)GetValue(NormalImagePathProperty); }
            set { SetValue(NormalImagePathProperty, value); }
        }
        public static readonly DependencyProperty NormalImagePathProperty =
            DependencyProperty.Register("NormalImagePath", typeof(string), typeof(ToolsButton),
                new PropertyMetadata("", new PropertyChangedCallback(OnNormalImagePathChangedCallback)));
        private static void OnNormalImagePathChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ToolsButton).OnNormalImagePathChanged((string)e.NewValue);
        }

        public string DisableImagePath
        {
            get { return (string)GetValue(DisableImagePathProperty); }
            set { SetValue(DisableImagePathProperty, value); }
        }
        public static readonly DependencyProperty DisableImagePathProperty =
            DependencyProperty.Register("DisableImagePath", typeof(string), typeof(ToolsButton),
                new PropertyMetadata(""));

        public bool DisableTag
        {
            get { return (bool)GetValue(DisableTagProperty); }
            set { SetValue(DisableTagProperty, value); }
        }
        public static readonly DependencyProperty DisableTagProperty =
            DependencyProperty.Register("DisableTag", typeof(bool), typeof(ToolsButton),
                new PropertyMetadata(false, new PropertyChangedCallback(OnDisableTagChangedCallback)));
        private static void OnDisableTagChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ToolsButton).OnDisableTagChanged((bool)e.NewValue);
        }

        /// <summary>
        /// A new normal image is painted at once unless the button is disabled; on re-enabling,
        /// OnDisableTagChanged paints whatever NormalImagePath holds then.
        /// </summary>
        private void OnNormalImagePathChanged(string path)
        {
            if (!DisableTag)
            {
                ChangeRectBKImage(path);
            }
        }

        private void OnDisableTagChanged(bool disable)
        {
            // Reads the property rather than the parameter; inside the callback both hold the new
            // value.
            if (DisableTag)
            {
                // With hit testing off, the rectangle's mouse handlers receive no events until
                // DisableTag is cleared.
                this.IsHitTestVisible = false;
                ChangeRectBKImage(DisableImagePath);
            }
            else
            {
                this.IsHitTestVisible = true;
                ChangeRectBKImage(NormalImagePath);
            }
        }

        private void ChangeRectBKImage(string path)
        {
            this.rectBK.Fill = new ImageBrush
            {
                ImageSource = new BitmapImage(new Uri("pack://application:,,," + path))
            };
        }

        /// <summary>
        /// Hover and leave switch between the hover and normal images only while enabled.
        /// </summary>
        public void rectBK_MouseEnter(object sender, MouseEventArgs e)
        {
            if (!DisableTag)
            {
                ChangeRectBKImage(HoverImagePath);
            }
        }

        public void rectBK_MouseLeave(object sender, MouseEventArgs e)
        {
            if (!DisableTag)
            {
                ChangeRectBKImage(NormalImagePath);
            }
        }

        /// <summary>
        /// Pressing shows the pressed image; releasing returns to the hover image, since the
        /// pointer is still over the rectangle.
        /// </summary>
        public void rectBK_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!DisableTag)
            {
                ChangeRectBKImage(PressImagePath);
            }
        }

        public void rectBK_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!DisableTag)
            {
                ChangeRectBKImage(HoverImagePath);
            }
        }
    }
}
