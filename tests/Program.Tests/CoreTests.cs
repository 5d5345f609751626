using System;
using UnityEngine;
using Xunit;

public class CoreTests
{
	// A ship and one of its parts, each with the project's Respawn component, which keeps a
	// respawn time reduction that "AddRespawnTimeReduce" adds to and "GetRespawnTimeReduction" reads.
	private static GameObject MakeShipWithPart(out GameObject part)
	{
		GameObject ship = new GameObject("CoreTestShip");
		ship.AddComponent<Respawn>();
		part = new GameObject("CoreTestPart");
		part.transform.parent = ship.transform;
		part.AddComponent<Respawn>();
		return ship;
	}

	[Fact]
	public void BroadcastReachesListenersOnObjectAndChildrenAndFillsRefArgument()
	{
		GameObject part;
		GameObject ship = MakeShipWithPart(out part);
		try
		{
			float add = 2.5f;
			Assert.True(Messenger<float>.Broadcast(ship, "AddRespawnTimeReduce", ref add));

			// The ship's listener fills the caller's argument.
			float reduction = 0f;
			Assert.True(ship.Broadcast("GetRespawnTimeReduction", ref reduction, true));
			Assert.Equal(2.5f, reduction);

			// The child heard the first broadcast as well.
			reduction = 0f;
			Assert.True(Messenger<float>.Broadcast(part, MsgKeys.GetRespawnTimeReduction, ref reduction));
			Assert.Equal(2.5f, reduction);

			// With ignoreChildren the child is left out.
			Assert.True(Messenger<float>.Broadcast(ship, "AddRespawnTimeReduce", ref add, true));
			reduction = 0f;
			Messenger<float>.Broadcast(part, MsgKeys.GetRespawnTimeReduction, ref reduction);
			Assert.Equal(2.5f, reduction);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(ship);
		}
	}

	[Fact]
	public void BroadcastWithAnotherSignatureThrows()
	{
		GameObject part;
		GameObject ship = MakeShipWithPart(out part);
		try
		{
			int wrong = 1;
			Exception ex = Assert.ThrowsAny<Exception>(() => Messenger<int>.Broadcast(ship, MsgKeys.GetRespawnTimeReduction, ref wrong));
			Assert.Contains("different signature", ex.Message);
			Assert.Throws<InvalidCastException>(() => Messenger<int>.BroadcastToAllListeners(MsgKeys.GetRespawnTimeReduction, ref wrong));
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(ship);
		}
	}

	[Fact]
	public void ListenersAreGoneAfterDisable()
	{
		GameObject part;
		GameObject ship = MakeShipWithPart(out part);
		ship.SetActive(false);
		try
		{
			float reduction = 0f;
			Assert.False(Messenger<float>.Broadcast(ship, MsgKeys.GetRespawnTimeReduction, ref reduction));
			Assert.False(Messenger<float>.BroadcastToAllListeners(MsgKeys.GetRespawnTimeReduction, ref reduction));
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(ship);
		}
	}
}
