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

		/// <summary>True when no box or sphere collider on the blocking layers lies within half the width of the
		/// line between the two points, other than this object's own (the engine's physics is plain, so the
		/// navigator tests the shapes itself).</summary>
		public bool DirectPath(Vector3 from, Vector3 to)
		{
			int mask = pathBlockingLayers;
			foreach (Collider c in FindObjectsOfType<Collider>())
			{
				if (!c.enabled || (mask & (1 << c.gameObject.layer)) == 0 || c.transform.IsChildOf(transform)) continue;
				BoxCollider box = c as BoxCollider;
				SphereCollider sphere = c as SphereCollider;
				if (box != null && SegmentHitsBox(from, to, c.transform.position + box.center, box.size * 0.5f + Vector3.one * (width * 0.5f)))
					return false;
				if (sphere != null && DistanceToSegment(c.transform.position + sphere.center, from, to) <= sphere.radius + width * 0.5f)
					return false;
			}
			return true;
		}

		private static float DistanceToSegment(Vector3 point, Vector3 a, Vector3 b)
		{
			Vector3 ab = b - a;
			float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / ab.sqrMagnitude) : 0f;
			return (a + ab * t - point).magnitude;
		}

		// Slab test of the segment against an axis-aligned box.
		private static bool SegmentHitsBox(Vector3 a, Vector3 b, Vector3 center, Vector3 extents)
		{
			float enter = 0f, exit = 1f;
			for (int i = 0; i < 3; ++i)
			{
				float start = a[i], delta = b[i] - a[i], min = center[i] - extents[i], max = center[i] + extents[i];
				if (Mathf.Abs(delta) < 1e-6f)
				{
					if (start < min || start > max) return false;
					continue;
				}
				float t0 = (min - start) / delta, t1 = (max - start) / delta;
				enter = Mathf.Max(enter, Mathf.Min(t0, t1));
				exit = Mathf.Min(exit, Mathf.Max(t0, t1));
				if (enter > exit) return false;
			}
			return true;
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
