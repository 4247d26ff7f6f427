/*
 * Gives a dropdown item a hover highlight by swapping the background brush of its border element
 * on mouse enter and leave.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace MessageCenterUI.View.SimpleControls {
	/// <summary>
	/// DroplistItem.xaml 的交互逻辑
	/// </summary>
	public partial class DroplistItem : UserControl {
		public DroplistItem() {
			InitializeComponent();
		}

		private void UserControl_MouseEnter(object sender, MouseEventArgs e) {
			// Alpha 13 of 255 on black gives roughly 5% opacity, a faint grey tint.
			border.Background = new SolidColorBrush(Color.FromArgb(13, 0, 0, 0));
		}

		private void UserControl_MouseLeave(object sender, MouseEventArgs e) {
			// Sets plain white rather than restoring an earlier brush.
			border.Background = new SolidColorBrush(Colors.White);
		}
	}
}
