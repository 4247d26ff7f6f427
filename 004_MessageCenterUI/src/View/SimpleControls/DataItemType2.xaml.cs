/*
 * Displays one Model.DataItemType2 row. When the owning popup message enables a checkbox list, the
 * row also lets the user toggle its Selected flag through an image checkbox. The image shown
 * depends on Selected and on whether the pointer is over it, pressing it, or away from it. Every
 * toggle is reported through MessageVM together with the popup's Guid and the row's Index.
 */
using MessageCenterUI.Common;
using MessageCenterUI.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace MessageCenterUI.View.SimpleControls
{
    /// <summary>
    /// DataItemType2.xaml 的交互逻辑
    /// </summary>
    public partial class DataItemType2 : UserControl
    {
        private Model.PopupMessage popMsg;
        public int Index { get; set; }

        public Model.DataItemType2 Data { get; set; }
        public DataItemType2()
        {
            InitializeComponent();
        }

        public void DataBinding(Model.DataItemType2 dataItem)
        {
            this.DataContext = dataItem;
            this.Data = dataItem;
            if (String.IsNullOrEmpty(dataItem.Description))
                this.descriptionColumn.Width = GridLength.Auto;

            // Tag must already hold the PopupMessage before DataBinding is called; otherwise
            // popMsg stays null, the checkbox is not made visible here, and click replies carry a
            // null Guid.
            popMsg = this.Tag as Model.PopupMessage;
            if (popMsg != null && popMsg.IsCheckboxListEnabled)
            {
                // Called with null arguments only to load the resting image for the current
                // Selected value; the handler does not use them.
                CheckboxImg_MouseLeave(null, null);
                checkboxImg.Visibility = Visibility.Visible;
            }
        }

        private void CheckboxImg_MouseEnter(object sender, MouseEventArgs e)
        {
            string imgCheckbox = Data.Selected ? "Checkbox_Selected_Hover@1.5x.png" : "Checkbox_Unselected_Hover@1.5x.png";
            imgCheckbox = "pack://application:,,,/MessageCenterUI;component/Resource/Image/" + imgCheckbox;
            BitmapImage image = new BitmapImage(new Uri(imgCheckbox));
            this.checkboxImg.Source = image;
        }

        private void CheckboxImg_MouseLeave(object sender, MouseEventArgs e)
        {
            string imgCheckbox = Data.Selected ? "Checkbox_selected_Enabled@1.5x.png" : "Checkbox_Unselected_Enabled@1.5x.png";
            imgCheckbox = "pack://application:,,,/MessageCenterUI;component/Resource/Image/" + imgCheckbox;
            BitmapImage image = new BitmapImage(new Uri(imgCheckbox));
            this.checkboxImg.Source = image;
        }

        private void CheckboxImg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.Data.Selected = !this.Data.Selected;
            string imgCheckbox = this.Data.Selected ? "Checkbox_Selected_Pressed@1.5x.png" : "Checkbox_Unselected_Pressed@1.5x.png";
            imgCheckbox = "pack://application:,,,/MessageCenterUI;component/Resource/Image/" + imgCheckbox;
            BitmapImage image = new BitmapImage(new Uri(imgCheckbox));
            this.checkboxImg.Source = image;
            // The reply encodes the row and its new state as Index_1 or Index_0, so toggling row 2
            // on sends "2_1".
            MessageVM.GetInstance().SetUIReply(popMsg?.Guid, ConstDefine.REPLY_EVENT.REPLY_EVENT_CLICK_CHECKBOX, this.Data.Selected ? $"{this.Index}_1" : $"{this.Index}_0");
        }
    }
}
