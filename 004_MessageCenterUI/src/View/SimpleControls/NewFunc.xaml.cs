/*
 * Shows a new-feature message bound through DataContext, with a looping media clip and show and
 * hide storyboards. Show only binds the data, and the ShowAction storyboard starts once the media
 * opens, so the panel appears only after its media has loaded. A click reports the message key
 * back to the message view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using MessageCenterUI.Model;

namespace MessageCenterUI.View.SimpleControls
{
    /// <summary>
    /// NewFunc.xaml 的交互逻辑
    /// </summary>
    public partial class NewFunc : UserControl
    {
        public NewFunc()
        {
            InitializeComponent();
        }

        public void DataBinding(MessageNewFunc message)
        {
            DataContext = message;
        }

        public void Show(MessageNewFunc message)
        {
            DataBinding(message);
        }

        public void Hide()
        {
            Storyboard storyboard = Resources["HideAction"] as Storyboard;
            storyboard.Begin();
        }

        /// <summary>
        /// Jumping back to 1 ms after the end makes the clip loop.
        /// </summary>
        private void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            mediaElement.Position = TimeSpan.FromMilliseconds(1);
        }

        private void mediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            Storyboard storyboard = Resources["ShowAction"] as Storyboard;
            storyboard.Begin();
        }

        private void userControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            // Clicks before any message has been bound are ignored.
            if (DataContext == null)
            {
                return;
            }
            // Reports the click together with the key of the bound message.
            ViewModel.MessageVM.GetInstance().SetNewFuncReply(ConstDefine.NEW_FUNC_REPLY_EVENT.NEW_FUNC_REPLY_EVENT_CLICK, (DataContext as MessageNewFunc).Key);
        }
    }
}
