/*
 * Drives an option button with a text label and a selected check mark, and measures how wide the
 * button needs to be. Changes to OptionContent copy the text into the label, and changes to
 * OptionSelected show or collapse the mark. For right-to-left languages the mark is kept
 * left-to-right and rotated. GetOptionWidth lets a container size each option to fit its label.
 */
using MessageCenterUI.Common;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MessageCenterUI.View.SimpleControls
{
    /// <summary>
    /// PerformanceOptionButton.xaml 的交互逻辑
    /// </summary>
    public partial class PerformanceOptionButton : UserControl
    {
        #region DependencyProperty

        public string OptionContent
        {
            get { return (string)GetValue(OptionContentProperty); }
            set { SetValue(OptionContentProperty, value); }
        }
        public static readonly DependencyProperty OptionContentProperty =
           DependencyProperty.Register("OptionContent", typeof(string), typeof(PerformanceOptionButton),
               new PropertyMetadata("content", OnOptionContentChangedCallback));
        private static void OnOptionContentChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PerformanceOptionButton).OnOptionContentChanged((string)e.NewValue);
        }

        
        public bool OptionSelected
        {
            get { return (bool)GetValue(OptionSelectedProperty); }
            set { SetValue(OptionSelectedProperty, value); }
        }
        public static readonly DependencyProperty OptionSelectedProperty =
           DependencyProperty.Register("OptionSelected", typeof(bool), typeof(PerformanceOptionButton),
               new PropertyMetadata(false, OnOptionSelectedChangedCallback));
        private static void OnOptionSelectedChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PerformanceOptionButton).OnOptionSelectedChanged((bool)e.NewValue);
        }

        #endregion

        public PerformanceOptionButton()
        {
            this.InitializeComponent();

            // Only the language's reading direction is used here; the culture is built from
            // App.currentLang without user overrides.
            CultureInfo culture = new CultureInfo(App.currentLang, false);
            if (culture.TextInfo.IsRightToLeft)
            {
                // Forcing left-to-right stops the mark being mirrored, and the 315-degree rotation
                // then sets its angle.
                pathSelected.FlowDirection = FlowDirection.LeftToRight;
                this.pathSelected.RenderTransform = new RotateTransform(315);
            }
        }

        private void OnOptionContentChanged(string option_content)
        {
            this.txtContent.Text = option_content;
        }

        private void OnOptionSelectedChanged(bool option_selected)
        {
            if (option_selected)
            {
                pathSelected.Visibility = Visibility.Visible;
            }
            else
            {
                // Collapsed removes the mark from layout, unlike Hidden.
                pathSelected.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Measures the label at font size 20, truncates the width, adds 45 for the right margin
        /// and never goes below 130. A label 60 wide gives 105, so 130 is returned; one 100.7 wide
        /// gives 100 + 45 = 145.
        /// </summary>
        public double GetOptionWidth()
        {
            int fontsize = 20;

            int right_margin = 45;
            int min_width = 130;


            FormattedText text_size = UICommonTools.GetNormalStringWidth(txtContent.Text, txtContent, fontsize);

            return Math.Max((int)text_size.Width + right_margin, min_width);
        }

        
    }
}
