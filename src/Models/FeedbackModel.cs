namespace ScanToolkit.Models
{
    /*
    {
        "ply": 1,
        "msg": "ok",
        "sn": "",
        "name": ""

    }
    */

    /// <summary>
    /// 反馈数据
    /// </summary>
    public class FeedbackModel
    {
        /// <summary>
        /// Names form the JSON keys sampled above; renaming one changes the output.
        /// </summary>
        public int ply { get; set; }

        public string msg { get; set; }

        public string sn { get; set; }

        public string name { get; set; }
    }
}
