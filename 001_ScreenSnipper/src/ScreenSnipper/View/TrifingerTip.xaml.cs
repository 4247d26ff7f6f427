namespace ScreenSnipper.View
{
    public partial class TrifingerTip : BaseHint
    {
        public TrifingerTip()
        {
            // Loads the layout from the matching XAML. Nothing else is set here.
            InitializeComponent();
        }
    }
}
