namespace Melnetra.AMQP {

    /// <summary>
    /// A message sent over AMQP: serialized as JSON, with its type code in the X-Message-Type
    /// header so the receiver knows what to read it as.
    /// </summary>
    public interface IMessage {
        AMQPMessages.MessageType MessageType { get; }
    }
}
