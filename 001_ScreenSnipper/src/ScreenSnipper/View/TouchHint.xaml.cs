namespace ScreenSnipper.View
{
    public partial class TouchHint : BaseHint
    {
        public TouchHint()
        {
            // Loads the layout from the matching XAML. Nothing else is set here.
            InitializeComponent();
        }
    }
}
