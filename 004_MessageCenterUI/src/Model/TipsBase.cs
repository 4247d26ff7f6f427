/*
 * Defines the message models that are shown as cards: a base class with identity, type, level and
 * a millisecond timestamp, then subclasses for popup, document, clipboard and power messages, plus
 * two row-item types. The base class builds a localised relative-time text on first read and
 * caches it. UpdateTimestampDescription rebuilds that text and raises PropertyChanged, so bound
 * cards show the new value. Only Title, TimestampDescription and DocMessage's progress, paths and
 * icon raise change notifications; changes to other properties after binding are not seen by the
 * UI.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;
using MessageCenterUI.Common;

namespace MessageCenterUI.Model
{
    /// <summary>
    /// Base of every card message; Timestamp is in ms since 1970 UTC and drives the relative
    /// time text shown on the card.
    /// </summary>
    public class TipsBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public string Guid { get; set; } = "";
        public string GuidDes { get; set; } = "";
        public ConstDefine.TIPS_TYPE Type { get; set; }
        public ConstDefine.SHOW_MODE ShowMode { get; set; }
        public ConstDefine.TIPS_LEVEL Level { get; set; }
        public long Timestamp { get; set; }
        private string title = "";
        public string Title
        {
            get { return title; }
            set { title = value; OnPropertyChanged(nameof(Title)); }
        }
        private string timestampDescription;
        public string TimestampDescription
        {
            get
            {
                // Computed on first read and then cached. It stays fixed until
                // UpdateTimestampDescription runs, so without that call a card would keep reading
                // "just now".
                if (timestampDescription == null)
                {
                    timestampDescription = GetRelativeTime(DateTime.Now);
                }
                return timestampDescription;
            }
        }

        public void UpdateTimestampDescription()
        {
            // Example: a Timestamp of 10:00 read at 10:05 gives the minutes-ago text with 5.
            timestampDescription = GetRelativeTime(DateTime.Now);
            OnPropertyChanged(nameof(TimestampDescription));
        }

        /// <summary>
        /// Under a minute: "just now"; under an hour: minutes; today: hours; yesterday; else the date.
        /// </summary>
        private string GetRelativeTime(DateTime now)
        {
            // Converted to local time so that the today and yesterday checks compare local
            // calendar dates.
            DateTime time = DateTimeOffset.FromUnixTimeMilliseconds(Timestamp).LocalDateTime;
            TimeSpan span = now - time;
            // A timestamp in the future gives a negative span and also lands here.
            if (span.TotalMinutes < 1)
            {
                return UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_JUST_NOW").ToString();
            }
            if (span.TotalHours < 1)
            {
                // The cast truncates: 59.9 minutes shows as 59.
                return string.Format(UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_MINUTES_AGO").ToString(), (int)span.TotalMinutes);
            }
            // At least an hour old but on the same local date: 09:10 read at 11:50 is 2.67 hours,
            // shown as 2.
            if (time.Date == now.Date)
            {
                return string.Format(UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_HOURS_AGO").ToString(), (int)span.TotalHours);
            }
            // The order of checks matters: 23:30 yesterday read at 00:10 today is 40 minutes old,
            // so it shows minutes and not "yesterday".
            if (time.Date == now.Date.AddDays(-1))
            {
                return UICommonTools.GetResourceValue("IDS_MESSAGE_TIPS_YESTERDAY").ToString();
            }
            // Anything older uses the short date pattern of the current UI language.
            return time.ToString("d", new CultureInfo(App.currentLang));
        }

        protected void OnPropertyChanged(string name)
        {
            // Does nothing when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class PopupMessage : TipsBase
    {
        public string ContentTitle { get; set; } = "";
        public string Content { get; set; } = "";
        public string HyperlinkContent { get; set; } = "";
        public string TotalText { get; set; } = "";
        public string CheckboxText { get; set; } = "";
        public string FirstBtnText { get; set; } = "";
        public string SecondBtnText { get; set; } = "";
        public string ThirdBtnText { get; set; } = "";
        public ConstDefine.FOLD_STATUS FoldStatus { get; set; }
        public List<DataItemType2> ItemsTxt { get; set; } = new List<DataItemType2>();
        public bool IsCheckboxListEnabled { get; set; }
        public bool IsChecked { get; set; }
        public ulong CloseDelay { get; set; }
        public bool AutoClose { get; set; }
        public double ProgressValue { get; set; }
        public string ProgressDescription { get; set; } = "";
        /// <summary>
        /// Unlike the text fields here, this one is null by default.
        /// </summary>
        public string PicturePath { get; set; }
        // The options a bottom button opens as a drop list (TIPS_TYPE_POPUP_WND_TYPE_DROPLIST).
        public List<string> FirstBtnDroplist { get; set; }
        public List<string> SecondBtnDroplist { get; set; }
        public List<string> ThirdBtnDroplist { get; set; }
    }

    public class DocMessage : TipsBase
    {
        public int Index { get; set; }
        public long DocTimestamp { get; set; }
        public bool IsTitle { get; set; }
        private int progress;
        public int Progress
        {
            get { return progress; }
            set { progress = value; OnPropertyChanged(nameof(Progress)); }
        }
        private string imagePath = "";
        public string ImagePath
        {
            get { return imagePath; }
            set { imagePath = value; OnPropertyChanged(nameof(ImagePath)); }
        }
        private string filePath = "";
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; OnPropertyChanged(nameof(FilePath)); }
        }
        private BitmapSource fileIcon;
        /// <summary>
        /// Kept out of data-contract serialisation, so a serialised message never carries the
        /// bitmap.
        /// </summary>
        [IgnoreDataMember]
        public BitmapSource FileIcon
        {
            get { return fileIcon; }
            set
            {
                // Made on the IPC thread and shown on the UI thread.
                if (value != null && value.CanFreeze) value.Freeze();
                fileIcon = value; OnPropertyChanged(nameof(FileIcon));
            }
        }
    }

    public class ClipboardMessage : TipsBase
    {
        public string Date { get; set; } = "";
        public string Body { get; set; } = "";
    }

    public class PowerMessage : TipsBase
    {
        public List<DataItemType1> Items { get; set; } = new List<DataItemType1>();
    }

    public class DataItemType1
    {
        public string IconPath { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string Remark { get; set; }
        public ConstDefine.SELECT_STATUS SelectStatus { get; set; }
    }

    public class DataItemType2
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public bool Selected { get; set; }
    }
}
