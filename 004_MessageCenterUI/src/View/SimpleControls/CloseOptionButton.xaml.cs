/*
 * A clickable text option whose label comes from the OptionContent dependency property, which the
 * change callback copies into txtContent. It can also report a width that fits that label.
 * Hovering tints the background and recolours the text, and leaving restores a transparent
 * background and dark text.
 */
using MessageCenterUI.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MessageCenterUI.View.SimpleControls
{
    /// <summary>
    /// CloseOptionButton.xaml 的交互逻辑
    /// </summary>
    public partial class CloseOptionButton : UserControl
    {
        public CloseOptionButton()
        {
            InitializeComponent();
        }

        public string OptionContent
        {
            get { return (string)GetValue(OptionContentProperty); }
            set { SetValue(OptionContentProperty, value); }
        }

        public static readonly DependencyProperty OptionContentProperty =
        DependencyProperty.Register("OptionContent", typeof(string), typeof(CloseOptionButton),
            new PropertyMetadata("content", OnOptionContentChangedCallback));

        private static void OnOptionContentChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CloseOptionButton).OnOptionContentChanged((string)e.NewValue);
        }

        private void OnOptionContentChanged(string option_content)
        {
            this.txtContent.Text = option_content;
        }

        /// <summary>
        /// Measures OptionContent with txtContent's text settings through UICommonTools and adds a
        /// fixed 20, so a label measured at 64 wide yields 84.
        /// </summary>
        public double GetOptionWidth()
        {
            FormattedText formatted_text = UICommonTools.GetNormalStringSize(this.OptionContent, this.txtContent, 9999);

            return formatted_text.Width + 20;
        }

        private void GridBK_MouseEnter(object sender, MouseEventArgs e)
        {
            // The background uses the same RGB as the hover text but with alpha 0x1a, giving a
            // faint tint behind fully opaque text.
            this.gridBK.Background = new SolidColorBrush(Color.FromArgb(0x1a, 0x4e, 0x7f, 0xee));
            this.txtContent.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 0x4e, 0x7f, 0xee));
        }

        private void GridBK_MouseLeave(object sender, MouseEventArgs e)
        {
            this.gridBK.Background = new SolidColorBrush(Colors.Transparent);
            this.txtContent.Foreground = new SolidColorBrush(Color.FromArgb(0xff, 0x33, 0x33, 0x33));
        }
    }
}
