// Replacement for MQTTnet 4, whose net48 builds are not served here (only MQTTnet 5.x is, without
// net48). This file: the factory, the application message and their builders.
using System;
using System.Text;
using MQTTnet.Client;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace MQTTnet
{
    /// <summary>Creates clients, brokers and their option builders.</summary>
    public sealed class MqttFactory
    {
        public IMqttClient CreateMqttClient() => new MqttClient();

        public MqttServer CreateMqttServer(MqttServerOptions options) => new MqttServer(options);

        public MqttServerOptionsBuilder CreateServerOptionsBuilder() => new MqttServerOptionsBuilder();

        public MqttClientSubscribeOptionsBuilder CreateSubscribeOptionsBuilder() => new MqttClientSubscribeOptionsBuilder();
    }

    /// <summary>A published message: topic, payload bytes and QoS.</summary>
    public sealed class MqttApplicationMessage
    {
        internal MqttApplicationMessage(string topic, byte[] payload, MqttQualityOfServiceLevel qos, bool retain)
        {
            Topic = topic;
            PayloadSegment = new ArraySegment<byte>(payload ?? new byte[0]);
            QualityOfServiceLevel = qos;
            Retain = retain;
        }

        public string Topic { get; }

        /// <summary>The payload; its Array is exactly the payload bytes (offset 0, whole length).</summary>
        public ArraySegment<byte> PayloadSegment { get; }

        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; }

        internal bool Retain { get; }

        /// <summary>The payload decoded as UTF-8.</summary>
        public string ConvertPayloadToString() =>
            Encoding.UTF8.GetString(PayloadSegment.Array, PayloadSegment.Offset, PayloadSegment.Count);
    }

    public sealed class MqttApplicationMessageBuilder
    {
        private string topic;
        private byte[] payload;
        private MqttQualityOfServiceLevel qos = MqttQualityOfServiceLevel.AtMostOnce;
        private bool retain;

        public MqttApplicationMessageBuilder WithTopic(string topic) { this.topic = topic; return this; }

        public MqttApplicationMessageBuilder WithPayload(byte[] payload) { this.payload = payload; return this; }

        public MqttApplicationMessageBuilder WithQualityOfServiceLevel(MqttQualityOfServiceLevel qos) { this.qos = qos; return this; }

        public MqttApplicationMessageBuilder WithRetainFlag(bool retain) { this.retain = retain; return this; }

        public MqttApplicationMessage Build()
        {
            if (!MqttTopic.IsValidTopicName(topic)) throw new ArgumentException("The topic is empty or holds a wildcard.");
            return new MqttApplicationMessage(topic, (byte[])payload?.Clone(), qos, retain);
        }
    }

    /// <summary>
    /// One topic filter of a SUBSCRIBE. Its QoS is AtMostOnce, MQTTnet 4's default: the program sets
    /// none, so the broker delivers each message at QoS 0.
    /// </summary>
    public sealed class MqttTopicFilterBuilder
    {
        internal string Topic { get; private set; }
        internal MqttQualityOfServiceLevel QualityOfServiceLevel => MqttQualityOfServiceLevel.AtMostOnce;

        public MqttTopicFilterBuilder WithTopic(string topic) { Topic = topic; return this; }
    }
}

namespace MQTTnet.Exceptions
{
    /// <summary>Thrown, as by MQTTnet 4, when a packet would break the protocol, e.g. a filter with no topic.</summary>
    public sealed class MqttProtocolViolationException : Exception
    {
        public MqttProtocolViolationException(string message) : base(message) { }
    }
}
