/*
 * Drives a three-state check box whose state is shown by two rectangles. A change of SelectStatus
 * first collapses both rectangles and then shows the one for TRUE or FALSE, so NONE shows neither.
 * A left click swaps TRUE and FALSE through the same property, so the change callback redraws it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MessageCenterUI.View.SimpleControls
{
    /// <summary>
    /// SelectButton.xaml 的交互逻辑
    /// </summary>
    public partial class SelectButton : UserControl
    {
        #region DependencyProperty

        public ConstDefine.SELECT_STATUS SelectStatus
        {
            get { return (ConstDefine.SELECT_STATUS)GetValue(SelectStatusProperty); }
            set { SetValue(SelectStatusProperty, value); }
        }
        /// <summary>
        /// Starts at NONE, which shows no mark until a caller sets TRUE or FALSE.
        /// </summary>
        public static readonly DependencyProperty SelectStatusProperty =
           DependencyProperty.Register("SelectStatus", typeof(ConstDefine.SELECT_STATUS), typeof(SelectButton),
               new PropertyMetadata(ConstDefine.SELECT_STATUS.SELECT_STATUS_NONE, OnSelectStatusChangedCallback));
        private static void OnSelectStatusChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SelectButton).OnSelectStatusChanged((ConstDefine.SELECT_STATUS)e.NewValue);
        }

        #endregion

        public SelectButton()
        {
            this.InitializeComponent();
        }

        private void OnSelectStatusChanged(ConstDefine.SELECT_STATUS select_status)
        {
            // Collapsing both first means at most one rectangle is visible after any change.
            HideAll();
            switch (select_status)
            {
                case ConstDefine.SELECT_STATUS.SELECT_STATUS_TRUE:
                    {
                        this.rectSelectTrue.Visibility = Visibility.Visible;
                        break;
                    }
                case ConstDefine.SELECT_STATUS.SELECT_STATUS_FALSE:
                    {
                        this.rectSelectFalse.Visibility = Visibility.Visible;
                        break;
                    }
                default:
                    break;
            }
        }

        private void HideAll()
        {
            this.rectSelectFalse.Visibility = Visibility.Collapsed;
            this.rectSelectTrue.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A click has no effect while the state is NONE, because only TRUE and FALSE are swapped;
        /// setting the property runs OnSelectStatusChanged, which redraws the mark.
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            switch (SelectStatus)
            {
                case ConstDefine.SELECT_STATUS.SELECT_STATUS_TRUE:
                    SelectStatus = ConstDefine.SELECT_STATUS.SELECT_STATUS_FALSE;
                    break;
                case ConstDefine.SELECT_STATUS.SELECT_STATUS_FALSE:
                    SelectStatus = ConstDefine.SELECT_STATUS.SELECT_STATUS_TRUE;
                    break;
                default:
                    break;
            }
        }
    }
}
