/*
 * Shows a Model.DataItemType1 by making it the DataContext for binding, and exposes the selection
 * state held by its btnSelect child so callers can read it.
 */
using System.Windows;
using System.Windows.Controls;

namespace MessageCenterUI.View.SimpleControls
{
    /// <summary>
    /// DataItemType1.xaml 的交互逻辑
    /// </summary>
    public partial class DataItemType1 : UserControl
    {
        public DataItemType1()
        {
            InitializeComponent();
        }

        public void DataBinding(Model.DataItemType1 data_item)
        {
            this.DataContext = data_item;
        }

        public ConstDefine.SELECT_STATUS GetSelectStatus()
        {
            return this.btnSelect.SelectStatus;
        }
    }
}
