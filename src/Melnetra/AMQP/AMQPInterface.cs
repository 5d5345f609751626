/*
 * Base component for anything that reads one AMQP queue and sends JSON messages through
 * AMQPManager. ConnectToAmqpServer starts a consumer on m_ConsumeQueueName, and registers
 * OnAmqpConsumerStarted and OnAmqpMessageReceived as its callbacks. Each delivery must carry an
 * X-Message-Type header; its value is turned into an AMQPMessages.MessageType and passed to
 * ProcessMessage, which subclasses must override. Send stores each outgoing message as a Package
 * so that ResendLast can send it again once.
 */
using System;
using System.Collections.Generic;
using RabbitMQ.Client.Events;
using UnityEngine;

namespace Melnetra.AMQP
{
	/// <summary>
    /// 
	/// Interface to all AMQP communications.  Start/Stop consumers for receiving messages and send messages via the AMQP system.
	/// </summary>
	public abstract class AmqpInterface : MonoBehaviour
	{
        #region Members

        /// <summary>
        /// Name of queue for messages to be processed by.
        /// </summary>
        public string m_ConsumeQueueName = string.Empty; 
        
        /// <summary>
        /// Last message sent, allows us to resend a message if there was a problem
        /// </summary>
        protected Package m_LastMessageSent;

        /// <summary>
        /// A single "package" should contain all the information needed to send a message
        /// </summary>
        protected class Package
        {
            /// <summary>
            /// Holds exactly the four arguments that were passed to Send, so ResendLast can replay
            /// the call unchanged.
            /// </summary>
            public string Exchange, Queue;
            public IMessage Message;
            public Dictionary<string, object> Headers;
        }

		#endregion Members


        #region Connection to Amqp

		protected virtual void ConnectToAmqpServer()
		{
            Debug.Log("[AMQP] Starting consumer for queue: " + m_ConsumeQueueName);
            // The queue name is read when this runs, so m_ConsumeQueueName must be set before
            // connecting, and not changed before DisconnectFromAmqpServer.
            AMQPManager.StartConsumer(m_ConsumeQueueName, OnAmqpConsumerStarted, OnAmqpMessageReceived);
        }

		protected virtual void DisconnectFromAmqpServer()
		{
            Debug.Log("[AMQP] Stopping consumer for queue: " + m_ConsumeQueueName);
            AMQPManager.StopConsumer(m_ConsumeQueueName);
        }

        #endregion Connection to Amqp


		#region Receive Messages

		/// <summary>
		/// A delivery with no properties, no headers or no X-Message-Type header is logged as an
		/// error and dropped, so ProcessMessage never sees it.
		/// </summary>
		protected void OnAmqpMessageReceived(BasicDeliverEventArgs message)
		{			
			if ((null == message.BasicProperties) || (null == message.BasicProperties.Headers) || !message.BasicProperties.Headers.ContainsKey("X-Message-Type"))
			{
				Debug.LogError("[AMQP] Malformed message received.");
				return;
			}

			// The header is read as an int and cast straight to the enum, so a number with no
			// matching member still reaches ProcessMessage.
			var type =(AMQPMessages.MessageType)AMQPManager.GetHeaderValue<int>(message.BasicProperties.Headers["X-Message-Type"]);
			ProcessMessage(type, message);
		}

        protected virtual void OnAmqpConsumerStarted()
        {
            Debug.Log("[AMQP] Consumer started: " + m_ConsumeQueueName);
        }
		#endregion Receive Messages

        #region Process Messages

        /// <summary>
        /// Subclasses must override this, because the base version throws for every message that
        /// arrives.
        /// </summary>
        protected virtual void ProcessMessage(AMQPMessages.MessageType messageType, BasicDeliverEventArgs message)
        {
            throw new NotImplementedException("Message processor not implemented.");
        }

        #endregion Process Messages


        #region Send Messages

        protected void Send(string exchange, string queue, IMessage message, Dictionary<string, object> headers = null)
		{
            if (UnityEngine.Debug.isDebugBuild)
            {
                UnityEngine.Debug.Log(string.Format("[AMQP] Send to {0}/{1}: {2}", exchange, queue, message));
            }
            // The package is recorded before the send is attempted, so a failed send can still be
            // repeated.
            m_LastMessageSent = new Package { Exchange = exchange, Queue = queue, Message = message, Headers = headers };
            AMQPManager.SendJson(exchange, queue, message, headers);
		}

        protected void ResendLast()
        {
            if (null != m_LastMessageSent)
            {
                Send(m_LastMessageSent.Exchange, m_LastMessageSent.Queue, m_LastMessageSent.Message, m_LastMessageSent.Headers);
                // Send has just stored a new copy of the same package, and this line clears it, so
                // a second ResendLast in a row does nothing until Send is called again.
                m_LastMessageSent = null;
            }
        }

        #endregion Send Messages
	}
}
