namespace ScanToolkit.Models
{
    public class FeedbackModel
    {
        /// <summary>
        /// ply is an int, so it reads 0 when never set. The other members read null.
        /// </summary>
        public int ply { get; set; }
        public string msg { get; set; }
        public string sn { get; set; }
        public string name { get; set; }
    }
}
