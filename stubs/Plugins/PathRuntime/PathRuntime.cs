// Stand-in for Path (the waypoint-network pathfinding asset, namespace PathRuntime): a plain navigator with no
// waypoint network, which answers each seek with a straight path from its position to the target.
using System.Collections.Generic;
using UnityEngine;

namespace PathRuntime
{
	public class Waypoint
	{
		public Vector3 Position;
		public float Radius;

		public Waypoint(Vector3 position, float radius)
		{
			Position = position;
			Radius = radius;
		}

		public bool Contains(Vector3 position)
		{
			return (position - Position).magnitude <= Radius;
		}
	}

	public class Connection
	{
		public Waypoint From;
		public Waypoint To;

		public Connection(Waypoint from, Waypoint to)
		{
			From = from;
			To = to;
		}
	}

	public class Path
	{
		public Vector3 StartPosition;
		public Vector3 EndPosition;
		public Waypoint EndNode;
		public List<Connection> Segments = new List<Connection>();
	}

	public class Navigator : MonoBehaviour
	{
		public LayerMask pathBlockingLayers;
		public float width = 1.0f;
		public bool takeShortcuts = true;
		public Vector3 targetPosition;

		/// <summary>True when nothing on the blocking layers lies on the line between the two points.</summary>
		public bool DirectPath(Vector3 from, Vector3 to)
		{
			return (int)pathBlockingLayers == 0 || !Physics.Linecast(from, to, (int)pathBlockingLayers);
		}

		/// <summary>Seeks a path to targetPosition and sends it to this object's OnNewPath.</summary>
		public void ReSeek()
		{
			Path path = new Path();
			path.StartPosition = transform.position;
			path.EndPosition = targetPosition;
			path.EndNode = new Waypoint(targetPosition, width);
			path.Segments.Add(new Connection(new Waypoint(path.StartPosition, width), path.EndNode));
			SendMessage("OnNewPath", path, SendMessageOptions.DontRequireReceiver);
		}
	}
}
