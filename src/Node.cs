using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A point of the path graph, with its neighbours and the cost of reaching each. Scores and list
/// state belong to the current search; PathFinderC clears them before the next.
/// </summary>
public class Node
{
	public int ID;

	public Vector3 pos;

	/// <summary> False where the ground is blocked. </summary>
	public bool walkable = true;

	/// <summary> The connected area the node belongs to; 0 until sections are assigned. </summary>
	public int section = 0;

	/// <summary> The ANode (cluster) holding this node; -1 until clusters are built. </summary>
	public int aNodeID = -1;

	public Node[] neighbourNode = new Node[0];

	/// <summary> Cost of reaching each neighbour, by the same index as neighbourNode. </summary>
	public float[] neighbourCost = new float[0];

	/// <summary> The clusters next to this node's own. </summary>
	public List<int> neighbourANodeID = new List<int>();

	public Node parent;
	public float scoreG;
	public float scoreH;
	public float scoreF;
	public float tempScoreG;
	public _ListState listState = _ListState.Unassigned;

	public Node(Vector3 pos, int id)
	{
		this.pos = pos;
		this.ID = id;
	}

	public void SetNeighbour(List<Node> neighbours, List<float> costs)
	{
		neighbourNode = neighbours.ToArray();
		neighbourCost = costs.ToArray();
	}

	/// <summary>
	/// A* step from this node: a neighbour in no list gets its scores and this node as parent;
	/// one already open is re-parented when the way through this node is cheaper. Closed ones
	/// are left alone.
	/// </summary>
	public void ProcessNeighbour(Vector3 targetPos)
	{
		for (int i = 0; i < neighbourNode.Length; i++)
		{
			Node neighbour = neighbourNode[i];
			float cost = (i < neighbourCost.Length) ? neighbourCost[i] : Vector3.Distance(pos, neighbour.pos);
			if (neighbour.listState == _ListState.Unassigned)
			{
				neighbour.scoreG = scoreG + cost;
				neighbour.scoreH = Vector3.Distance(neighbour.pos, targetPos);
				neighbour.scoreF = neighbour.scoreG + neighbour.scoreH;
				neighbour.parent = this;
			}
			else if (neighbour.listState == _ListState.Open)
			{
				tempScoreG = scoreG + cost;
				if (neighbour.scoreG > tempScoreG)
				{
					neighbour.parent = this;
					neighbour.scoreG = tempScoreG;
					neighbour.scoreF = neighbour.scoreG + neighbour.scoreH;
				}
			}
		}
	}
}

/// <summary> How the path graph is built: grid cells, grid cells grouped in clusters, or waypoints joined by sight lines (Theta searches a grid in straight runs). </summary>
public enum _GraphType { Grid, AGrid, Line, Theta }

/// <summary> Where a node stands in a search. </summary>
public enum _ListState { Unassigned, Open, Close }

/// <summary> Receives a found path (empty when there is none). </summary>
public delegate void SetPathCallback(List<Vector3> path);
