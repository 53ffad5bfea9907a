/*
 * Four public string properties with no logic; any field left unset stays null.
 */
namespace ScanToolkit.Models
{
    /// <summary>
    /// 接收数据反序列化模型
    /// </summary>
    public class ReceiveModel
    {
        public string id { get; set; }

        public string msg { get; set; }

        public string sn { get; set; }

        public string bar { get; set; }
    }
}
