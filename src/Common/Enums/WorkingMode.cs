/*
 * Defines eight working modes numbered implicitly from zero, so None is the enum's default value.
 */
namespace ScanToolkit.Common.Enums
{
    /// <summary>
    /// 工作模式
    /// </summary>
    public enum WorkingMode
    {
        None,
        Receive,
        Client,
        Server,
        Multiple,
        Wireless,
        MQTTClient,
        Cat1Client,
    }
}
