/*
 * Finds paths between world points on the graph that NodeGeneratorC builds, and delivers each path
 * as a list of points through a SetPathCallback. GetPath first tests whether a straight route
 * exists. If not, it snaps both points to graph nodes, using a grid cell lookup, a line-of-sight
 * scan or ANode containment, and may move the end into the start's section. It then either starts
 * a Search or SearchA coroutine or appends a QueueItem to a static queue, which Update drains one
 * request per frame. The coroutines run A* over an open list ordered with BinaryHeap, yield to
 * later frames under a time and expansion budget, build and smooth the point list, call the
 * callback, and then clear every node's listState and parent. The searching flag and the static
 * pathFinder instance set in Awake carry this shared state, so only one search runs at a time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PathFinderC : MonoBehaviour
{
	/// <summary>
	/// Smoothing mode passed to PathSmoothing.SmoothPath on each smoothing pass over a built path.
	/// </summary>
	public _PathSmoothing pathSmoothing = _PathSmoothing.MeanLOS;
	/// <summary>
	/// When start and end snap to different sections, true sends the search to the nearest node in
	/// the start's section, and false returns an empty list through the callback.
	/// </summary>
	public bool searchToNearestCluster = true;
	/// <summary>
	/// Number of open-list pops a search makes before it yields to the next frame; the test is
	/// "greater than", so one frame can pop one more than this.
	/// </summary>
	public int searchLimitPerFrame = 3000;
	/// <summary>
	/// Set from the start of a Search or SearchA coroutine until after its callback and reset;
	/// while it is set, GetPath queues requests and Update does not dequeue, so two searches never
	/// share node state.
	/// </summary>
	private bool searching = false;

	/// <summary>
	/// Single instance set in Awake; static GetPath reaches the instance fields and StartCoroutine
	/// through it.
	/// </summary>
	private static PathFinderC pathFinder;
	public bool showDebugMessage = false;

	/// <summary>
	/// Seconds of real time from thisFrameStartTime to the last measurement a coroutine took; a
	/// value over 0.01 blocks new searches and makes coroutines yield.
	/// </summary>
	private float thisFrameSearchedTime = 0;

	/// <summary>
	/// Real-time stamp taken at the end of each Update and used as the frame's base for
	/// thisFrameSearchedTime.
	/// </summary>
	private float thisFrameStartTime = 0;
	
	private void Awake()
	{
		pathFinder = this;
	}
	
	/// <summary>
	/// Pending requests shared by all callers; Update removes from index 0, so requests are served
	/// first in, first out.
	/// </summary>
	static List<QueueItem> queue = new List<QueueItem>();
	private void Update()
	{
		// At most one queued request starts per frame, and only if no search is active and the
		// last measured search time is under 0.01 s.
		if (queue.Count > 0 && !searching && pathFinder.thisFrameSearchedTime < 0.01f )
		{
			// Theta, Grid and Line use the Node fields of the queue item, and AGrid uses its ANode
			// fields.
			if (NodeGeneratorC.GetGraphType() == _GraphType.Theta || NodeGeneratorC.GetGraphType() == _GraphType.Grid || NodeGeneratorC.GetGraphType() == _GraphType.Line)
			{
				QueueItem q = queue[0];
				
				GetPathQueue(q.startNode, q.endNode, q.startPoint, q.endPoint, q.callBackFunc);
				queue.RemoveAt(0);
			}
			else if (NodeGeneratorC.GetGraphType() == _GraphType.AGrid)
			{
				QueueItem q = queue[0];
				
				GetPathQueue(q.startANode, q.endANode, q.startPoint, q.endPoint, q.callBackFunc);
				queue.RemoveAt(0);
			}
		}
		
		// The budget check above reads the value coroutines left since the previous Update; these
		// two lines start a fresh measurement for coroutines that resume later in this frame.
		thisFrameStartTime = Time.realtimeSinceStartup;
		thisFrameSearchedTime = 0;
	}
	
	
	//GetNearestNode
	#region GetNearestNodeThings

	public static bool IsPointWithinANode(Vector3 point, ANode aNode)
	{
		// An ANode covers a rectangle centred on pos, with width along X and length along Z, and Y
		// is ignored; for example pos.x 10 and width 4 give an X range of 8 to 12, edges included.
		float aNodeMaxX = aNode.pos.x + aNode.width / 2;
		float aNodeMinX = aNode.pos.x - aNode.width / 2;
		float aNodeMaxZ = aNode.pos.z + aNode.length / 2;
		float aNodeMinZ = aNode.pos.z - aNode.length / 2;

		if (point.x >= aNodeMinX && point.x <= aNodeMaxX && point.z >= aNodeMinZ && point.z <= aNodeMaxZ)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Maps the point to the cell index posX * gridNumberZ + posZ, the same column layout
	/// GetNearestNode uses, and reads the flat walkable flag array rather than Node objects; points
	/// outside the grid area return false.
	/// </summary>
	public static bool IsWithinWalkableAreaA(Vector3 point)
	{
		Area gridArea = NodeGeneratorC.GetGridArea();
		float gridSize = NodeGeneratorC.GetGridSize();
		bool[] walkableNodeList = NodeGeneratorC.GetWalkableList();
		
		// Ceil counts a partial cell at the edge; for example widthZ 10 and gridSize 3 give 4
		// cells per column.
		int gridNumberZ = (int)Mathf.Ceil(gridArea.widthZ / gridSize);
		
		if (point.x >= gridArea.startX && point.x <= gridArea.startX + gridArea.widthX && point.z >= gridArea.startZ && point.z <= gridArea.startZ + gridArea.widthZ)
		{
			int posX = (int)((point.x - gridArea.startX) / gridSize);
			int posZ = (int)((point.z - gridArea.startZ) / gridSize);
			// For example, with grid start (0, 0), gridSize 1 and gridNumberZ 4, the point (2.5,
			// y, 1.2) gives posX 2, posZ 1 and ID 9.
			int ID = posX * gridNumberZ + posZ;
			
			if (ID > 0 && ID < walkableNodeList.Length)
			{
				if (walkableNodeList[ID] == true)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Same cell lookup as IsWithinWalkableAreaA, but it reads the walkable flag on the Node graph.
	/// </summary>
	public static bool IsWithinWalkableArea(Vector3 point)
	{
		Area gridArea = NodeGeneratorC.GetGridArea();
		float gridSize = NodeGeneratorC.GetGridSize();
		Node[] nodeGraph = NodeGeneratorC.GetNodeGraph();
		
		int gridNumberZ = (int)Mathf.Ceil(gridArea.widthZ / gridSize);
		
		if (point.x >= gridArea.startX && point.x <= gridArea.startX + gridArea.widthX && point.z >= gridArea.startZ && point.z <= gridArea.startZ + gridArea.widthZ)
		{
			int posX = (int)((point.x - gridArea.startX) / gridSize);
			int posZ = (int)((point.z - gridArea.startZ) / gridSize);
			int ID = posX * gridNumberZ + posZ;
			if (ID > 0 && ID < nodeGraph.Length)
			{
				point.y = nodeGraph[ID].pos.y;
				if (nodeGraph[ID].walkable == true)
				{
					return true;
				}
			}
		}
		
		return false;
	}

	/// <summary>
	/// Returns the node in the point's cell if that node is walkable; otherwise it searches square
	/// rings of growing size around the cell. Points outside the grid area, and cases where no ring
	/// has a walkable node, fall back to a full scan with GetNearestNodeBruteForce.
	/// </summary>
	public static Node GetNearestNode(Vector3 point)
	{
		Area gridArea = NodeGeneratorC.GetGridArea();
		float gridSize = NodeGeneratorC.GetGridSize();
		Node[] nodeGraph = NodeGeneratorC.GetNodeGraph();
		
		int gridNumberZ = (int)Mathf.Ceil(gridArea.widthZ / gridSize);
		int gridNumberX = (int)Mathf.Ceil(gridArea.widthX / gridSize);
		
		if (point.x >= gridArea.startX && point.x <= gridArea.startX + gridArea.widthX && point.z >= gridArea.startZ && point.z <= gridArea.startZ + gridArea.widthZ)
		{
			int posX = (int)((point.x - gridArea.startX) / gridSize);
			int posZ = (int)((point.z - gridArea.startZ) / gridSize);
			// Clamping keeps a point on the far edge, where the division gives exactly gridNumberX
			// or gridNumberZ, inside the last cell.
			int ID = Mathf.Min(posX, gridNumberX - 1) * gridNumberZ + Mathf.Min(posZ, gridNumberZ - 1);
			
			if (nodeGraph[ID].walkable == true)
			{
				return nodeGraph[ID];
			}
			else
			{
				// Rings grow up to half the larger cell count; the method returns the closest
				// walkable node of the first ring that has one, so it never compares nodes in
				// later rings.
				for (int count = 0; count < Mathf.Max(gridNumberZ / 2, gridNumberX / 2); count++)
				{
					List<Node> surroundNodes = GetSurroundingNodes(ID, count);
					float nearestDistance = float.PositiveInfinity;
					Node nearestNode = null;
					foreach(Node n in surroundNodes)
					{
						if (n.walkable == true)
						{
							float distance  = Vector3.Distance(n.pos, point);
							if (distance < nearestDistance)
							{
								nearestDistance = distance;
								nearestNode = n;
							}
						}
					}
					
					if (nearestNode != null)
						return nearestNode;
				}
			}
		}
		
		//If there is no matching choice then there is someting wrong!
		return GetNearestNodeBruteForce(point);
	}
	
	/// <summary>
	/// Returns the hollow square ring of cells around ID at a given step: iteration 0 gives the
	/// border of a 3x3 block (8 cells), and iteration 1 gives the border of a 5x5 block (16 cells).
	/// Indices outside the node array are dropped.
	/// </summary>
	public static List<Node> GetSurroundingNodes(int ID, int iteration)
	{
		List<Node> newList = new List<Node>();
		Area gridArea = NodeGeneratorC.GetGridArea();
		float gridSize = NodeGeneratorC.GetGridSize();
		Node[] nodeGraph = NodeGeneratorC.GetNodeGraph();
		
		int gridNumberZ = (int)Mathf.Ceil(gridArea.widthZ / gridSize);
		
		iteration *= 2;
		// Moves ID to the ring's first corner, back along Z and back by the same number of
		// columns; for example, iteration 1 (doubled to 2), gridNumberZ 10 and ID 55 give 55 - 2 -
		// 10 - 10 = 33, the corner of the 5x5 block around 55.
		ID = ID - (iteration / 2 + 1) - gridNumberZ * (iteration / 2) - gridNumberZ;
		
		for (int j = 0; j < iteration + 3; j++)
		{
			if (j == 0)
			{
				for (int i = 0; i < iteration + 3; i++)
				{
					int _ID = ID + i + j * gridNumberZ;
					if (_ID >= 0 && _ID < nodeGraph.Length)
					{
						newList.Add(nodeGraph[_ID]);
					}
				}
			}
			else if (j == iteration + 2)
			{
				for (int i = 0; i < iteration +3; i++)
				{
					int _ID = ID + i + j * gridNumberZ;
					if (_ID >= 0 && _ID < nodeGraph.Length)
					{
						newList.Add(nodeGraph[_ID]);
					}
				}
			}
			else
			{
				// For middle columns, a step of iteration + 2 visits only i = 0 and i = iteration
				// + 2, the two ends of the column, which leaves the ring hollow.
				for (int i = 0; i < iteration + 3; i += (iteration + 2))
				{
					int _ID = ID + i + j * gridNumberZ;
					if (_ID >= 0 && _ID < nodeGraph.Length)
					{
						newList.Add(nodeGraph[_ID]);
					}
				}
			}
		}
		
		return newList;
	}
	
	/// <summary>
	/// Returns the first ANode in graph order whose X/Z rectangle contains the point; if none
	/// contains it, it returns the ANode whose centre is nearest in 3D, which is null only for an
	/// empty graph.
	/// </summary>
	public static ANode GetNearestOccupiedANode(Vector3 point)
	{
		ANode[] graph = NodeGeneratorC.GetNodeGraphA();
		
		foreach (ANode aNode in graph)
		{
			float aNodeMaxX = aNode.pos.x + aNode.width / 2;
			float aNodeMinX = aNode.pos.x - aNode.width / 2;
			float aNodeMaxZ = aNode.pos.z + aNode.length / 2;
			float aNodeMinZ = aNode.pos.z - aNode.length / 2;

			if (point.x >= aNodeMinX && point.x <= aNodeMaxX && point.z >= aNodeMinZ && point.z <= aNodeMaxZ)
			{
				return aNode;
			}
		}
		
		float nearestDistance = float.PositiveInfinity;
		ANode nearestNode = null;
		ANode[] _graph = NodeGeneratorC.GetNodeGraphA();
		
		foreach (ANode aNode in _graph)
		{
			float distance  = Vector3.Distance(aNode.pos, point);
			
			if (distance < nearestDistance)
			{
				nearestDistance = distance;
				nearestNode = aNode;
			}
		}
		
		return nearestNode;
	}
	
	/// <summary>
	/// Keeps the closest walkable node that a Physics.Linecast from the point reaches without a
	/// hit; it returns null when none is visible, and GetPath then falls back to
	/// GetNearestNodeBruteForce.
	/// </summary>
	public static Node GetNearestNodeLine(Vector3 point)
	{
		float nearestDistance = float.PositiveInfinity;
		float distance = float.PositiveInfinity;
		Node nearestNode = null;
		Node[] graph = NodeGeneratorC.GetNodeGraph();
		
		foreach (Node node in graph)
		{
			if (node.walkable == true)
			{
				if (!Physics.Linecast(point, node.pos))
				{
					distance  = Vector3.Distance(point, node.pos);
					if (distance < nearestDistance)
					{
						nearestDistance = distance;
						nearestNode = node;
					}
				}
			}
		}
		
		return nearestNode;
	}
	
	/// <summary>
	/// Linear scan over the whole graph that ignores obstacles; it returns null only if no node is
	/// walkable.
	/// </summary>
	public static Node GetNearestNodeBruteForce(Vector3 point)
	{
		float nearestDistance = float.PositiveInfinity;
		float distance = float.PositiveInfinity;
		Node nearestNode = null;
		Node[] graph = NodeGeneratorC.GetNodeGraph();
		
		foreach (Node node in graph)
		{
			if (node.walkable == true)
			{
				distance  = Vector3.Distance(point, node.pos);
				if (distance < nearestDistance)
				{
					nearestDistance = distance;
					nearestNode = node;
				}
			}
		}
		
		return nearestNode;
	}
	
	//From current graph
	private static Node GetNearestNodeToCluster(Node targetNode, int section)
	{
		// Used to move an end node into the start's section: it returns the walkable node in that
		// section closest to targetNode, or null if the section has no such node.
		float nearestDistance = float.PositiveInfinity;
		float distance = float.PositiveInfinity;
		Node nearestNode = null;
		Node[] graph = NodeGeneratorC.GetNodeGraph();
		
		foreach (Node node in graph)
		{
			if (node.walkable == true && node.section == section)
			{
				distance  = Vector3.Distance(targetNode.pos, node.pos);
				if (distance < nearestDistance)
				{
					nearestDistance = distance;
					nearestNode = node;
				}
			}
		}
		
		return nearestNode;
	}
	
	private static ANode GetNearestANodeToCluster(Vector3 targetPos, int section)
	{
		// Same retargeting for ANodes, but measured from the raw end position rather than from a
		// snapped node, and with no walkable filter.
		float nearestDistance = float.PositiveInfinity;
		float distance = float.PositiveInfinity;
		ANode nearestNode = null;
		ANode[] graph = NodeGeneratorC.GetNodeGraphA();
		
		foreach (ANode node in graph)
		{
			if (node.sectionID == section)
			{
				distance  = Vector3.Distance(targetPos, node.pos);
				if (distance < nearestDistance)
				{
					nearestDistance = distance;
					nearestNode = node;
				}
			}
		}
		
		return nearestNode;
	}
	
	//Detect straight path between individual points
	public static bool CheckIfStraightPathExist(Vector3 p1, Vector3 p2)
	{
		// A direct route needs a sphere of agentRadius swept from p1 toward p2 to hit nothing and,
		// for Grid and AGrid graphs, every sampled point along the segment to lie on a walkable
		// cell; other graph types rely on the sweep alone.
		float nodeSize = NodeGeneratorC.GetGridSize();
		float agentRadius = NodeGeneratorC.nodeGenerator.agentRadius;
		
		Vector3 direction = p2 - p1;
		RaycastHit hit;
		if (!Physics.SphereCast(p1, agentRadius, direction, out hit, Vector3.Distance(p2, p1)))
		{
			// Samples are spaced about two cells apart, with at least one sample; for example,
			// distance 10 and grid size 1 give 5 samples at fractions 0, 0.2, 0.4, 0.6 and 0.8, so
			// p2 itself is not sampled.
			int increment = (int)Mathf.Max(1, Mathf.Ceil(Vector3.Distance(p1, p2) / (nodeSize * 2)));
			bool arePointsWalkable = false;
			
			for (int count = 0; count < increment; count++)
			{
				Vector3 currentPos = p1 + (p2 - p1) * ((float)count / (float)increment);
				
				if (NodeGeneratorC.GetGraphType() == _GraphType.Grid)
				{
					if (!IsWithinWalkableArea(currentPos))
					{
						// The flag is set as soon as one sample is not walkable, and a set flag
						// makes the method return false.
						arePointsWalkable = true;
						break;
					}
				}
				else if (NodeGeneratorC.GetGraphType() == _GraphType.AGrid)
				{
					if (!IsWithinWalkableAreaA(currentPos))
					{
						arePointsWalkable = true;
						break;
					}
				}
			}
			
			if (arePointsWalkable)
			{
				return false;
			}
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Anode is technically always different, being online, two ANode always
	/// Connecting each other with continuing "strip"of connections
	/// Hence a simpler prodecure to generate similar method to return path
	/// </summary>
	//This method is used when both startPoint and endPoint are located in the same cube
	//Invoking following proceudres shouldnt be too troubled concerning complex areas(unwalkable area...)
	//Because its the case where there is direct straight path from startPoint to endPoint
	private Vector3[] GetShortestPathWithinANode(Vector3 originPos, ANode aNode, int start, int end)
	{
		// Finds the positions of the neighbour IDs start and end in aNode.neighboursList;
		// sortedNeighbourNodes uses the same positions to hold the nodes stored for each
		// neighbour. If either ID is not a neighbour, the method returns null and SearchA adds
		// nothing for this ANode.
		int start2 = -1;
		
		for (int count2 = 0; count2 < aNode.neighboursList.Length; count2++)
		{
			if (aNode.neighboursList[count2].ID == start)
			{
				start2 = count2;
				break;
			}
		}
		
		int end2 = -1;
		
		for (int count2 = 0; count2 < aNode.neighboursList.Length; count2++)
		{
			if (aNode.neighboursList[count2].ID == end)
			{
				end2 = count2;
				break;
			}
		}
		
		if (start2 == -1 || end2 == -1)
		{
			if (showDebugMessage)
				Debug.Log("error! aNode doesnt consist the start and end ID");
			return null;
		}
		//We scan the list of start2 against the list of end2
		//start2 list should be sorted, using that trait to find the
		//shortest path between start2 node to end2 node...
		float dist = float.PositiveInfinity;
		float distToEnd = float.PositiveInfinity;
		Vector3 currentNode = Vector3.zero;
		Vector3 endPos = Vector3.zero;
		// Entry point: among the nodes stored for the start neighbour, the one nearest originPos,
		// which SearchA passes as the last point added so far.
		for (int count = 0; count < aNode.sortedNeighbourNodes[start2].Length; count++)
		{
			Node testNode = aNode.sortedNeighbourNodes[start2][count];
			
			float compareDist = Vector3.Distance(originPos, testNode.pos);
			
			if (compareDist < dist)
			{
				dist = compareDist;
				currentNode = testNode.pos;
			}
		}
		
		// Exit point: among the nodes stored for the end neighbour, the one nearest the entry
		// point.
		for (int count = 0; count < aNode.sortedNeighbourNodes[end2].Length; count++)
		{
			Node testNode = aNode.sortedNeighbourNodes[end2][count];
			
			float compareDist = Vector3.Distance(currentNode, testNode.pos);
			
			if (compareDist < distToEnd)
			{
				endPos = testNode.pos;
				distToEnd = compareDist;
			}
		}
		
		// Any other start-neighbour node that is closer to the exit than the entry point is
		// becomes an intermediate point; the last such node in list order is kept, not the
		// closest.
		Vector3 bisectedPoint = Vector3.zero;
		bool isThereBisection = false;
		//If need bisection exist, find it
		for(int count = 0; count < aNode.sortedNeighbourNodes[start2].Length; count++)
		{
			Node testNode = aNode.sortedNeighbourNodes[start2][count];
			
			if (testNode.pos != currentNode)
			{
				float compareDist = Vector3.Distance(endPos, testNode.pos);
				
				if (compareDist < distToEnd)
				{
					isThereBisection = true;
					bisectedPoint = testNode.pos;
				}
			}
		}
		
		// The result holds the entry point, then the intermediate point if one was found, then the
		// exit point, following the end-to-start order in which SearchA builds its list.
		Vector3[] points = new Vector3[2];
		
		if (isThereBisection)
		{
			points = new Vector3[] {currentNode, bisectedPoint, endPos};
		}
		else
		{
			points[0] = currentNode;
			points[1] = endPos;
		}
		
		return points;
	}
	
	private Node GetNearestNodeFromNeighbourANode(Vector3 pos, ANode source, ANode target)
	{
		// Picks, among the nodes source stores for the neighbour target, the one closest to pos;
		// if target is not in source's neighbour list, targetID stays 0 and the first neighbour's
		// nodes are used.
		float dist = float.PositiveInfinity;
		Node originNode = null;
		int targetID = 0;
		
		for (int i = 0; i < source.neighboursList.Length; i++)
		{
			if (source.neighboursList[i] == target)
			{
				targetID = i;
				break;
			}
		}
		Node[] sortedNodes = source.sortedNeighbourNodes[targetID];
		
		foreach (Node node in sortedNodes)
		{
			float compareDist = Vector3.Distance(pos, node.pos);
			
			if (compareDist < dist)
			{
				originNode = node;
				dist = compareDist;
			}
			
		}
		return originNode;
	}
	
	/// <summary>
	/// The callback may run before this returns (for a straight route or a rejected cross-section
	/// request) or later from a coroutine; a straight route gives a one-element list holding
	/// endPoint.
	/// </summary>
	public static void GetPath(Vector3 startPoint, Vector3 endPoint, SetPathCallback callBack)
	{
		//If both start point and end point can connect each other directly
		//Simply return without any further operation..
		if (CheckIfStraightPathExist(startPoint, endPoint))
		{
			List<Vector3> p = new List<Vector3>();
			p.Add(endPoint);
			
			callBack(p);
		}
		//Get ready to search the list

		else if (NodeGeneratorC.GetGraphType() == _GraphType.Grid)
		{
			Node start = GetNearestNode(startPoint);
			Node end = GetNearestNode(endPoint);
			
			if (start.section != end.section)
			{
				if (!pathFinder.searchToNearestCluster)
				{
					List<Vector3> p = new List<Vector3>();
					callBack(p);
					return;
				}
				
				end = GetNearestNodeToCluster(end, start.section);
			}
			
			// A search starts at once only when none is running and the frame's time budget is
			// unspent; otherwise the request waits in the queue for Update.
			if (!pathFinder.searching && pathFinder.thisFrameSearchedTime < 0.01f)
			{
				pathFinder.StartCoroutine(pathFinder.Search(start, end, startPoint, endPoint, callBack));
			}
			else
			{
				queue.Add(new QueueItem(start, end, startPoint, endPoint, callBack));
			}
		}
		else if (NodeGeneratorC.GetGraphType() == _GraphType.Line)
		{
			Node start = GetNearestNodeLine(startPoint);
			Node end = GetNearestNodeLine(endPoint);
			// When no walkable node is in direct line of sight, the nearest walkable node by
			// distance alone is used instead.
			if (start == null)
				start = GetNearestNodeBruteForce(startPoint);
			if (end == null)
				end = GetNearestNodeBruteForce(endPoint);
			
			if (start.section != end.section)
			{
				if (!pathFinder.searchToNearestCluster)
				{
					List<Vector3> p = new List<Vector3>();
					callBack(p);
					return;
				}
				
				end = GetNearestNodeToCluster(end, start.section);
			}
			
			if (!pathFinder.searching && pathFinder.thisFrameSearchedTime < 0.01f)
			{
				pathFinder.StartCoroutine(pathFinder.Search(start, end, startPoint, endPoint, callBack));
			}
			else
			{
				queue.Add(new QueueItem(start, end, startPoint, endPoint, callBack));
			}
		}
		
		else if (NodeGeneratorC.GetGraphType() == _GraphType.AGrid)
		{
			ANode start = GetNearestOccupiedANode(startPoint);
			ANode end = GetNearestOccupiedANode(endPoint);
			
			if (start.sectionID != end.sectionID)
			{
				if (!pathFinder.searchToNearestCluster)
				{
					List<Vector3> p = new List<Vector3>();
					callBack(p);
					return;
				}
				
				end = GetNearestANodeToCluster(endPoint, start.sectionID);
			}
			
			if (!pathFinder.searching && pathFinder.thisFrameSearchedTime < 0.01f)
			{
				pathFinder.StartCoroutine(pathFinder.SearchA(start, end, startPoint, endPoint, callBack));
			}
			else
			{
				queue.Add(new QueueItem(start, end, startPoint, endPoint, callBack));
			}
		}
	}
	
	/// <summary>
	/// Called from Update for dequeued requests; the overload matches the node type stored in the
	/// QueueItem.
	/// </summary>
	private void GetPathQueue(Node startNode, Node endNode, Vector3 startPos, Vector3 endPoint, SetPathCallback callBack)
	{
		StartCoroutine(Search(startNode, endNode, startPos, endPoint, callBack));
	}
	
	private void GetPathQueue(ANode startANode, ANode endANode, Vector3 startPos, Vector3 endPoint, SetPathCallback callBack)
	{
		StartCoroutine(SearchA(startANode, endANode, startPos, endPoint, callBack));
	}
	#endregion
	
	/// <summary>
	/// A* over ANodes: ProcessNeighbour scores the neighbours toward endPos, unassigned neighbours
	/// are marked Open and added to the heap-ordered open list, and the entry at index 0 is popped
	/// on each pass. Visited ANodes are marked Close. Afterwards the chain of parents becomes
	/// points, with GetShortestPathWithinANode choosing the crossing through each intermediate
	/// ANode.
	/// </summary>
	private IEnumerator SearchA(ANode startANode, ANode endANode, Vector3 startPos, Vector3 endPos, SetPathCallback callBack)
	{
		float timeStart = Time.realtimeSinceStartup;
		float timeUsed = 0f;
		
		searching = true;
		
		bool pathFound = true;
		
		int searchCounter = 0;
		int loopCounter = 0;
		
		List<ANode> closeList = new List<ANode>();
		List<ANode> openList = new List<ANode>();
		
		BinaryHeap.ResetList();
		
		ANode[] nodeGraphMacro = NodeGeneratorC.GetNodeGraphA();
		//Current node is ALWAYS up-to-date pos of Vector3 variable pos of specified Node
		//instance variable returned from GetNearestNode method
		ANode currentANode = startANode;
		
		while (true)
		{
			// If start and end are the same ANode, the loop ends at once with pathFound still
			// true.
			if (currentANode == endANode)
				break;
			closeList.Add(currentANode);
			currentANode.listState = _ListState.Close;
			
			//Prosessing the scor for every single neighbour numbers on current selected node
			currentANode.ProcessNeighbour(endPos);
			
			foreach(ANode neighbour in currentANode.neighboursList)
			{
				if (neighbour.listState == _ListState.Unassigned)
				{
					neighbour.listState = _ListState.Open;
					
					openList.Add(neighbour);
					openList = BinaryHeap.InsertToList(openList, neighbour.scoreF);
				}
			}
			
			if (openList.Count == 0)
			{
				pathFound = false;
				break;
			}
			
			// Takes the root, moves the last element into its place and shrinks the list, then
			// passes the list and index 0 to BinaryHeap.RemoveFromList.
			currentANode = openList[0];
			openList[0] = openList[openList.Count - 1];
			openList.RemoveAt(openList.Count - 1);
			openList = BinaryHeap.RemoveFromList(openList, 0);
			
			searchCounter++;
			loopCounter++;
			
			if (currentANode == endANode)
				break;
			
			// After yielding, the loop resumes next frame with node states intact, and searching
			// stays true, so GetPath and Update hold back other requests in the meantime.
			if (loopCounter > searchLimitPerFrame)
			{
				timeUsed += Time.realtimeSinceStartup - timeStart;
				timeStart = Time.realtimeSinceStartup;
				
				loopCounter = 0;
				yield return null;
			}
		}
		
		// The list is built end first: endPos, the node nearest endPos among those linking the
		// last ANode to its parent, then the crossing points of each intermediate ANode, the
		// position of the ANode with no parent, and finally startPos.
		List<Vector3> p = new List<Vector3>();
		if (pathFound)
		{
			p.Add(endPos);
			
			Node lastNode = null;
			if (currentANode.parent != null)
				lastNode = GetNearestNodeFromNeighbourANode(endPos, currentANode, currentANode.parent);
			
			if (lastNode != null)
				p.Add(lastNode.pos);
			
			while (currentANode.parent != null)
			{
				int previousID = currentANode.ID;
				
				currentANode = currentANode.parent;
				
				if (currentANode.parent == null)
				{
					break;
				}
				Vector3[] aNodePath = GetShortestPathWithinANode(p[p.Count - 1], currentANode, previousID, currentANode.parent.ID);
				
				if (aNodePath != null)
				{
					foreach(Vector3 point in aNodePath)
					{
						p.Add(point);
					}
				}
				else if (showDebugMessage)
					Debug.Log("error");
			}
			p.Add(currentANode.pos);
			
			p.Add(startPos);
		}
		
		// When endPos lies outside the end ANode, for example after the end was moved to another
		// section, endPos is dropped from the front so the path stops inside the graph.
		if (!IsPointWithinANode(endPos, endANode) && p.Count > 1)
		{
			p.RemoveAt(0);
		}
		
		// Yields when this frame's measured search time is over 0.01 s, so smoothing and reversal
		// can spread over several frames.
		thisFrameSearchedTime = Time.realtimeSinceStartup - thisFrameStartTime;
		if (thisFrameSearchedTime > 0.01f)
			yield return null;
		p = PathSmoothing.SmoothPath(p, pathSmoothing);
		
		thisFrameSearchedTime = Time.realtimeSinceStartup - thisFrameStartTime;
		if (thisFrameSearchedTime > 0.01f)
			yield return null;
		// Reversal puts the list in start-first order; smoothing runs once before and once after
		// it.
		p = InvertArray(p);
		
		p = PathSmoothing.SmoothPath(p, pathSmoothing);
		callBack(p);
		
		// ResetA marks every ANode Unassigned and clears its parent before searching is cleared,
		// so the next search starts from fresh state.
		ResetA(nodeGraphMacro);
		searching = false;
		
		if (showDebugMessage)
		{
			timeUsed += Time.realtimeSinceStartup - timeStart;
			if (pathFound)
				Debug.Log("Path Found. Searched " + searchCounter + " nodes, used " + timeUsed + "seconds");
			else if (!pathFound)
				Debug.Log("No Path. Searched " + searchCounter + " nodes, used " + timeUsed + "seconds");
		}
		// The final measurement records this search's share of the frame for Update and GetPath to
		// test.
		thisFrameSearchedTime = Time.realtimeSinceStartup - thisFrameStartTime;
	}
	
	/// <summary>
	/// Same A* loop over Node.neighbourNode, but it skips neighbours that are not walkable and
	/// compares the popped node against end only after popping.
	/// </summary>
	private IEnumerator Search(Node start, Node end, Vector3 startPos, Vector3 endPos, SetPathCallback callBack)
	{
		float timeStart = Time.realtimeSinceStartup;
		float timeUsed = 0f;
		
		searching = true;
		
		bool pathFound = true;
		
		int searchCounter = 0;
		int loopCounter = 0;
		
		List<Node> closeList = new List<Node>();
		List<Node> openList = new List<Node>();
		
		BinaryHeap.ResetList();
		
		//Current node is ALWAYS up-to-date pos of Vector3 variable pos of specified Node
		//instance variable returned from GetNearestNode method
		Node currentNode = start;
		
		while (true)
		{
			closeList.Add(currentNode);
			currentNode.listState = _ListState.Close;
			
			//Prosessing the scor for every single neighbour numbers on current selected node
			currentNode.ProcessNeighbour(end.pos);
			
			foreach(Node neighbour in currentNode.neighbourNode)
			{
				if (neighbour.listState == _ListState.Unassigned && neighbour.walkable == true)
				{
					neighbour.listState = _ListState.Open;
					
					openList.Add(neighbour);
					openList = BinaryHeap.InsertToList(openList, neighbour.scoreF);
				}
			}
			
			if (openList.Count == 0)
			{
				pathFound = false;
				break;
			}
			
			currentNode = openList[0];
			openList[0] = openList[openList.Count - 1];
			openList.RemoveAt(openList.Count - 1);
			openList = BinaryHeap.RemoveFromList(openList, 0);
			
			searchCounter++;
			loopCounter++;
			
			if (currentNode == end)
				break;
			
			if (loopCounter > searchLimitPerFrame)
			{
				timeUsed += Time.realtimeSinceStartup - timeStart;
				timeStart = Time.realtimeSinceStartup;
				
				loopCounter = 0;
				yield return null;
			}
		}
		
		// Walking parent links from the reached node gives positions end first; when no path is
		// found, the list gets only startPos and, after reversal, endPos.
		List<Vector3> p = new List<Vector3>();
		if (pathFound)
		{
			while (currentNode != null)
			{
				p.Add(currentNode.pos);
				
				currentNode = currentNode.parent;
	        }
        }
        
        thisFrameSearchedTime = Time.realtimeSinceStartup - thisFrameStartTime;
		if (thisFrameSearchedTime > 0.01f)
			yield return null;
		
        // startPos is added last so that reversal puts it first, and endPos is added after
        // reversal so it becomes the final point.
        p.Add(startPos);
		p = PathSmoothing.SmoothPath(p, pathSmoothing);

		thisFrameSearchedTime = Time.realtimeSinceStartup - thisFrameStartTime;
		if (thisFrameSearchedTime > 0.01f)
			yield return null;

		p = InvertArray(p);
		p.Add(endPos);
		p = PathSmoothing.SmoothPath(p, pathSmoothing);
		callBack(p);
		
		// Reset clears listState and parent on every node of the current graph, so Update can
		// start the next queued search once searching is false.
		Reset();
		searching = false;
		
		if (showDebugMessage)
		{
			timeUsed += Time.realtimeSinceStartup - timeStart;
			if (pathFound)
				Debug.Log("Path Found. Searched " + searchCounter + " nodes, used " + timeUsed + "seconds");
			else if (!pathFound)
				Debug.Log("No Path. Searched " + searchCounter + " nodes, used " + timeUsed + "seconds");
		}
		thisFrameSearchedTime = Time.realtimeSinceStartup - thisFrameStartTime;
	}
	
	
	//INTERNAL METHOD
	private List<Vector3> InvertArray(List<Vector3> p)
	{
		// Builds a new list in reverse order and leaves the input list unchanged.
		int arrayLength = p.Count;
		List<Vector3> newList = new List<Vector3>();
		
		for(int i = arrayLength - 1; i >= 0; i--)
		{
			newList.Add(p[i]);
		}
		
		return newList;
	}
	
	//RESETTING METHOD
	private void Reset()
	{
		// Search follows parent links until it reaches null to build its path, so clearing parent
		// here gives every search fresh links.
		Node[] nodeGraph = NodeGeneratorC.GetNodeGraph();
		
		if (nodeGraph != null)
		{
			Node[] nodeGraph2 = NodeGeneratorC.GetNodeGraph();
			foreach (Node node in nodeGraph2)
			{
				node.listState = _ListState.Unassigned;
				node.parent = null;
			}
		}
	}
	
	private void ResetA(ANode[] nodeGraphMacro)
	{
		// Uses the array captured when the search started, so any node of a graph fetched later is
		// not reset here.
		if (nodeGraphMacro != null)
		{
			foreach (ANode node in nodeGraphMacro)
			{
				node.listState = _ListState.Unassigned;
				node.parent = null;
			}
		}
	}
}
