using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Awake stores this instance in the static nodeGenerator, and every static getter reads from it,
/// so with several generators the last one to wake is the one seen.
/// </summary>
[RequireComponent(typeof(PathFinderC))]
public class NodeGeneratorC : MonoBehaviour{
	public _GraphType graphType = _GraphType.AGrid;
	
	public Transform waypoint;//in case we use waypoint to generate the graph
	
	//properties used for generating grid graph	
	
	public Area area = new Area(0, 0, 50, 50);
	public float gridSize = 1f;
	/// <summary>
	/// Maximum slope in degrees between connected neighbours; it also sets the slope tolerance used
	/// when grouping cells into ANodes.
	/// </summary>
	public float maxSlope = 10f;
	/// <summary>
	/// Number of passes, each stripping one layer of nodes from the edge of the walkable area.
	/// </summary>
	public int erodeIteration = 1;
	
	//advanced setting
	public float agentRadius = 1f;
	public float agentHeight = 2f;
	public bool connectDiagonalNeighbour = false;
	public LayerMask walkableLayer;//layer which the ground is placed on
	
	//for ANode
	public float maxANodeSize = 20f;
	
	public bool showDebugMessage = false;
	public bool showGizmo = true;
	
	//the list containing individual walkable node
	private Node[] 	nodeGraph;
	private ANode[]	nodeGraphMacro;
	
	public static NodeGeneratorC     nodeGenerator;
	
	//the array containing walkability for each individual node
	//used by pathfinderC.cs
	private bool[] 	walkableList;
	
	//the array containing different color as well as random map appearance
	[HideInInspector]
	public Color[]	sectionColor;
	
	// Use this for initialization
	private void Awake(){
		nodeGenerator = this;
	}
		
	private void Start(){	
		// Runs in Start, so every Awake has already run and the static accessors point at this
		// generator.
		GenerateGraph();
	}
	
	public void GenerateGraph(){
		// Grid and AGrid both build the ground grid; Line needs a waypoint parent, otherwise
		// nothing is generated.
		if(graphType == _GraphType.Grid || graphType == _GraphType.AGrid){
			GenerateNode();
		}
		else if(graphType == _GraphType.Line && waypoint != null){
			GenerateWPMap();
		}
	}
	
	////GENERATING THE WAYPOINT GRAPH////
	
	//the graph consists of waypoint as node, with neighbour depends on the reachability of other waypoint
	
	private void GenerateWPMap(){
		// One node per direct child of waypoint; a node's ID is its child index.
		nodeGraph = new Node[waypoint.childCount];
		
		int c = 0;
		//going thru every waypoint, generate node
		foreach(Transform child in waypoint){
			nodeGraph[c] = new Node(child.position, c);
			c++;
		}
		if(showDebugMessage){Debug.Log(c+" nodes generated");}
		
		c = 0;
		Node[] nodeGraphTemp = nodeGraph;
		//going thru every node, connect each other node with a straight line without obstruction as its neighbour
		foreach(Node srcNode in nodeGraphTemp){
			List<Node> neighbourNode = new List<Node>();
			List<float> neighbourCost = new List<float>();
			
			foreach(Node desNode in nodeGraph){
				if(srcNode != desNode){
					// Every ordered pair is tested on its own with a sphere of agentRadius against
					// all layers, so an edge A to B is stored independently of B to A. The cost is
					// the straight distance, and n waypoints need n*(n-1) casts.
					Vector3 rayDir = (desNode.pos-srcNode.pos).normalized;
					float rayDistance = Vector3.Distance(srcNode.pos, desNode.pos);
					RaycastHit hitInfo;
					
					//check if its reachable by sphere traveling
					if(!Physics.SphereCast(srcNode.pos, agentRadius, rayDir, out hitInfo, rayDistance)){
						
						neighbourNode.Add(desNode);
						neighbourCost.Add(rayDistance);
					}
				}	
			}
			srcNode.SetNeighbour(neighbourNode, neighbourCost);
			if(showDebugMessage && neighbourNode.Count == 0){Debug.Log("node "+c+" has zero neighbour");}
			c++;
		}
		
		Clustering();
	}
	
	////GENERATING THE GRID GRAPH////
	
	//connect the centre of the grid with other neighbour
	public void GenerateNode(){
		// Nodes are stored x-major: index = xStep*columnLength + zStep. A 50 by 50 area with
		// gridSize 1 gives 2500 nodes, and the node at x step 3, z step 7 has ID 157.
		nodeGraph = new Node[(int)Mathf.Ceil(area.widthX/gridSize) * (int)Mathf.Ceil(area.widthZ/gridSize)];
		
		//check for time used
		float startTime = Time.realtimeSinceStartup;
		//------------------------
		
		int nodeID = 0;
		//use raycast to locate the position of ground in a grid-form
		float halfHeight = agentHeight/2;
		for(float x=area.startX; x<area.startX+area.widthX; x+=gridSize){
			for(float z=area.startZ; z<area.startZ+area.widthZ; z+=gridSize){
				RaycastHit hitInfo;
				// The ray starts at height 500 above the cell centre and only sees walkableLayer,
				// so ground above that height is missed. The node sits half an agent height above
				// the hit point.
				if(Physics.Raycast(new Vector3(x+gridSize/2, 500, z+gridSize/2), Vector3.down, out hitInfo, Mathf.Infinity, walkableLayer)){
					nodeGraph[nodeID] = new Node(new Vector3(x+gridSize/2, hitInfo.point.y+halfHeight, z+gridSize/2), nodeID);
				}
				else{
					// Cells with no ground still get a node, so array index and ID stay equal; it
					// is parked at the origin and marked unwalkable.
					nodeGraph[nodeID] = new Node(new Vector3(0,0,0), nodeID);
					nodeGraph[nodeID].walkable = false;
				}
				nodeID++;			
			}		
		}
		
		//check for time used
		if(showDebugMessage){
			float timeUsed = Time.realtimeSinceStartup - startTime;
			Debug.Log("generate "+nodeID+" nodes, used "+timeUsed+"seconds");
		}
		//------------------------
		
		nodeID=0;
		foreach(Node node in nodeGraph){
			RaycastHit hitInfo;
			// Sphere cast downward from 1.1 agent heights above the node, over one agent height; a
			// hit on walkableLayer means geometry overhead leaves no room for the agent.
			if(node.walkable && Physics.SphereCast(node.pos+new Vector3(0, agentHeight+agentHeight*0.1f, 0), agentRadius, Vector3.down, out hitInfo, agentHeight, walkableLayer)){
				node.walkable = false;
				nodeID++;
			}
		}
			
		//now connect each node with their neighbour
		float dist=0.0f;
		
		float radius=0.0f;
		// Orthogonal neighbours are gridSize apart and diagonal ones about 1.414*gridSize, so
		// 1.1*gridSize admits only the former and 1.5*gridSize admits both.
		radius = (!connectDiagonalNeighbour) ? gridSize*1.1f : gridSize*1.5f;
		
		//check for time used
		startTime = Time.realtimeSinceStartup;
		//------------------------
		
		int rowLength = (int)Mathf.Ceil(area.widthX/gridSize);
		int columnLength = (int)Mathf.Ceil(area.widthZ/gridSize);
		
		nodeID=0;
		foreach(Node srcNode in nodeGraph){
			if(srcNode.walkable){
				List<Node> neighbourNode = new List<Node>();
				List<float> neighbourCost = new List<float>();
				List<Node> possibleNeighbourNode = new List<Node>();
				
				int id = srcNode.ID;
				// Plus or minus columnLength is the next x step, plus or minus 1 the next z step.
				// Candidates that wrap from the end of one x strip into another are far apart
				// horizontally and fail the radius test below.
				if(id > columnLength-1 && id < columnLength*rowLength-columnLength){
					if(id != columnLength) 												possibleNeighbourNode.Add(nodeGraph[id-columnLength-1]);
																						possibleNeighbourNode.Add(nodeGraph[id-columnLength]);
																						possibleNeighbourNode.Add(nodeGraph[id-columnLength+1]);
																						possibleNeighbourNode.Add(nodeGraph[id-1]);
																						possibleNeighbourNode.Add(nodeGraph[id+1]);
																						possibleNeighbourNode.Add(nodeGraph[id+columnLength-1]);
																						possibleNeighbourNode.Add(nodeGraph[id+columnLength]);
					if(id != columnLength*rowLength-columnLength-1) 					possibleNeighbourNode.Add(nodeGraph[id+columnLength+1]);
				}
				else if(id <= columnLength-1){
					if(id != 0) 														possibleNeighbourNode.Add(nodeGraph[id-1]);
					if(nodeGraph.Length > id+1)							possibleNeighbourNode.Add(nodeGraph[id+1]);
					if(rowLength > 0){
						if(nodeGraph.Length > id+columnLength-1)				possibleNeighbourNode.Add(nodeGraph[id+columnLength-1]);
						if(nodeGraph.Length > id+columnLength)					possibleNeighbourNode.Add(nodeGraph[id+columnLength]);
						if(nodeGraph.Length > id+columnLength+1)				possibleNeighbourNode.Add(nodeGraph[id+columnLength+1]);
					}
				}
				else if(id >= columnLength*rowLength-columnLength){
					possibleNeighbourNode.Add(nodeGraph[id-1]);
					if(id != columnLength*rowLength-1) 									possibleNeighbourNode.Add(nodeGraph[id+1]);
					possibleNeighbourNode.Add(nodeGraph[id-columnLength-1]);
					possibleNeighbourNode.Add(nodeGraph[id-columnLength]);
					possibleNeighbourNode.Add(nodeGraph[id-columnLength+1]);
				}
				
				Node[] testNodeList = possibleNeighbourNode.ToArray();
				foreach(Node desNode in testNodeList){
					if(desNode.walkable){
						// The cost is horizontal distance only; height change is limited by the
						// slope test instead.
						dist = GetHorizontalDistance(srcNode.pos, desNode.pos);
						
						//check if the cost is less than radius
						if(dist < radius){
							
							//check if there's any obstruction between 2 node
							if(!Physics.Linecast(srcNode.pos, desNode.pos, walkableLayer)){
								
								//check if the slope is less than max slope
								if(Mathf.Abs(GetSlope(srcNode.pos, desNode.pos)) <= maxSlope){
									neighbourNode.Add(desNode);
									neighbourCost.Add(dist);
								}
							}
						}
					}
				}
				
				srcNode.SetNeighbour(neighbourNode, neighbourCost);
				if(showDebugMessage && neighbourNode.Count == 0){
					Debug.Log("no heighbour. node number "+nodeID+"  "+neighbourNode.Count);
				}
			}
			nodeID++;
		}
		
		//check for time used
		if(showDebugMessage){
			float timeUsed = Time.realtimeSinceStartup - startTime;
			Debug.Log("connect neighbour for "+nodeID+" nodes, used "+timeUsed+"seconds");
		}
		//------------------------
		
		Erode();
		
		//count number of unwalkable node
		if(showDebugMessage){
			nodeID=0;
			foreach(Node node in nodeGraph){
				if(!node.walkable){nodeID++;}
			}
			Debug.Log("total unwalkable nodes: "+nodeID);
		}
		
		Clustering();
		
		//NodeGeneratorC that use aGrid for pathfund: pathFinderC
		if(graphType == _GraphType.AGrid){
			// Arguments are passed so that, inside GenerateMacro, rowLength is the number of nodes
			// along one x strip (the z count).
			GenerateMacro(columnLength, rowLength);
			GenerateWalkableList();
			
			// For AGrid only walkableList and nodeGraphMacro are kept, so GetNodeGraph returns
			// null afterwards; GenerateWalkableList must run before this.
			nodeGraph = null;
		}
	}
	
	private void GenerateWalkableList(){
		// Indexed by node ID, so it shares the grid layout of nodeGraph.
		walkableList = new bool[nodeGraph.Length];
		for(int i=0; i < nodeGraph.Length; i++){
			walkableList[i] = nodeGraph[i].walkable;
		}
	}
	
	/////getting nodeGraphMacro in a single loop/////
	
	//row grouping
	private void GenerateMacro(int rowLength, int columnLength){
		// Packs walkable cells into rectangles in index order. Each unassigned cell grows along
		// its strip, then adds whole strips of the same width, up to maxANodeSize in each
		// direction, while the slope stays consistent.
		List<ANode> nodeGraphMacroList = new List<ANode>();
		
		// Tolerance on the y part of unit direction vectors: maxSlope 10 and gridSize 1 give
		// tan(10°)/4, about 0.044.
		float maxSlopeDiff = Mathf.Tan(maxSlope*Mathf.Deg2Rad)*gridSize/4;
		
		//generating individual aNode in the graph
		for(int X=0; X < nodeGraph.Length; X++){
			Node startNode = nodeGraph[X];
			
			//check if node is walkable and have yet to be assigned to another aNode
			if(startNode.walkable && startNode.aNodeID == -1){
				
				List<Node> nodeList = new List<Node>();
				int width = 1;
				int nodeCount1 = 0;
				int nodeCount2 = 0;
				float startSlope = 0;
				
				nodeList.Add(startNode);
				
				//*vertical run - from origin toward top of the map
				while(true){
					if(nodeCount1 == 0){
						if((X+1) >= nodeGraph.Length){break;}
						Vector3 ppC = (nodeGraph[X+1].pos - nodeGraph[X].pos).normalized;
						startSlope = ppC.y;
					}
					nodeCount1++;
					
					// The check (X%rowLength)+nodeCount1 < rowLength keeps the run inside the
					// current strip.
					if(((X%rowLength)+nodeCount1) < rowLength && nodeGraph[X+nodeCount1].walkable && nodeGraph[X+nodeCount1].aNodeID == -1){
						Vector3 pp = (nodeGraph[X+nodeCount1].pos - startNode.pos).normalized;
						
						//check if slope is consistant to a certain degree
						if(Mathf.Abs(pp.y-startSlope) < maxSlopeDiff){
							
							nodeList.Add(nodeGraph[X+nodeCount1]);
							width++;
						}
						else{break;}
					}
					else{break;}
					
					//*check for max size*
					if(nodeCount1 >= maxANodeSize){break;}
				}
				
				//*horizontal run - from origin toward right of the map
				while(true){
					if(nodeCount2 == 0){
						// Slope reference for the strip-to-strip step, measured from the start
						// node to the cell one strip over.
						if((X+rowLength) >= nodeGraph.Length){break;}
						Vector3 ppC = (nodeGraph[X+rowLength].pos - startNode.pos).normalized;
						startSlope = ppC.y;
					}
					
					nodeCount2++;
					
					//check if aNode isn't too close to ceiling limit
					if((X+nodeCount2*rowLength) >= nodeGraph.Length){break;}
					
					List<Node> tempNodeList = new List<Node>();
					bool slopeFit = true;
					
					// A strip is accepted only if all width cells are free, walkable and on slope;
					// one failure rejects the whole strip, so the ANode stays rectangular.
					for(int count=0; count<width; count++){
						int iD = X+(nodeCount2*rowLength)+count;
						
						if(nodeGraph[iD].walkable && nodeGraph[iD].aNodeID == -1){
							Vector3 ppC = (nodeGraph[iD].pos - nodeGraph[iD-rowLength].pos).normalized;
							
							//check if slope is consistant to a certain degree
							if(Mathf.Abs(ppC.y-startSlope) < maxSlopeDiff){
								tempNodeList.Add(nodeGraph[iD]);
							}
							else{
								slopeFit = false;
								break;
							}
						}
						else{
							slopeFit = false;
							break;
						}
					}
					if(!slopeFit){break;}
					
					foreach(Node node in tempNodeList){
						nodeList.Add(node);
					}
					
					//*check for max size*
					if(nodeCount2 >= maxANodeSize){break;}
				}
				
				//create the aNode, then assign node id to aNode
				ANode aNode = new ANode(nodeGraphMacroList.Count);
				aNode.allNodesList = nodeList.ToArray();
				aNode.sectionID = aNode.allNodesList[0].section;
				foreach(Node node in aNode.allNodesList){
					// aNodeID equals the ANode's index in nodeGraphMacroList, the same value
					// passed as its ID, so nodeGraphMacro[aNodeID] finds it.
					node.aNodeID = nodeGraphMacroList.Count;
				}
				nodeGraphMacroList.Add(aNode);
			}
		}//*end of the node generation*
		
		nodeGraphMacro = nodeGraphMacroList.ToArray();
		
		//connect neighbour for each ANode//
		foreach(ANode srcANode in nodeGraphMacro){
			//a temp list to store the sorted node neighbour
			//but for pathmessenger to use, its adviceable to store in clockwise manner!
			List<ANode> neighbourANode = new List<ANode>();
			List<Node> borderNode = new List<Node>();
			List<List<Node>> sortedList = new List<List<Node>>();
			
			//run to find the neighbours and assign them as neighbour
			foreach(Node node in srcANode.allNodesList){
				// Positions are summed here and divided by the node count further down to give the
				// ANode centre.
				srcANode.pos += node.pos;
				// Only links that leave this ANode count; the node making such a link becomes a
				// border node for that neighbour.
				foreach(Node neighbour in node.neighbourNode){
					//*check if this neighbour belong to the same ANode*
					if(neighbour.aNodeID != srcANode.ID){
						
						//*check if the neighbour is added to ANode
						if(!node.neighbourANodeID.Contains(neighbour.aNodeID)){
							node.neighbourANodeID.Add(neighbour.aNodeID);
						}
						if(!borderNode.Contains(node)){borderNode.Add(node);}
						if(!neighbourANode.Contains(nodeGraphMacro[neighbour.aNodeID])){neighbourANode.Add(nodeGraphMacro[neighbour.aNodeID]);}
					}
				}
			}
			
			//sort the node that is connected to the neighbour, the first entity in nodeList will be the first entity to be referenced when calculating the border
			for(int x=0; x<neighbourANode.Count; x++){
				List<Node> dirList = new List<Node>();
				
				foreach(Node node in borderNode){
					if(node.neighbourANodeID.Contains(neighbourANode[x].ID)){
						dirList.Add(node);
					}
				}
				
				//this function grab the node at the edge of neighbour ANode in max-min position
			    //**pseudoSorter**
				if(dirList.Count > 1){
					Node minNode = null;
					Node maxNode = null;
					Vector3 diff = dirList[0].pos - dirList[1].pos;
					float maxValue = Mathf.NegativeInfinity;
					float minValue = Mathf.Infinity;
					
					if(diff.x == 0){
						//if node direction is sorted to be North-South, find the max-min node by z-value
						foreach(Node node in dirList){
							if(node.pos.z > maxValue){
								maxValue = node.pos.z;
								maxNode = node;
							}
							if(node.pos.z < minValue){
								minValue = node.pos.z;
							 	minNode = node;
							}
						}
					}
					if(diff.z == 0){
						//if node direction is sorted to be East-West, find the max-min node by x-value
						foreach(Node node in dirList){
							if(node.pos.x > maxValue){
								maxValue = node.pos.x;
								maxNode = node;
							}
							if(node.pos.x < minValue){
								minValue = node.pos.x;
							 	minNode = node;
							}
						}
					}
					
					dirList = new List<Node>();
					dirList.Add(maxNode);
					dirList.Add(minNode);
				}
				// Every neighbour has at least one border node, so sortedNeighbourNodes entries
				// follow the order of neighboursList.
				if(dirList.Count > 0){
					sortedList.Add(dirList);
				}
			}
			
			srcANode.pos /= srcANode.allNodesList.Length;
			srcANode.neighboursList = neighbourANode.ToArray();
			//convert from List<Node>[] to Node[][] as that's the data structure to be stored in ANode script
			foreach(List<Node> sorted in sortedList){
				srcANode.sortedNeighbourNodes.Add(sorted.ToArray());
			}
			
			// minX and minZ end up holding the largest coordinates, and maxX and maxZ the
			// smallest.
			float minX = Mathf.NegativeInfinity;
			float maxX = Mathf.Infinity;
			float minZ = Mathf.NegativeInfinity;
			float maxZ = Mathf.Infinity;
			
			for(int i=0; i<srcANode.allNodesList.Length; i++){
				Node node = srcANode.allNodesList[i];
				if(node.pos.x > minX){minX = node.pos.x;}
				if(node.pos.x < maxX){maxX = node.pos.x;}
				if(node.pos.z > minZ){minZ = node.pos.z;}
				if(node.pos.z < maxZ){maxZ = node.pos.z;}
			}
			// The extent covers cell centres plus one cell: centres at x 0.5 and 4.5 with gridSize
			// 1 give width 5.
			srcANode.width = minX - maxX + gridSize;
			srcANode.length = minZ - maxZ + gridSize;
			
			// Per-cell membership is dropped once the centre, size and border endpoints are
			// stored.
			srcANode.allNodesList = null;
		}
		
		if(showDebugMessage){Debug.Log("finish generating nodeGraphMacro, total ANode count: "+nodeGraphMacro.Length);}
		
		// Replaces the section colours from Clustering; gizmos index this array by ANode ID, so it
		// needs at least one entry per ANode.
		GenerateColor(nodeGraphMacroList.Count+2);
	}
	
	////then the usual clustering function is used also as ANode cant travel beyond a certain slope
	////so a certain area of ANode will be split irregularly////
	
	private void Erode(){
		if(showDebugMessage){Debug.Log("Erode");}
		
		// Full neighbour count for an interior cell; any cell with fewer touches an edge or
		// obstacle.
		int maxNeighbour = 4;
		if(connectDiagonalNeighbour){
			maxNeighbour = 8;
		}
				
		//first erode toward corner edge	
		for(int z=0; z<erodeIteration; z++){
			//loop through every node
			foreach(Node node in nodeGraph){
				
				//erode the obstacle from edge
				if(node.neighbourNode.Length < maxNeighbour){
					node.walkable = false;
				}
			}
			// Neighbour lists are rebuilt after each pass, so the next pass erodes the newly
			// exposed edge.
			ResetNeighbour();
		}
		
		//skip below if connect with diagonal edge
		if(connectDiagonalNeighbour){return;}
		
		//then erode other corner one by one
		int rowLength = (int)Mathf.Ceil(area.widthX/gridSize);
		int columnLength = (int)Mathf.Ceil(area.widthZ/gridSize);
		
		int I=0;
		foreach(Node node in nodeGraph){
			if(!node.walkable){I++;continue;}
			if(node.neighbourNode.Length > 2){I++;continue;}
			
			int count = 0;
			if(I > columnLength-1 && I < columnLength*rowLength-columnLength){
				//check if node index is less than the total node before access it in array
				if(I-columnLength-1 < nodeGraph.Length){
					if(nodeGraph[I-columnLength-1].walkable){//bottom-left	
						count++;
					}
				}
				if(I-columnLength+1 < nodeGraph.Length){
					if(nodeGraph[I-columnLength+1].walkable){//bottom-right
						count++;
					}
				}
				if(I+columnLength-1 < nodeGraph.Length){
					if(nodeGraph[I+columnLength-1].walkable){//top-left
						count++;
					}
				}
				if(I+columnLength+1 < nodeGraph.Length){
					if(nodeGraph[I+columnLength+1].walkable){//top-right
						count++;
					}
				}
				
				if(count > 2){
					node.walkable = false;
				}
			}
			I++;
		}
		ResetNeighbour();
	}
	
	private void ResetNeighbour(){
		// Drops unwalkable neighbours while keeping the costs aligned by index with neighbourNode.
		// Unwalkable nodes keep their old lists.
		foreach(Node srcNode in nodeGraph){
			if(srcNode.walkable){
				List<Node> neighbourNode = new List<Node>();
				List<float> neighbourCost = new List<float>();
				//remove the non-valid node from neighbourlist
				
				int c=0;
				foreach(Node neighbour in srcNode.neighbourNode){
					if(neighbour.walkable){
						neighbourNode.Add(neighbour);
						neighbourCost.Add(srcNode.neighbourCost[c]);
					}
					c++;
				}
				srcNode.SetNeighbour(neighbourNode, neighbourCost);
			}	
		}
	}
	
	
	//after the neighbourwork established, we can now group node that has neighbourwork connecting each other
	//cluster them by section
	private void Clustering(){
		// Breadth-first labelling of connected walkable nodes. Sections start at 1 and 0 means
		// unassigned, so section-1 indexes sectionColor.
		int section = 1;
		
		//Breadth-First Search - queue
		List<Node> queue = new List<Node>();
		
		Node firstNode = GetUnsectionedNode();
		//assign section to the new cluster
		if(firstNode != null){firstNode.section = section;}
		
		//loop continuously until there's no node unassigned or all has been assigned section(become null)
		while(firstNode != null){
			//add all neighbour to the queue
			Node[] firstNodeNeighbour = firstNode.neighbourNode;
			foreach(Node neighbour in firstNodeNeighbour){
				//still havent being assigned to any section
				if(neighbour.section == 0 && neighbour.walkable){
					neighbour.section = section;
					queue.Add(neighbour);
				}
			}
			
			//remove the node from queue when its finished, and replace it with another queue if existed
			if(queue.Count > 0){
				firstNode = queue[0];
				queue.RemoveAt(0);
			}
			else{
				firstNode = null;
			}
			
			//if queue is empty, generate another cluster section
			if(firstNode == null){//no remaining neighbour to add from current old queue, time for new section
				firstNode = GetUnsectionedNode();
				if(firstNode != null){
					firstNode.section = (++section);
				}
			}
		}
		
		GenerateColor(section);
		if(showDebugMessage){Debug.Log("Total section count: "+section);}
	}
	
	private Node GetUnsectionedNode(){
		Node rNode = null;
		foreach(Node node in nodeGraph){
			if(node.walkable && node.section == 0){
				rNode = node;
				break;
			}
		}
		return rNode;
	}
	
	
	//random color to play with
	private void GenerateColor(int sum){
		sectionColor = new Color[sum];
		for(int i=0; i < sum; i++){
			sectionColor[i] = new Color(UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f), UnityEngine.Random.Range(0.0f, 1.0f), 1.0f);
		}
	}
	
	
	//used by generation function
	
	private float GetHorizontalDistance(Vector3 p1, Vector3 p2){
		p1.y = 0;
		p2.y = 0;
		return Vector3.Distance(p1, p2);
	}
	private float GetSlope(Vector3 p1, Vector3 p2){
		float height1 = p1.y;
		float height2 = p2.y;
		float posHorizontal = GetHorizontalDistance(p1, p2);
		// Returns degrees: a rise of 1 over a horizontal distance of 1 gives 45.
		float slope = (height1-height2)/posHorizontal;
		return Mathf.Atan(slope)*Mathf.Rad2Deg;
	}
	
	//clear node, called by grid
	public void ClearNode(){
		nodeGraph = null;
		nodeGraphMacro = null;
	}

	
	/////utility function////
	
	
	public static _GraphType GetGraphType(){
		return nodeGenerator.graphType;
	}
	
	public static Node[] GetNodeGraph(){
		if(nodeGenerator != null){
			return nodeGenerator.nodeGraph;
		}
		return null;
	}
	public static ANode[] GetNodeGraphA(){
		if(nodeGenerator != null){
			return nodeGenerator.nodeGraphMacro;
		}
		return null;
	}
	
	public static bool[] GetWalkableList(){
		return nodeGenerator.walkableList;
	}
	
	public static float GetGridSize(){
		return nodeGenerator.gridSize;
	}
	public static Area GetGridArea(){
		return nodeGenerator.area;
	}
	
	/// <summary>
	/// Debug helper that moves debugCurrentNode to the next node every 0.02 seconds, wrapping back
	/// to the first.
	/// </summary>
	private IEnumerator CycleNode(){
		int counter=0;
		while(true){
			yield return new WaitForSeconds(0.02f);
			debugCurrentNode = nodeGraph[counter];
			
			counter++;
			if(counter == nodeGraph.Length){
				counter=0;
			}
		}
	}
	private Node debugCurrentNode;
	
	private void OnDrawGizmos(){
		if(!showGizmo){return;}
		float meanX = area.startX+area.widthX/2;
		float meanZ = area.startZ+area.widthZ/2;
		// The area outline is drawn flat at y 0.
		Gizmos.DrawWireCube(new Vector3(meanX, 0, meanZ), new Vector3(area.widthX, 0, area.widthZ));
		
		///draw section node//
		if(nodeGraph != null){
			foreach(Node node in nodeGraph){
				if(node != null && node.walkable && node.section > 0){
					if(sectionColor != null){
						// Sections start at 1, hence the offset.
						Gizmos.color = sectionColor[node.section-1];
					}
					if(graphType == _GraphType.Grid){
						// Node positions are raised by half an agent height, so subtracting it
						// draws cells at ground level.
						Gizmos.DrawWireCube(node.pos+new Vector3(0,-agentHeight/2,0), new Vector3(gridSize, 0, gridSize));
					}
					else if(graphType == _GraphType.Line){
						Gizmos.DrawWireSphere(node.pos+new Vector3(0,-agentHeight/2,0), gridSize);
						foreach(Node neighbour in node.neighbourNode){
							Gizmos.DrawLine(node.pos, neighbour.pos);
						}
					}
				}
			}	
		}
		
		////draw ANode////
		if(nodeGraphMacro != null && nodeGraphMacro.Length > 0){
			foreach(ANode aNode in nodeGraphMacro){
				Gizmos.color = sectionColor[aNode.ID];
				
				Vector3 pos = aNode.pos;
				float halfW = aNode.width/2;
				float halfL = aNode.length/2;
				Gizmos.DrawLine(pos+new Vector3(+halfW,0,-halfL), pos+new Vector3(+halfW,0,+halfL));
				Gizmos.DrawLine(pos+new Vector3(+halfW,0,-halfL), pos+new Vector3(-halfW,0,-halfL));
				Gizmos.DrawLine(pos+new Vector3(-halfW,0,+halfL), pos+new Vector3(-halfW,0,-halfL));
				Gizmos.DrawLine(pos+new Vector3(-halfW,0,+halfL), pos+new Vector3(+halfW,0,+halfL));
			}
		}
	}
}
