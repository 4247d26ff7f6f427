using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ScreenSnipper.Common;

namespace ScreenSnipper.View
{
    /// <summary>
    /// Base of the first-use hints. Its OK button hides the hint for good: it clears the
    /// hint's first-use flag (FirstFlag, one of Util's flag names) and enables the close button
    /// again, which the overlay disables while a hint shows.
    /// </summary>
    public class BaseHint : UserControl
    {
        public string FirstFlag { get; set; }

        //闪烁提示
        public void Flash()
        {
            DoubleAnimation blink = new DoubleAnimation(1, 0.3, new Duration(TimeSpan.FromMilliseconds(150)))
            {
                AutoReverse = true,
                RepeatBehavior = new RepeatBehavior(3)
            };
            BeginAnimation(OpacityProperty, blink);
        }

        protected void Ok_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            Util.ClearFirstFlag(FirstFlag);
            MainWindow.Global_MainWindow.closeWindow.IsEnabled = true;
        }
    }
}
