// Replacement for MQTTnet 4, whose net48 builds are not served here (only MQTTnet 5.x is, without
// net48). This file: the protocol enums the program names.
namespace MQTTnet.Protocol
{
    /// <summary>The delivery guarantee of a PUBLISH (its QoS bits) and of a subscription.</summary>
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2
    }

    /// <summary>
    /// What the broker answers a CONNECT with. MQTT 3.1.1 carries it in the CONNACK as return code
    /// 0 (Success), 4 (BadUserNameOrPassword) or 5 (NotAuthorized).
    /// </summary>
    public enum MqttConnectReasonCode
    {
        Success = 0,
        BadUserNameOrPassword = 134,
        NotAuthorized = 135
    }
}
