/*
 * Manages one RabbitMQ connection and channel for the whole game through a static Instance that
 * survives scene loads. SetConnectionInfo fills in host, port and credentials, and Connect starts
 * the OpenConnection coroutine. StartConsumer waits for that connection, then runs Consume on a
 * background thread that hops to the Unity thread for channel calls and message callbacks. m_State
 * is the shared signal: CloseConnection sets DISCONNECTING, which stops both the reconnect loop
 * and consumer restarts. Send publishes bodies as base64url text, and DeserializeMessage reverses
 * that before reading JSON.
 */
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using RabbitMQ.Client.Exceptions;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;
using Melnetra.Utils;

using CielaSpike;
using Security = UnityEngine.Security;

namespace Melnetra.AMQP {
 
 public class AMQPManager : MonoBehaviour {

  /// <summary>
  /// Set by the first Awake; the static connect, send and consumer methods use it directly, and
  /// only StartConsumer checks it for null.
  /// </summary>
  public static AMQPManager Instance;

  public string m_Host = "localhost";
  public int m_Port = 5672;
  public string m_Username = "guest";
  public string m_Password = "guest";
  /// <summary>
  /// When true and running in the editor, SetConnectionInfo changes nothing, so the inspector host
  /// and credentials are used.
  /// </summary>
  public bool m_EditorOverride = false;

  /// <summary>
  /// Read at the start of each connect pass and each consumer run, so turning it off lets the
  /// current pass finish and then stop.
  /// </summary>
  public bool m_AutoReconnect = true;

  public int m_QueueExpires = 1800000;
  public string m_NetworkVersion = "1.0";

  [HideInInspector]
  public IConnection m_Connection;

  [HideInInspector]
  public IModel m_Channel;

  [HideInInspector]
  public ConnectionState m_State;

  /// <summary>
  /// One-shot callbacks: each is set to null after its first call, so a reconnect does not fire
  /// them again until Connect sets them anew.
  /// </summary>
  Action m_OnConnectionOpened;
  Action m_OnConnectionFailed;
  Dictionary<string, Action<BasicDeliverEventArgs>> m_OnMessageReceived;

  List<string> m_PausedConsumers = new List<string>();
  /// <summary>
  /// Queues named here are being cancelled on purpose; _StartConsumer checks this list to skip the
  /// restart and then removes the name.
  /// </summary>
  List<string> m_StoppingConsumers = new List<string>();

  public bool IsConnected {
   get { return m_Connection != null && m_Connection.IsOpen; }
  }

  void Awake() {
   if (null == Instance) {
    // DontDestroyOnLoad only works on root objects, so the object is unparented first; a second
    // manager destroys its whole GameObject at once, keeping a single Instance.
    transform.parent = null;
    DontDestroyOnLoad(gameObject);
    Instance = this;
   } else {
    DestroyImmediate(gameObject);
   }
  }

  void OnApplicationQuit() {
   // Closing on quit sets DISCONNECTING, so the coroutines do not reconnect during shutdown.
   CloseConnection();
  }

  public static void SetConnectionInfo(string address, int port = -1, string username = null, string password = null) {
   if (!Application.isEditor || !Instance.m_EditorOverride) {
    // An address like "host:5673" splits into host and port, and int.TryParse leaves the port at 0
    // if the text after the colon is not a number. With no colon, the port argument is used only
    // when it is positive. With more than one colon, only the text before the first colon is kept.
    string[] parts = address.Split(':');
    Instance.m_Host = parts[0];
    if (parts.Length == 2) {
     int.TryParse(parts[1], out Instance.m_Port);
    } else if (port > 0) {
     Instance.m_Port = port;
    }

    if (null != username) {
     Instance.m_Username = username;
    }

    if (null != password) {
     Instance.m_Password = password;
    }

    // A failed policy fetch from port 843 is only logged; the new settings stay applied.
    if (!Security.PrefetchSocketPolicy(Instance.m_Host, 843)) {
     Debug.LogWarning("Socket policy file could not be fetched from " + Instance.m_Host);
    }
   }
  }

  public static void Connect(Action onConnectionSuccessful = null, Action onConnectionFailed = null, Action<BasicDeliverEventArgs> onDefaultMessageReceived = null) {
   Instance.m_OnConnectionOpened = onConnectionSuccessful;
   Instance.m_OnConnectionFailed = onConnectionFailed;
   // Each Connect replaces the handler table and both callbacks, and a non-null default handler is
   // stored under the key "default".
   Instance.m_OnMessageReceived = new Dictionary<string, Action<BasicDeliverEventArgs>>();

   if (null != onDefaultMessageReceived) {
    Instance.m_OnMessageReceived.Add("default", onDefaultMessageReceived);
   }

   // Returns at once; success or failure arrives later through the callbacks.
   Instance.StartCoroutine(Instance.OpenConnection());
  }

  public static void Disconnect() {
   Instance.CloseConnection();
  }


  public static void StartConsumer(string queueName, Action onConsumerStarted, Action<BasicDeliverEventArgs> onMessageReceived) {

   // CONNECTING is accepted because _StartConsumer waits for the connection to finish before
   // consuming.
   if (null == Instance || (!Instance.IsConnected && Instance.m_State != ConnectionState.CONNECTING)) {
    Debug.LogError("[AMQP] Cannot start consumer (" + queueName + "), no connection.");
    return;
   }

   Instance.StartCoroutine(Instance._StartConsumer(queueName, onConsumerStarted, onMessageReceived));
  }

  public static void StopConsumer(string queueName) {
   // The consumer tag "tag" + queue name matches the tag given to BasicConsume in Consume. A
   // second stop for the same queue, made before the consumer loop clears it, sends no second
   // cancel.
   if (!Instance.m_StoppingConsumers.Contains(queueName)) {
    Instance.m_StoppingConsumers.Add(queueName);
    Instance.m_Channel.BasicCancel("tag" + queueName);
   }
  }

  public static void SendString(string exchange, string route, string message, Dictionary<string, object> headers = null) {
   // Goes out with Send's default text/plain content type and no message-type header.
   Send(exchange, route, StringUtils.StringToBytes(message), headers: headers);
  }

  public static void SendJson(string exchange, string route, IMessage message, Dictionary<string, object> headers = null) {
   Send(exchange, route, JsonUtils.SerializeToBytes(message), "application/json", message.MessageType, headers);
  }

  public static T DeserializeMessage<T>(BasicDeliverEventArgs message) {

   T data;
   if (null == message.BasicProperties) {

    Debug.LogError("[AMQP] Cannot deserialize message, unknown content type");
    data = default(T);
   } else {

    string contentType = message.BasicProperties.ContentType;
    byte[] serialized = message.Body;

    // An X-Content-Type header overrides the ContentType property; it is read through
    // GetHeaderValue because header strings may arrive as byte arrays.
    if (null != message.BasicProperties.Headers && message.BasicProperties.Headers.ContainsKey("X-Content-Type")) {
     contentType = GetHeaderValue<string>(message.BasicProperties.Headers["X-Content-Type"]);
    }

    // Bodies are base64url text, as Send writes them, so they are decoded before parsing.
    serialized = StringUtils.FromBase64Url(serialized);

    // process the message
    switch (contentType) {
     // Only JSON is parsed. Any other content type, including a null one, logs an error and
     // returns default(T).
     case "application/json":
      data = JsonUtils.Deserialize<T>(serialized);
      break;
     default:
      Debug.LogError("[AMQP] Cannot deserialize message, unexpected content type: " + contentType);
      data = default(T);
      break;
    }
   }

   if (Debug.isDebugBuild) {
    Debug.Log("[AMQP] Received: " + data);
   }

   return data;
  }

  /// <summary>
  /// Returns value unchanged when it already has type T. Otherwise a byte[] or string becomes a
  /// string, which is then returned as a string or parsed as Int32: the bytes of "42" give 42 for T
  /// int. Other source or target types throw, Int32.Parse throws on non-numeric text, and a null
  /// value throws on GetType.
  /// </summary>
  public static T GetHeaderValue<T>(object value) {
   Type type = typeof(T);
   Type dataType = value.GetType();

   string strValue = string.Empty;

   if (dataType == type) {
    return (T)value;
   }

   if (dataType == typeof(byte[])) {
    strValue = StringUtils.BytesToString((byte[])value);
   } else if (dataType == typeof(String)) {
    strValue = (string)value;
   } else {
    throw new Exception("Invalid data type");
   }

   if (type == typeof(String)) {
    return (T)((object)strValue);
   } else if (type == typeof(Int32)) {
    return (T)((object)Int32.Parse(strValue));
   } else {
    throw new Exception("Invalid data type");
   }

  }

  /// <summary>
  /// Route "lobby" with m_NetworkVersion "1.0" gives "lobby.1.0".
  /// </summary>
  public static string GetRouteName(string route) {
   return route + "." + Instance.m_NetworkVersion;
  }

  public enum ConnectionState {
   NONE,
   CONNECTING,
   CONNECTED,
   DISCONNECTING,
   DISCONNECTED
  }

  /// <summary>
  /// Each pass opens a connection and one channel, fires the matching one-shot callback, then
  /// yields every frame until the connection closes. After a one-second pause it loops again if
  /// m_AutoReconnect was true at the start of the pass and CloseConnection has not set
  /// DISCONNECTING.
  /// </summary>
  public System.Collections.IEnumerator OpenConnection() {

   bool reconnect = true;
   while (reconnect) {

    Debug.Log(string.Format("[AMQP] Connecting to {0}:{1}", m_Host, m_Port));

    reconnect = m_AutoReconnect;

    m_State = ConnectionState.CONNECTING;

    try {
     // RequestedHeartbeat 0 turns heartbeats off, and every socket comes from GetSocket.
     ConnectionFactory connectionFactory = new ConnectionFactory {
      HostName = m_Host,
      Port = m_Port,
      UserName = m_Username,
      Password = m_Password,
      RequestedHeartbeat = 0,
      VirtualHost = "/",
      SocketFactory = family => new TcpClientAdapter(GetSocket(family).Client) // 5.x takes an ITcpClient
     };

     m_Connection = connectionFactory.CreateConnection();
     m_Channel = m_Connection.CreateModel();
     // Prefetch size 0 means no byte limit; count 1 with global false limits each consumer on this
     // channel to one unacknowledged delivery at a time.
     m_Channel.BasicQos(0, 1, false);

     m_State = ConnectionState.CONNECTED;
     if (null != m_OnConnectionOpened) {
      m_OnConnectionOpened();
      m_OnConnectionOpened = null;
     }
    } catch (System.IO.EndOfStreamException e) {
     Debug.LogError("[AMQP] Connection error1: " + e.Message);
    } catch (BrokerUnreachableException e) {
     Debug.LogError("[AMQP] Connection error2: " + e.Message + ", Inner: " + e.InnerException.Message + ", Stack Trace: " + e.InnerException.StackTrace);
    } catch (Exception e) {
     Debug.LogError("[AMQP] Connection error3: " + e.Message + ", Stack Trace: " + e.StackTrace);
    }

    // The state is still CONNECTING only when one of the catch blocks ran, so this marks a failed
    // attempt.
    if (m_State == ConnectionState.CONNECTING && null != m_OnConnectionFailed) {
     m_OnConnectionFailed();
     m_OnConnectionFailed = null;
    }

    // After a failure m_Connection is null or closed, so this wait is skipped and the pause below
    // runs instead.
    while (null != m_Connection && m_Connection.IsOpen) {
     yield return new WaitForEndOfFrame();
    }

    Debug.LogError("[AMQP] Connection Lost: " + (null == m_Connection ? null : m_Connection.CloseReason));

    // A refused connect leaves no open connection to wait on, so pause before the retry
    // instead of spinning inside one frame.
    yield return new WaitForSeconds(1f);

    // Checked after the pause so that a CloseConnection made during it still ends the loop.
    if (m_State == ConnectionState.DISCONNECTING) {
     break;
    }
   }

   Debug.LogError("[AMQP] Disconnected.");
   m_State = ConnectionState.DISCONNECTED;
   m_Connection = null;
  }

  /// <summary>
  /// Waits out CONNECTING and gives up if no connection resulted. It then reruns Consume as a
  /// background task each time it ends, until the connection is closing or closed, the queue is
  /// being stopped, or m_AutoReconnect is false.
  /// </summary>
  System.Collections.IEnumerator _StartConsumer(string queueName, Action onConsumerStarted, Action<BasicDeliverEventArgs> onMessageReceived) {

   // wait for when ready
   while (m_State == ConnectionState.CONNECTING) {
    yield return new WaitForEndOfFrame();
   }

   if (!IsConnected) {
    yield break;
   }

   Task task = null;
   bool reconnect = true;
   while (reconnect) {
    reconnect = m_AutoReconnect;
    // StartCoroutineAsync runs Consume on a worker thread and hands back its Task; this coroutine
    // resumes when that task finishes.
    yield return this.StartCoroutineAsync(Consume(queueName, onConsumerStarted, onMessageReceived), out task);
    if (m_State == ConnectionState.DISCONNECTING || m_State == ConnectionState.DISCONNECTED || m_StoppingConsumers.Contains(queueName)) {
     // Clearing the name lets a later StartConsumer on the same queue run normally.
     m_StoppingConsumers.Remove(queueName);
     break;
    }
   }

   Debug.Log("[AMQP] Consumer (" + queueName + ") done: " + task.State);

   // TaskState.Error means Consume threw, rather than ending through its own checks.
   if (task.State == TaskState.Error) {
    Debug.LogError("[AMQP] Task error");
   }
  }

  /// <summary>
  /// Runs on a worker thread. It waits for CONNECTED and registers the consumer on the Unity
  /// thread. It then loops: checks the connection, channel and consumer, blocks on the delivery
  /// queue, and hands each message to onMessageReceived on the Unity thread.
  /// </summary>
  System.Collections.IEnumerator Consume(string queueName, Action onConsumerStarted, Action<BasicDeliverEventArgs> onMessageReceived) {

   while (m_State != ConnectionState.CONNECTED) {
    yield return new WaitForEndOfFrame();
   }

   yield return Ninja.JumpToUnity; // need to be in the unity thread to make AMQP calls

   QueueingBasicConsumer consumer = new QueueingBasicConsumer(m_Channel);
   // autoAck is true, so each delivery counts as acknowledged when sent, and a failing handler
   // does not requeue it.
   m_Channel.BasicConsume(queueName, true, "tag" + queueName, consumer);

   yield return Ninja.JumpBack;

   // give a chance ot allow for an "enqueue" on the ninja thread
   Debug.Log("[AMQP] Waiting for messages on: " + queueName);

   if (null != onConsumerStarted) {
    yield return Ninja.JumpToUnity;
    onConsumerStarted();
    yield return Ninja.JumpBack;
   }

   while (true) {

    if (!m_Connection.IsOpen) {
     Debug.LogError("[AMQP] Connection is no longer open. Reason: " + (m_Connection.CloseReason == null ? string.Empty : m_Connection.CloseReason.ReplyText));
     break;
    }

    if (!m_Channel.IsOpen) {
     Debug.LogError("[AMQP] Channel is no longer open. Reason: " + (m_Channel.CloseReason == null ? string.Empty : m_Channel.CloseReason.ReplyText));
     break;
    }

    if (!consumer.IsRunning) {
     Debug.LogError("[AMQP] Consumer is no longer running. Reason: " + (consumer.ShutdownReason == null ? string.Empty : consumer.ShutdownReason.ReplyText));
     break;
    }

    BasicDeliverEventArgs ea = null;
    try {
     // Dequeue blocks this worker thread until a delivery arrives. Any exception, such as the
     // queue closing, leaves ea null, and the checks at the loop top then end it.
     ea = consumer.Queue.Dequeue();
    } catch { }

    // IsRunning is checked again because the consumer may have been cancelled while Dequeue was
    // waiting.
    if (consumer.IsRunning && null != ea && null != onMessageReceived) {

     yield return Ninja.JumpToUnity;

     // Handler exceptions are logged and swallowed, so one bad message does not stop the consumer.
     try {
      onMessageReceived(ea);
     } catch (Exception e) {
      Debug.LogError("[AMQP] Error processing message: " + e.Message);
     }

     yield return Ninja.JumpBack;
    }

    ea = null;
   }

   Debug.Log("[AMQP] No longer consuming messages on: " + queueName);

   yield return new WaitForEndOfFrame();

  }

  /// <summary>
  /// Needs an open m_Channel. The content type goes into the properties, and a given message type
  /// is added as the int header X-Message-Type. The body is sent as the bytes of its base64url
  /// text, which DeserializeMessage decodes.
  /// </summary>
  public static void Send(string exchange, string route, byte[] message, string contentType = "text/plain", AMQPMessages.MessageType? messageType = null, Dictionary<string, object> headers = null) {

   IBasicProperties basicProperties = Instance.m_Channel.CreateBasicProperties();
   basicProperties.ContentType = contentType;
   basicProperties.Headers = headers;

   if (messageType.HasValue) {
    if (null == basicProperties.Headers) {
     basicProperties.Headers = new Dictionary<string, object>();
    }
    basicProperties.Headers.Add("X-Message-Type", (int)messageType);
   }

   message = StringUtils.StringToBytes(StringUtils.ToBase64Url(message));

   Instance.m_Channel.BasicPublish(exchange, route, basicProperties, message);
  }

  /// <summary>
  /// Acts only from CONNECTED or CONNECTING. Setting DISCONNECTING before Close tells OpenConnection and
  /// _StartConsumer not to reconnect.
  /// </summary>
  void CloseConnection() {
   if (m_State == ConnectionState.CONNECTED || m_State == ConnectionState.CONNECTING) {
    Debug.Log("[AMQP] Close Connection");
    m_State = ConnectionState.DISCONNECTING;
    // If the connection is already closed, only the state changes, which is enough to stop both
    // reconnect loops.
    if (null != m_Connection && m_Connection.IsOpen) {
     m_Connection.Close();
    }
   }
  }

  /// <summary>
  /// Returns an IPv4 (InterNetwork) client with NoDelay set, so small AMQP frames go out without
  /// Nagle batching.
  /// </summary>
  static TcpClient GetSocket(AddressFamily addressFamily) {
   TcpClient result = new TcpClient(AddressFamily.InterNetwork);
   result.NoDelay = true;
   return result;
  }

 }
}
