using UnityEngine;

/// <summary>
/// A queued path request that carries either a Node pair or an ANode pair, depending on the
/// constructor used.
/// </summary>
public class QueueItem {
	public Node startNode;													/// Starting Node
	public Node endNode;													/// Ending Node
	public ANode startANode;												/// Starting ANode
	public ANode endANode;													/// Ending ANode
	public Vector3 startPoint;												/// Point that funnels to start at
	public Vector3 endPoint;												/// Point that funnels will end at
	public SetPathCallback callBackFunc;									/// Function to call on completion
	
	/// <summary>
	/// Queue Item for Nodes
	/// </summary>
	/// <param name="n1">
	/// Starting <see cref="Node"/>
	/// </param>
	/// <param name="n2">
	/// Ending <see cref="Node"/>
	/// </param>
	/// <param name="p1">
	/// Start <see cref="Vector3"/>
	/// </param>
	/// <param name="p2">
	/// End <see cref="Vector3"/>
	/// </param>
	/// <param name="func">
	/// SetPath callback <see cref="SetPathCallback"/>
	/// </param>
	public QueueItem (Node n1, Node n2, Vector3 p1, Vector3 p2, SetPathCallback func)
	{
		// startANode and endANode stay null for a Node request.
		startNode = n1;
		endNode = n2;
		startPoint = p1;
		endPoint = p2;
		callBackFunc = func;
	}
	
	
	/// <summary>
	/// Queue Item for ANodes
	/// </summary>
	/// <param name="n1">
	/// Starting <see cref="ANode"/>
	/// </param>
	/// <param name="n2">
	/// Ending <see cref="ANode"/>
	/// </param>
	/// <param name="p1">
	/// Start <see cref="Vector3"/>
	/// </param>
	/// <param name="p2">
	/// End <see cref="Vector3"/>
	/// </param>
	/// <param name="func">
	/// SetPath callback <see cref="SetPathCallback"/>
	/// </param>
	public QueueItem (ANode n1, ANode n2, Vector3 p1, Vector3 p2, SetPathCallback func)
	{
		// startNode and endNode stay null for an ANode request.
		startANode = n1;
		endANode = n2;
		startPoint = p1;
		endPoint = p2;
		callBackFunc = func;
	}
}
