using System.Windows.Controls;
using System.Windows.Input;

namespace ScreenSnipper.View
{
    /// <summary>
    /// The selection frame. Its transparent fill takes clicks; a click raises CaptureEvent.
    /// </summary>
    public partial class ImageSnipper : UserControl
    {
        public delegate void CaptureEventHandler(object sender);
        public event CaptureEventHandler CaptureEvent;

        public ImageSnipper()
        {
            InitializeComponent();
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CaptureEvent?.Invoke(this);
        }
    }
}
