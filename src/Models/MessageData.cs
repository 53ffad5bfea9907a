/*
 * An observable message record with a time, type, title and content. Every setter goes through
 * Set, which raises PropertyChanged only when the value changes.
 */
using GalaSoft.MvvmLight;
using ScanToolkit.Common.Enums;
using System;

namespace ScanToolkit.Models
{
    public class MessageData : ViewModelBase
    {
        /// <summary>
        /// When omitted, Time stays default(DateTime), which is DateTime.MinValue rather than the
        /// current time.
        /// </summary>
        public MessageData(string Content, MessageType Type = MessageType.Info, string Title = "", DateTime Time = default)
        {
            this.Time = Time;
            this.Type = Type;
            this.Title = Title;
            this.Content = Content;
        }

        private DateTime time;

        public DateTime Time
        {
            get { return time; }
            set { Set(ref time, value); }
        }

        private MessageType type;

        public MessageType Type
        {
            get { return type; }
            set { Set(ref type, value); }
        }
        private string title;

        public string Title
        {
            get { return title; }
            set { Set(ref title, value); }
        }

        private string content;

        public string Content
        {
            get { return content; }
            set { Set(ref content, value); }
        }
    }
}
