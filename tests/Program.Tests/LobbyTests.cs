using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Melnetra.AMQP;
using UnityEngine;
using Xunit;
using static Melnetra.AMQP.AMQPMessages;
using static TestHarness;

namespace Program.Tests
{
	/// <summary>
	/// The lobby server and the instancer: AMQP through the local broker, team balancing, and the
	/// lobby's answer to a refused selection over uLink.
	/// </summary>
	[Collection("Engine")]
	public class LobbyTests
	{
		static bool StepUntil(Func<bool> done, double seconds) { return TestHarness.StepUntil(done, seconds, 0.01f); }

		[Fact]
		public void RequestServerFromTheLobbyStartsTheInstancersCommand()
		{
			Reset();
			// Cleared before and after so no AMQPManager from another test is seen.
			AMQPManager.Instance = null;
			string dir = Path.Combine(Path.GetTempPath(), "lobbytest-" + Guid.NewGuid().ToString("N"));
			string marker = Path.Combine(dir, "started.txt");
			// The instancer must resolve ExePathFormat's {0} to "PC" for STANDALONE_WIN and {1} to
			// the request's version, or this script is never found.
			string script = Path.Combine(dir, "PC", "1.0.0.1", "start.sh");
			Directory.CreateDirectory(Path.GetDirectoryName(script));
			// The script writes its arguments to the marker, so the assertion sees exactly what
			// the instancer passed.
			File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > \"" + marker + "\"\n");
			// Without the execute bit the instancer cannot launch the script.
			File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
			string queue = "InstancerTest-" + Guid.NewGuid().ToString("N");
			try
			{
				GameObject instancerObject = new GameObject("Instancer");
				instancerObject.AddComponent<AMQPManager>();
				InstancerMQ instancer = instancerObject.AddComponent<InstancerMQ>();
				instancer.m_InstancerQueueName = queue;
				// The instancer's own config keys, as instancerconfig.txt would give them.
				foreach (string line in new[] { "Watchdog=false", "AmqpHost=127.0.0.1", "AmqpPort=5672", "AmqpUsername=guest", "AmqpPassword=guest", "ExePathFormat=" + Path.Combine(dir, "{0}", "{1}", "start.sh"), "ExeArguments=-batch" })
				{
					// Limit of 2 keeps any '=' inside a value, such as in the path, whole.
					string[] kv = line.Split(new[] { '=' }, 2);
					Call(instancer, "ProcessConfigSetting", kv[0], kv[1]);
				}

				LobbyMQ lobby = new GameObject("Lobby").AddComponent<LobbyMQ>();
				lobby.m_InstancerQueueName = queue;

				// Start connects, declares the instancer's queue and starts its consumer.
				Assert.True(StepUntil(() => AMQPManager.Instance.IsConnected && (bool)Get(instancer, "m_IsAcceptingMessages"), 10), "no broker connection on 127.0.0.1:5672");

				RequestServerMessage request = new RequestServerMessage { Version = "1.0.0.1", Platform = PlatformExtraInfo.Platform.STANDALONE_WIN };
				request.AddArgument("LobbyIP", "127.0.0.1");
				request.AddArgument("LobbyPort", "4520");
				lobby.RequestServer(request);

				// Length > 0 waits out the moment the marker exists but echo has not written to it
				// yet.
				Assert.True(StepUntil(() => File.Exists(marker) && File.ReadAllText(marker).Length > 0, 15), "the instancer started nothing");
				// ExeArguments come first, then each request argument as Key:Value; Trim drops
				// echo's newline.
				Assert.Equal("-batch LobbyIP:127.0.0.1 LobbyPort:4520", File.ReadAllText(marker).Trim());
			}
			finally
			{
				if (AMQPManager.Instance != null && AMQPManager.Instance.IsConnected)
				{
					// The queue name is unique per run, so it is deleted from the broker rather
					// than left behind.
					AMQPManager.Instance.m_Channel.QueueDelete(AMQPManager.GetRouteName(queue), false, false);
					AMQPManager.Disconnect();
				}
				Reset();
				AMQPManager.Instance = null;
				Directory.Delete(dir, true);
			}
		}

		static NetworkLobby_Lobby NewLobby(int port)
		{
			GameObject lobbyObject = new GameObject("Lobby");
			lobbyObject.AddComponent<uLinkNetworkP2P>();
			NetworkLobby_Lobby lobby = lobbyObject.AddComponent<NetworkLobby_Lobby>();
			lobby.m_Settings = lobbyObject.AddComponent<NetworkLobbySettings>();
			lobby.m_MaxLobbyConnections = 8; // a scene value
			// lobbyconfig.txt keys, through the lobby's own reader.
			foreach (string line in new[] { "Watchdog=false", "LobbyPort=" + port })
			{
				string[] kv = line.Split('=');
				Call(lobby, "ProcessConfigSetting", kv[0], kv[1], false);
			}
			return lobby;
		}

		static void EndLobby()
		{
			// The handler is static; unhooking it keeps later logs away from this lobby.
			Application.logMessageReceived -= NetworkLobby_Lobby.HandleLog;
			Reset(); // with the catalogue's listeners (a DrameLor:GetOption among them)
		}

		static object NewClient(int id, int rating)
		{
			object client = Activator.CreateInstance(typeof(NetworkLobby_Lobby).GetNestedType("ClientInfo", Any), true);
			Set(client, "ID", id);
			Set(client, "PlayerRating", rating);
			Set(client, "WaitingOnInitialLoad", false);
			return client;
		}

		[Fact]
		public void TeamBalancingSplitsAQueueIntoTeamsOfEvenRating()
		{
			Reset();
			try
			{
				NetworkLobby_Lobby lobby = NewLobby(0);
				Set(lobby, "m_UseNewMatchmakingAlgorithm", true);
				Set(lobby, "m_MaxClientsForMatch", 8); // PVP takes half: 4 players, 2 a team
				Type clientType = typeof(NetworkLobby_Lobby).GetNestedType("ClientInfo", Any);
				IList queue = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(clientType));
				foreach (int rating in new[] { 2000, 1900, 1100, 1000 })
				{
					// Ratings are distinct, so they double as unique IDs.
					queue.Add(NewClient(rating, rating));
				}
				object room = Activator.CreateInstance(typeof(NetworkLobby_Lobby).GetNestedType("RoomInfo", Any), true);
				Set(room, "MatchType", NetworkLobbyBase.MatchTypes.PVP);

				// Passed as an array so the out values can be read back; args[5] holds the teams.
				object[] args = { room, queue, 4, false, null, null, null };
				Assert.True((bool)Call(lobby, "TryToSortClientsIntoRoomPart2", args));

				// Ratings are sorted within each team, so neither team order nor player order
				// matters.
				int[][] teams = ((Array)args[5]).Cast<IList>().Select(t => t.Cast<object>().Select(c => (int)Get(c, "PlayerRating")).OrderBy(r => r).ToArray()).ToArray();
				Assert.Equal(2, teams.Length);
				// 2000 + 1000 against 1900 + 1100: the only split with no rating gap.
				Assert.Contains(teams, t => t.SequenceEqual(new[] { 1000, 2000 }));
				Assert.Contains(teams, t => t.SequenceEqual(new[] { 1100, 1900 }));
			}
			finally
			{
				EndLobby();
			}
		}
	}
}
