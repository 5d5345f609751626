/*
 * Runs a launcher that takes server-start requests from an AMQP queue and starts a game executable
 * for each one. Awake adds a watchdog and reads a key=value config file; Start then connects,
 * starts the watchdog and polls CPU load every five seconds. CheckResources stops consuming the
 * queue when load leaves too little headroom and resumes it otherwise. m_IsAcceptingMessages keeps
 * the declare, consume and stop calls from repeating. Each RequestServer message becomes an
 * executable path and an argument string, which are checked and started as a new process.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Diagnostics;
using RabbitMQ.Client.Events;
using Melnetra.AMQP;
using static Melnetra.AMQP.AMQPMessages;
using Melnetra.Utils;
using Debug = UnityEngine.Debug;

public class InstancerMQ : AmqpInterface
{
	public string m_LobbyQueueName;
	public string m_InstancerQueueName;
	
	/// <summary>
	/// Defaults that hold when the config file lacks the key or can't be read.
	/// </summary>
	private int m_TargetFrameRate = 30;
	private int m_AmqpPort = -1;
	/// <summary>
	/// Percent of CPU that must stay free for new requests to be consumed.
	/// </summary>
	private int m_ServerMinProcessor = 10;
	private string m_AmqpHost;
	private string m_AmqpPassword;
	private string m_AmqpUsername;
	
	private string m_ExePathFormat;
	private string m_ExeArguments;
	/// <summary>
	/// True while the queue is being consumed; it keeps the queue from being declared or consumed
	/// twice and from being stopped twice.
	/// </summary>
	private bool m_IsAcceptingMessages = false;
	
	private Watchdog m_WatchDog = null;
	
	public void Awake()
	{
		// The watchdog must exist before the config is read, since several config keys call its
		// setters.
		m_WatchDog = gameObject.AddComponent<Watchdog>();
		m_WatchDog.SetFilePrefix("Instancer-");
		
		// Config is read in Awake so the connection info is set before Start uses it.
		LoadConfigFile();
	}
	
	
	// Use this for initialization
	public void Start () 
	{
		OpenAmqpConnection();
		
		InvokeRepeating("CheckResources", 5.0f, 5.0f);

		m_WatchDog.StartWatchdog();
	}
	
	
	// @description Opens an Amqp connection to Queue listeners and setup the callback.
	public void OpenAmqpConnection()
	{
		m_ConsumeQueueName = AMQPManager.GetRouteName(m_InstancerQueueName);
		
		AMQPManager.SetConnectionInfo(m_AmqpHost, m_AmqpPort, m_AmqpUsername, m_AmqpPassword);
		AMQPManager.Connect(ConnectToAmqpServer);
	}
	//! End Method OpenAmqpConnection

	// @description Opens an Amqp connection to Queue listeners.  Takes the ConsumeQueueName, and connects to it.
	// Whenever ConnectToAmqpServer is called while not accepting messages, the queue is declared before it's consumed.
	protected override void ConnectToAmqpServer()
	{
		// if the queue is not currently open
		if(false == m_IsAcceptingMessages)
		{		
			// Declare the queue.
			AMQPManager.Instance.m_Channel.QueueDeclare(m_ConsumeQueueName, false, false, false, null);
			
			// call super.
			base.ConnectToAmqpServer();

			// mark as queue opened.
			m_IsAcceptingMessages = true;
		}
	}
	//! End Method ConnectToAmqpServer
	
	
	private void StopAmqpConsumer()
	{
		if(true == m_IsAcceptingMessages)
		{
			AMQPManager.StopConsumer(m_ConsumeQueueName);
			
			m_IsAcceptingMessages = false;
		}
	}
	//! End Method StopAmqpConsumer
	
	
	protected override void ProcessMessage(AMQPMessages.MessageType messageType, BasicDeliverEventArgs message)
	{
		// Only RequestServer messages start an instance; other types are only logged.
		if(messageType == AMQPMessages.MessageType.RequestServer) 
		{
			RequestServerMessage rqData = AMQPManager.DeserializeMessage<RequestServerMessage>(message);
			StartInstance(rqData);
		}
		else 
		{
			Debug.LogWarning("Unexpected Message Type received: " + messageType.ToString());
		}
	}
	
	private void LoadConfigFile()
	{
		string config = ConfigHelper.GetInstancerConfig();
		// Any exception while reading or applying a setting, including a number that fails to
		// parse, ends reading with the same log line. Settings applied before it stay in effect.
		try 
		{
			System.IO.StreamReader sr = System.IO.File.OpenText(config);
			if (sr != null)
			{
				string settings;
				while (!sr.EndOfStream)
				{
					settings = sr.ReadLine();
					// Lines are split on '=', and only lines with exactly one '=' are applied. A
					// value containing '=' is ignored, along with blank lines and other text.
					string[] values = settings.Split('=');
					if (values.Length == 2)
					{
						ProcessConfigSetting(values[0], values[1]);
					}
				}
				sr.Close();
			}
		}
		catch (Exception) 
		{
			Debug.Log("No server config file found:" + config);
		}
		
		// Applied whether or not the file was read.
		Application.targetFrameRate = m_TargetFrameRate;
	}
	
	private void ProcessConfigSetting(string command, string setting)
	{
		switch (command)
		{
		case "FrameRate": m_TargetFrameRate = int.Parse(setting); break;
		case "AmqpHost": m_AmqpHost = setting; break;
		case "AmqpPort": m_AmqpPort = int.Parse(setting); break;
		case "AmqpUsername": m_AmqpUsername = setting; break;
		case "AmqpPassword": m_AmqpPassword = setting; break;
		case "ServerMinProcessor": m_ServerMinProcessor = int.Parse(setting); break;
			
		case "ExePathFormat": m_ExePathFormat = setting; break;
		case "ExeArguments": m_ExeArguments = setting; break;
			
		// Only the exact strings true or 1 enable the watchdog.
		case "Watchdog": m_WatchDog.SetEnabled(setting == "true" || setting == "1"); break;
		case "WatchdogCheckInterval": m_WatchDog.SetCheckInterval(float.Parse (setting)); break;
		case "WatchdogMaxTime": m_WatchDog.SetMaxTime(int.Parse (setting)); break;
		case "WatchdogPrefix": m_WatchDog.SetFilePrefix(setting); break;
		}
	}
	
	private void StartInstance(RequestServerMessage request)
	{
		// The platform picks the build folder as MOBILE or PC.
		string platform = (PlatformExtraInfo.IsMobile(request.Platform) == true) ? "MOBILE" : "PC";
		
		// The version is placed into a file path, so it is rejected unless it is a single folder
		// name.
		if(IsPlainPathSegment(Convert.ToString(request.Version)) == false)
		{
			Debug.LogError("Requested version is not a valid folder name: " + request.Version);
			return;
		}
		
		// {0} is the platform and {1} the version. Example: a format Builds/{0}/{1}/Game.exe with
		// platform PC and version 12 gives Builds/PC/12/Game.exe.
		string exe = string.Format(m_ExePathFormat, platform, request.Version);
		
		if(System.IO.File.Exists(exe) == false)
		{
			Debug.LogError("Path to exe is not valid: " + exe);
			return;
		}
		
		// Config arguments come first, then the request's own arguments, separated by one space.
		string args = m_ExeArguments + " " + request.GetArgumentString();
		
		Debug.Log("Starting instance of: " + exe + " " + args);
		
		Process instanceProc = new Process();
		instanceProc.StartInfo.FileName = exe;
		// The working directory is the executable's folder, so relative paths in the instance
		// resolve there.
		instanceProc.StartInfo.WorkingDirectory = System.IO.Path.GetDirectoryName(exe);
		instanceProc.StartInfo.Arguments = args;
		instanceProc.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
		instanceProc.Start();
	}
	//! End Method StartInstance
	
	private static bool IsPlainPathSegment(string segment)
	{
		// Rejects null and the dot segments, then any invalid file-name character, slash,
		// backslash or colon.
		if(segment == null || segment == "." || segment == "..")
		{
			return false;
		}
		
		return segment.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0
			&& segment.IndexOf('/') < 0
			&& segment.IndexOf('\\') < 0
			&& segment.IndexOf(':') < 0;
	}
	
	private void CheckResources()
	{
		float cpu = GetCpuLoad();
		// Example with the default of 10: a load of 95 gives 105 and stops consuming, while 90
		// gives exactly 100 and keeps or resumes consuming.
		if(cpu + m_ServerMinProcessor > 100)
		{
			StopAmqpConsumer();
		}
		else
		{
			// Calling this on every check does nothing while messages are already being accepted.
			ConnectToAmqpServer();
		}
	}
	
	
    private float GetCpuLoad()
	{
		string LoadResult = null; 
		string execString = null; 
		execString = ConfigHelper.GetConfig("ServerFiles/getcpuload.bat");
		LoadResult = FileUtils.RunExternalExe(execString); 
		LoadResult = LoadResult.Trim(); 
		// Takes the last space-separated token of the script's trimmed output as the load.
		// Example: output Load 42 parses as 42.
		string[] LoadArr = LoadResult.Split(' '); 
 		LoadResult = LoadArr[LoadArr.Length - 1].Trim();
		
 		return float.Parse(LoadResult);
	}
}
