/*
 * Forwards process-start and process-kill requests, received as messages, to a local named-pipe
 * service. Each request copies its data into a ThreadParam and starts a new thread running
 * ThreadStartClient. That thread connects, writes one message and closes, so the caller never
 * waits on the pipe. Nothing is read back, and a failed connection drops the request silently.
 */
using UnityEngine;
using System.IO;
using System.IO.Pipes;
using System.Threading;

public class InstanceServerCommunicator : MonoBehaviour
{
	public string PipeName = "InstanceServerService";

	/// <summary>
	/// Message keys that other objects broadcast to trigger the two requests.
	/// </summary>
	public static string MsgRequestNewProcess = "InstanceServer::RequestNewProcess";
	public static string MsgRequestKillProcess = "InstanceServer::RequestKillProcess";
	
	protected class ThreadParam
	{
		public string pipeName;
		public PipeMessages message;
		public string sdata;
		public bool bdata;
	}
	
	/// <summary>
	/// Written as an int at the start of each pipe message, so the service must use the same
	/// numbering.
	/// </summary>
	public enum PipeMessages
	{
		SHUTDOWN = 0,
		ADD_PROCESS,
		KILL_PROCESS,
	}
	

	
	public void OnEnable() 
	{
		Messenger<string, bool>.AddListener(gameObject, MsgRequestNewProcess, OnRequestNewProcess);
		Messenger<string>.AddListener(gameObject, MsgRequestKillProcess, OnRequestKillProcess);
	}
	

	public void OnDisable()
	{
		Messenger<string, bool>.RemoveListener(gameObject, MsgRequestNewProcess, OnRequestNewProcess);
		Messenger<string>.RemoveListener(gameObject, MsgRequestKillProcess, OnRequestKillProcess);
	}
	

	public void OnRequestNewProcess(ref string configID, ref bool permanent)
	{		
		Utilities.LogDate("InstanceServerCommunicator: Requesting New Process (" + configID + ")...");
		ThreadParam param = new ThreadParam();
		param.pipeName = this.PipeName;
		param.message = PipeMessages.ADD_PROCESS;
		param.sdata = configID;
		param.bdata = permanent;
		// The thread receives only the ThreadParam; the static ThreadStartClient reads nothing
		// from this component.
		Thread thread = new Thread(new ParameterizedThreadStart(ThreadStartClient));
		thread.Start(param);
	}


	public void OnRequestKillProcess(ref string processID)
	{		
		Utilities.LogDate("InstanceServerCommunicator: Requesting Kill Process (" + processID + ")...");
		ThreadParam param = new ThreadParam();
		param.pipeName = this.PipeName;
		param.message = PipeMessages.KILL_PROCESS;
		param.sdata = processID;
		Thread thread = new Thread(new ParameterizedThreadStart(ThreadStartClient));
		thread.Start(param);
	}
	

	public static void ThreadStartClient (object obj) 
	{
		ThreadParam param = (ThreadParam)obj;
		
		using(NamedPipeClientStream pipeClient = new NamedPipeClientStream(param.pipeName)) 
		{
			try 
			{ 
				// Waits up to 3000 milliseconds. A timeout or other failure is swallowed and then
				// caught by the IsConnected check below.
				pipeClient.Connect(3000); 
			}
			catch {}; // catch timeout
			
			if(pipeClient.IsConnected == false)
			{
				return;
			}
			
			using(BinaryWriter file = new BinaryWriter(pipeClient))
			{
				// Message layout is the int code, then a length-prefixed string and a bool for
				// ADD_PROCESS, or just the string for KILL_PROCESS. SHUTDOWN writes the code
				// alone.
				file.Write((int)param.message);
				
				switch(param.message)
				{
				case PipeMessages.ADD_PROCESS:
					file.Write(param.sdata);
					file.Write(param.bdata);
					break;
				case PipeMessages.KILL_PROCESS:
					file.Write(param.sdata);
					break;
				}
				
				// Disposing the writer after this also closes the pipe stream.
				file.Flush();
			}
		}
	}
}
