/*
 * An observable group of messages under one host string, with a Data collection and a separate
 * Count.
 */
using GalaSoft.MvvmLight;
using System.Collections.ObjectModel;

namespace ScanToolkit.Models
{
    /// <summary>
    /// 收到的消息列表
    /// </summary>
    public class MessageList : ObservableObject
    {
        private string host;
        public string Host
        {
            get { return host; }
            set
            {
                Set(ref host, value);
            }
        }

        /// <summary>
        /// Starts as an empty collection, so Data is never null before its first assignment. Adding
        /// items raises only the collection's own events.
        /// </summary>
        private ObservableCollection<MessageData> data = new ObservableCollection<MessageData>();
        public ObservableCollection<MessageData> Data
        {
            get { return data; }
            set
            {
                Set(ref data, value);
            }
        }

        /// <summary>
        /// Stored independently of Data.Count, so callers must update it themselves to keep the two
        /// in step.
        /// </summary>
        private int count;
        public int Count
        {
            get { return count; }
            set
            {
                Set(ref count, value);
            }
        }
    }
}
