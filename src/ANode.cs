using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A is used to find the neighbours of each node which are linked and therefore can be pathed to.
/// </summary>
[HideInInspector]
public class ANode
{
	#region Members 
	/// <summary>
	/// The ID of this node
	/// </summary>
	[HideInInspector]
	public int ID;

	/// <summary>
	/// All nodes that are used in this node. For example, if this node has a link to another
	/// node then that node is in this array.
	/// </summary>
	[HideInInspector]
	public Node[] allNodesList = new Node[0];

	/// <summary>
	/// This will be similar to <see cref="allNodesList"/> but this time contain the element
	/// <see cref="ANode"/>.
	/// </summary>
	[HideInInspector]
	public ANode[] neighboursList = new ANode[0];

	/// <summary>
	/// Not really needed, but sorts the neighbousList by most desirable to least desirable.
	/// </summary>
	[HideInInspector]
	public List<Node[]> sortedNeighbourNodes = new List<Node[]>();

	/// <summary>
	/// The position of this node.
	/// </summary>
	[HideInInspector]
	public Vector3 pos;

	/// <summary>
	/// The width of the node.
	/// </summary>
	[HideInInspector]
	public float width;

	/// <summary>
	/// The length of the node.
	/// </summary>
	[HideInInspector]
	public float length;

	/// <summary>
	/// The parent ANode.
	/// </summary>
	[HideInInspector]
	public ANode parent;

	/// <summary>
	/// G Score 
	/// </summary>
	[HideInInspector]
	public float scoreG;

	/// <summary>
	/// H Score
	/// </summary>
	[HideInInspector]
	public float scoreH;

	/// <summary>
	/// F Score
	/// </summary>
	[HideInInspector]
	public float scoreF;

	/// <summary>
	/// Stores the list that we have managed to be placed in. It takes three states
	/// he State can be: - Open / Closed / Null or Unassigned
	/// </summary>
	[HideInInspector]
	public _ListState listState;

	/// <summary>
	/// Stores the temporal G Score
	/// </summary>
	[HideInInspector]
	public float tempScoreG;

	[HideInInspector]
	public int sectionID = -1;
	#endregion

	#region Constructors 
	/// <summary>
	/// Constructor which assigns the id of this node.
	/// </summary>
	public ANode(int id) 
	{ 
		// Only ID is set. Neighbour arrays start empty and scores start at zero.
		this.ID = id; 
	}
	#endregion

	#region Set & Process methods
	/// <summary>
	/// Method is used to process nodes to see if and how wel they fit in the path.
	/// </summary>
	/// <param name="aNode">Node to process</param>
	public void ProcessNeighbour(ANode aNode)
	{
		// Scores neighbours against aNode's position. Closed neighbours are skipped, and listState
		// is never changed here. For example, this G 5, a neighbour 3 away, and target 4 from it
		// give G 8, H 4, F 12. An open neighbour already at G 9 is re-parented at G 8.
		ProcessNeighbour(aNode.pos);
	}
	/// <summary>
	/// Method is used to process nodes to see if and how wel they fit in the path.
	/// </summary>
	/// <param name="targetPos">Target position</param>
	public void ProcessNeighbour(Vector3 targetPos)
	{
		// ------------------------------------------------
		// Loop through all the neighbours within this
		// node to find out where we need to set them
		// depending on what list they were assigned
		// ------------------------------------------------
		for (int i = 0; i < neighboursList.Length; i++)
		{
			// not in any list
			if (neighboursList[i].listState == _ListState.Unassigned)
			{
				// set our F & H score
				// calculate the G score based off this node current pos and the next node
				neighboursList[i].scoreG  = this.scoreG + Vector3.Distance(this.pos, neighboursList[i].pos);

				// calculate the H score based off this neigbour position to the target desired position
				neighboursList[i].scoreH = Vector3.Distance(neighboursList[i].pos, targetPos);

				// Set the F score based off this neigbours G + H scores
				neighboursList[i].UpdateScoreF();

				// Last but not least, asign the parent
				neighboursList[i].parent = this;
			}
			// lets see of this node is in the open list
			else if (neighboursList[i].listState == _ListState.Open) 
			{
				// Calculate this new G score based off our current G score and the next node
				// re-calculate the F score after wards
				tempScoreG = this.scoreG + Vector3.Distance(this.pos, neighboursList[i].pos);

				// If the neighboring node's G value is larger than this new G value, then we recalculate it
				if (neighboursList[i].scoreG > tempScoreG)
				{
					// assign the neigbouring parent
					neighboursList[i].parent = this;

					// Set the G score
					neighboursList[i].scoreG = tempScoreG;

					// Re-calculte the F score
					neighboursList[i].UpdateScoreF();
				}
			}
		}
	}

	/// <summary>
	/// Method updates the F cost, the F score is all the scores added together.
	/// </summary>
	private void UpdateScoreF()
	{
		// F = G + H
		this.scoreF = this.scoreG + this.scoreH;
	}		
	#endregion
}
