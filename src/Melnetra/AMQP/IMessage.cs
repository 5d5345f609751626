namespace Melnetra.AMQP {

    /// <summary>
    /// A payload sent with AMQPManager.SendJson: its MessageType goes in the X-Message-Type header.
    /// </summary>
    public interface IMessage {
        AMQPMessages.MessageType MessageType { get; }
    }
}
