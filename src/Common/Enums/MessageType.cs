/*
 * Lists four message kinds (Info, Receive, Send, Error), each tagged with a Description attribute
 * holding its Chinese display label.
 */
namespace ScanToolkit.Common.Enums
{
    /// <summary>
    /// 信息类型
    /// </summary>
    public enum MessageType
    {
        [System.ComponentModel.Description("消息")]
        Info,
        [System.ComponentModel.Description("接收")]
        Receive,
        [System.ComponentModel.Description("发送")]
        Send,
        [System.ComponentModel.Description("错误")]
        Error
    }
}
