/*
 * Turns a waypoint list into a smoother route, picked by the enum in SmoothPath. Off returns the
 * list unchanged. LOS drops corners that the agent's sphere can cut past over walkable ground.
 * Mean reweights interior points toward their neighbours. MeanLOS chains LOS, key-node reduction,
 * corner padding and reweighting. The smoothers edit the list passed in and return it.
 */
using UnityEngine;
using System.Collections.Generic;

public enum _PathSmoothing {Off,LOS,Mean,MeanLOS};

public class PathSmoothing : MonoBehaviour
{	
	public static List<Vector3> SmoothPath (List<Vector3> p, _PathSmoothing method) {		
		switch(method) {
			case _PathSmoothing.Mean: p = WeightedMeanSmoothPath5(p); break;
			case _PathSmoothing.LOS: p = LOSPathSmoothing(p); break;
			case _PathSmoothing.MeanLOS: p = MeanLOSSmoothing(p); break;
		}
		return p;
	}

	/// <summary>
	/// Keeps the end points and every point where the heading changes, so straight runs collapse to
	/// their ends; a one-point list comes back with that point twice.
	/// </summary>
	public static List<Vector3> GetKeyNodes (List<Vector3> p) {
		var keys = new List<Vector3>();
		keys.Add(p[0]);
		for (int i=1;i<p.Count-1;i++) {
			var aDir = (p[i] - p[i-1]).normalized;
			var bDir = (p[i+1] - p[i]).normalized;
			if(aDir != bDir) keys.Add(p[i]);
		}
		keys.Add(p[p.Count-1]);
		return keys;
	}
	

	/// <summary>
	/// On success p[i+1] is removed and i stays, so the next shortcut from the same point is tried;
	/// on failure i advances. The end points are never removed.
	/// </summary>
	public static List<Vector3> LOSPathSmoothing(List<Vector3> p) {
		var i=0;
		float g = NodeGeneratorC.GetGridSize();
		float radius = NodeGeneratorC.nodeGenerator.agentRadius;
		var alreadyIncremented = false;
		while (i+2<p.Count) {
			alreadyIncremented=false;
			var a = p[i];
			var b = p[i+2];
			var dir = b - a;
			RaycastHit hit;
			if (!Physics.SphereCast(a, radius, dir, out hit, Vector3.Distance(b,a))) {
				// For example, length 10 with grid size 1 gives 5 samples at fractions 0 to 0.8,
				// so b itself is not sampled. Graph types other than Grid and AGrid skip the
				// walkable check.
				int num = (int)Mathf.Max(1, Mathf.Ceil(Vector3.Distance(a, b) / (g*2)));
				var valid = true;
				for (int j=0;j<num;j++) {
					Vector3 tp = a + (b-a)*((float)j/(float)num);
					if (NodeGeneratorC.GetGraphType () == _GraphType.Grid) {
						if (!PathFinderC.IsWithinWalkableArea(tp)) {
							valid = false;
							break;
						}
					} else if (NodeGeneratorC.GetGraphType () == _GraphType.AGrid) { 
						if (!PathFinderC.IsWithinWalkableAreaA(tp)) {
							valid = false;
							break;
						}
					}
				}
				if(valid) p.RemoveAt(i+1);
				else alreadyIncremented = true;
			}
			else alreadyIncremented=true;
			if (alreadyIncremented) i++;
		}

		return p;
	}

	public static List<Vector3> MeanLOSSmoothing(List<Vector3> p) {		
		if (p.Count < 2) return p;
			
		float g = NodeGeneratorC.GetGridSize();
		
		p = LOSPathSmoothing(p);

		// LOS and GetKeyNodes both keep both end points, so p[1] exists below.
		p = GetKeyNodes(p);

		List<Vector3> np = new List<Vector3>();
		np.Add (p[0]);
		float distToFirst = Vector3.Distance(p[0], p[1]);
		if (distToFirst > g*2) {
			var first = (p[1]-p[0]).normalized;
			np.Add (p[0] + first*g*1);
			np.Add (p[0] + first*g*2);
		}
		for (int i=1;i<p.Count-1;i++) {			
			float distToPrev = Vector3.Distance(p[i], p[i-1]);
			float distToNext = Vector3.Distance(p[i], p[i+1]);
			// Approach points are added only on segments longer than 5g, because points at g and
			// 2g from p[i-1] and at d-2g and d-g from p[i] then stay more than g apart.
			if (distToPrev > g*5) {
				var last = (p[i-1]-p[i]).normalized;
				np.Add (p[i] + last*g*2);
				np.Add (p[i] + last*g*1);
			}
			np.Add(p[i]);			
			if (distToNext > g*2) {
				var next = (p[i+1]-p[i]).normalized;				
				np.Add (p[i] + next*g*1);
				np.Add (p[i] + next*g*2);
			}
		}
		np.Add (p[p.Count-1]);
		
		return WeightedMeanSmoothPath5(np);		
	}

	public static List<Vector3> MeanSmoothPath (List<Vector3> p) {
		// The end points move too, and updated neighbours feed later averages.
		if (p.Count <= 2) return p;
		for (int i=0;i<p.Count;i++) {
			if (i==0) {
				if(p.Count < 2) break;
				p[i] = (p[i] + p[i+1]) / 2.0f;
			} else if (i == p.Count-1) {
				if(p.Count < 3) break;
				p[i] = (p[i-1] + p[i]) / 2.0f;
			} else {
				p[i] = (p[i-1] + p[i] + p[i+1]) / 3.0f;
			}
		}
		return p;
	}
	
	public static List<Vector3> MeanSmoothPath5 (List<Vector3> p) {
		// Because i runs from 1 to Count-2, the end points stay fixed; windows shrink to four
		// points next to the ends.
		for (int i=1;i<p.Count-1;i++) {
			switch (i) {
			case 0:
				if (p.Count >= 3) p[i] = (p[i] + p[i+1] + p[i+2]) / 3.0f;
				break;
			case 1:
				if (p.Count == 3) p[i] = (p[i-1] + p[i] + p[i+1]) / 3.0f;
				if (p.Count >= 4) p[i] = (p[i-1] + p[i] + p[i+1] + p[i+2]) / 4.0f;
				break;
			default:
				if (i == p.Count-2) {
					if (p.Count == 3) p[i] = (p[i-1] + p[i] + p[i+1]) / 3.0f;
					if (p.Count >= 4) p[i] = (p[i-2] + p[i-1] + p[i] + p[i+1]) / 4.0f;
				} else if (i == p.Count-1) {
					if (p.Count < 3) break;
					p[i] = (p[i-2] + p[i-1] + p[i]) / 3.0f;
				} else {
					p[i] = (p[i-2] + p[i-1] + p[i] + p[i+1] + p[i+2]) / 5.0f;
				}
				break;
			}
		}
		return p;
	}

	public static List<Vector3> WeightedMeanSmoothPath5 (List<Vector3> p) {
		for (int i=1;i<p.Count-1;i++) {
			switch (i) {
			case 0:
				if (p.Count >= 3) p[i] = (p[i] + p[i+1] + p[i+2]) / 3.0f;
				break;
			case 1:
				if (p.Count == 3) p[i] = (p[i-1] + p[i] + p[i+1]) / 3.0f;
				if (p.Count >= 4) p[i] = (p[i-1] + p[i] + p[i+1] + p[i+2]) / 4.0f;
				break;
			default:
				if (i == p.Count-2) {
					if (p.Count == 3) p[i] = (p[i-1] + p[i] + p[i+1]) / 3.0f;
					if (p.Count >= 4) p[i] = (p[i-2] + p[i-1] + p[i] + p[i+1]) / 4.0f;
				} else if (i == p.Count-1) {
					if (p.Count < 3) break;
					p[i] = (p[i-2] + p[i-1] + p[i]) / 3.0f;
				} else {
					// The weights sum to 8.5, so the centre keeps about 0.59 of its own position.
					p[i] = (p[i-2]*0.5f + p[i-1]*1.25f + p[i]*5.0f + p[i+1]*1.25f + p[i+2]*0.5f) / 8.5f;
				}
				break;
			}
		}
		return p;
	}
}
