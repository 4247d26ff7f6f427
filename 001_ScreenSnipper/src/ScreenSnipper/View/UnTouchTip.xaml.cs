namespace ScreenSnipper.View
{
    public partial class UnTouchTip : BaseHint
    {
        public UnTouchTip()
        {
            // Loads the layout from the matching XAML. Nothing else is set here.
            InitializeComponent();
        }
    }
}
