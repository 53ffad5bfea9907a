namespace ScanToolkit.Models
{
    /// <summary>
    /// 软件跳转过来的数据模型
    /// </summary>
    public class ReceiveModel
    {
        /// <summary>
        /// Every member is a string with no default, so any one can be null.
        /// </summary>
        public string id { get; set; }
        public string msg { get; set; }
        public string sn { get; set; }
        public string bar { get; set; }
    }
}
