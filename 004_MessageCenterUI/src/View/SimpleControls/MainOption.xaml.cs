/*
 * Drives a selectable tab-like option that shows a text label, a new-message dot and a selected
 * style. A click sets OptSelected and then raises OptSelectedEvent with the control as sender.
 * Selecting runs OptSelectedChanged, which clears HasNewMessage and hides the dot, so the
 * HasNewMessage and OptSelected callbacks work on the same dot. The dot's show and hide animations
 * come from the NewMessageShow and NewMessageHide storyboards in the control's resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MessageCenterUI.View.SimpleControls
{
    /// <summary>
    /// MainOption.xaml 的交互逻辑
    /// </summary>
    public partial class MainOption : UserControl
    {
        //选中事件
        public delegate void OptSelectedEventHandler(object sender);
        /// <summary>
        /// Raised after every left-button press, even when the option was already selected; the
        /// change callback does not re-run in that case.
        /// </summary>
        public event OptSelectedEventHandler OptSelectedEvent;

        #region DependencyProperty

        public bool HasNewMessage
        {
            get { return (bool)GetValue(HasNewMessageProperty); }
            set { SetValue(HasNewMessageProperty, value); }
        }
        public static readonly DependencyProperty HasNewMessageProperty =
           DependencyProperty.Register("HasNewMessage", typeof(bool), typeof(MainOption),
               new PropertyMetadata(false, HasNewMessageChangedCallback));
        /// <summary>
        /// WPF calls this only when the stored value really changes, so setting the same value
        /// twice starts no animation.
        /// </summary>
        private static void HasNewMessageChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MainOption).HasNewMessageChanged((bool)e.NewValue);
        }
        /// <summary>
        /// The dot is made visible before NewMessageShow starts so the animation is seen; hiding
        /// leaves Visibility unchanged and relies on NewMessageHide alone.
        /// </summary>
        private void HasNewMessageChanged(bool has_new_message)
        {
            if (has_new_message)
            {
                pathNewMessage.Visibility = Visibility.Visible;
                (this.Resources["NewMessageShow"] as Storyboard).Begin();
            }
            else
            {
                (this.Resources["NewMessageHide"] as Storyboard).Begin();
            }
        }

        public string OptContentStr
        {
            get { return (string)GetValue(OptContentStrProperty); }
            set { SetValue(OptContentStrProperty, value); }
        }
        public static readonly DependencyProperty OptContentStrProperty =
           DependencyProperty.Register("OptContentStr", typeof(string), typeof(MainOption),
               new PropertyMetadata("", OptContentStrChangedCallback));
        private static void OptContentStrChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MainOption).OptContentStrChanged((string)e.NewValue);
        }
        /// <summary>
        /// Copies the value into the label because the label is set in code rather than bound.
        /// </summary>
        private void OptContentStrChanged(string content)
        {
            this.txtContent.Text = content;
        }

        public Color NormalBKColor
        {
            get { return (Color)GetValue(NormalBKColorProperty); }
            set { SetValue(NormalBKColorProperty, value); }
        }
        public Color HoverBKColor
        {
            get { return (Color)GetValue(HoverBKColorProperty); }
            set { SetValue(HoverBKColorProperty, value); }
        }
        public Color PressBKColor
        {
            get { return (Color)GetValue(PressBKColorProperty); }
            set { SetValue(PressBKColorProperty, value); }
        }
        public Color SelectedBKColor
        {
            get { return (Color)GetValue(SelectedBKColorProperty); }
            set { SetValue(SelectedBKColorProperty, value); }
        }
        /// <summary>
        /// Defaults are white at alpha 0, 0x10, 0x33 and 0x33, so the normal background is fully
        /// transparent and press and selected share the same tint; no change callback reacts to
        /// these colors in this file.
        /// </summary>
        public static readonly DependencyProperty NormalBKColorProperty =
           DependencyProperty.Register("NormalBKColor", typeof(Color), typeof(MainOption), new PropertyMetadata(Color.FromArgb(0, 0xFF, 0xFF, 0xFF)));
        public static readonly DependencyProperty HoverBKColorProperty =
          DependencyProperty.Register("HoverBKColor", typeof(Color), typeof(MainOption), new PropertyMetadata(Color.FromArgb(0x10, 0xFF, 0xFF, 0xFF)));
        public static readonly DependencyProperty PressBKColorProperty =
          DependencyProperty.Register("PressBKColor", typeof(Color), typeof(MainOption), new PropertyMetadata(Color.FromArgb(0x33, 0xFF, 0xFF, 0xFF)));
        public static readonly DependencyProperty SelectedBKColorProperty =
          DependencyProperty.Register("SelectedBKColor", typeof(Color), typeof(MainOption), new PropertyMetadata(Color.FromArgb(0x33, 0xFF, 0xFF, 0xFF)));

        public bool OptSelected
        {
            get { return (bool)GetValue(OptSelectedProperty); }
            set { SetValue(OptSelectedProperty, value); }
        }
        public static readonly DependencyProperty OptSelectedProperty =
           DependencyProperty.Register("OptSelected", typeof(bool), typeof(MainOption),
               new PropertyMetadata(false, OptSelectedChangedCallback));
        private static void OptSelectedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as MainOption).OptSelectedChanged((bool)e.NewValue);
        }
        /// <summary>
        /// Deselecting leaves the dot hidden and HasNewMessage false; only a later HasNewMessage
        /// change shows it again.
        /// </summary>
        private void OptSelectedChanged(bool is_selected)
        {
            if (is_selected)
            {
                // Clearing this first runs HasNewMessageChanged(false), which starts
                // NewMessageHide; the next lines then apply the selected look.
                HasNewMessage = false;
                txtContent.FontWeight = FontWeights.Bold;
                // A one-pixel bottom border serves as the underline of the selected option.
                optionBorder.BorderThickness = new Thickness(0, 0, 0, 1);
                txtContent.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x0A, 0x59, 0xF7));
                // Hidden keeps the dot's layout space, so the label does not shift when the dot
                // goes away.
                pathNewMessage.Visibility = Visibility.Hidden;
            }
            else
            {
                // Deselecting restores normal weight, no border and the dark gray text.
                txtContent.FontWeight = FontWeights.Normal;
                optionBorder.BorderThickness = new Thickness(0);
                txtContent.Foreground = new SolidColorBrush(Color.FromArgb(0xFF, 0x33, 0x33, 0x33));
            }
        }
        #endregion

        public MainOption()
        {
            this.InitializeComponent();
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Set before the event is raised so handlers already see this option as selected.
            OptSelected = true;
            if (OptSelectedEvent != null)
            {
                OptSelectedEvent.Invoke(this);
            }
        }
    }
}
