using System.Windows;
using MessageCenterUI.Common;

namespace MessageCenterUI
{
    public partial class MainWindow : Window
    {
        // Page flags read by GroupTipsDoc and GroupTipsClipboard: whether each page has been
        // shown, and whether its first-use prompt is still wanted (registry setting).
        public static bool isRecDocHasOpened = false;
        public static bool isShowRecDocRequired = UICommonTools.GetRecDocRequireRegValue();
        public static bool isRecClipboardHasOpened = false;
        public static bool isShowRecClipboardRequired = UICommonTools.GetRecClipboardRequireRegValue();

        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
