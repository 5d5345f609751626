using UnityEngine;
using System.Collections.Generic;
using RabbitMQ.Client;
using Melnetra.AMQP;
using static Melnetra.AMQP.AMQPMessages;

/// <summary>
/// Lobby end of the AMQP link. It consumes from its own lobby queue and sends server requests to
/// the instancer queue.
/// </summary>
public class LobbyMQ : AmqpInterface
{
	public string m_LobbyQueueName;
	public string m_InstancerQueueName;

	/// <summary>
	/// Opens a connection to the AMQP server.
	/// </summary>
	public void OpenAmqpConnection(string host, int port, string username, string password)
	{
		AMQPManager.SetConnectionInfo(host, port, username, password);
	
		AMQPManager.Connect(ConnectToAmqpServer);
	}


	#region Overrides

	protected override void ConnectToAmqpServer()
	{
		//Create the queue for our lobby. We will be listening on this queue, and others will talk to us on this queue.
		AMQPManager.Instance.m_Channel.QueueDeclare(AMQPManager.GetRouteName(m_LobbyQueueName), false, false, false, null);
		m_ConsumeQueueName = AMQPManager.GetRouteName(m_LobbyQueueName);

        base.ConnectToAmqpServer();
	}

    /// <summary>
    /// Processes a message that this object recieved.
    /// </summary>
    protected override void ProcessMessage(AMQPMessages.MessageType messageType, RabbitMQ.Client.Events.BasicDeliverEventArgs message)
    {
        Debug.LogWarning("Recieved AMQP message, but no message processing has been implemented for the Lobby.");
    }
	
	#endregion

	#region Public Messages

	/// <summary>
	/// Requests a server of the given instance name.
	/// </summary>
	public void RequestServer(RequestServerMessage message)
	{
		Debug.Log("Request server");
		SendToInstancer(message);
	}
	
	#endregion

	protected void SendToInstancer(IMessage message, Dictionary<string, object> headers = null)
	{
		// The empty exchange is the AMQP default exchange, which routes by queue name. The route
		// name must therefore match the instancer's queue.
		Send(string.Empty, AMQPManager.GetRouteName(m_InstancerQueueName), message, headers);
	}
}
