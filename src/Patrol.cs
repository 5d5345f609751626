using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Patrol : MonoBehaviour 
{
	public Transform[] waypoints;
	private int currentWP;
	private Color gizmoColor;
	public float moveSpeed = 5;
	public float delayAtWaypoint = 1;

	List<Vector3> path = new List<Vector3>();

	public bool showGizmo = true;
	
	void Start () 
	{
		StartCoroutine(DelayStart());
		// Each channel lies between 0.25 and 1, so no gizmo colour is near black.
		gizmoColor = new Color(Random.Range(0.25f,1), Random.Range(0.25f,1), Random.Range(0.25f,1), 1);
	}	
	/// <summary>
	/// The first search runs one frame after Start, and only when there is at least one waypoint.
	/// </summary>
	IEnumerator DelayStart () {
		yield return null;
		if(waypoints != null && waypoints.Length >0)
			SearchPath(waypoints[currentWP].position);
	}
	
	// Update is called once per frame
	void Update () {
		
		// The path empties only here, and Update skips empty paths, so DestinationReached starts
		// once per finished path.
		if(path.Count>0) {
			var p = path[0];
			//rotate towards waypoint
			var rotDir = p - transform.position;
			if(rotDir != Vector3.zero) {
				var rotation = Quaternion.LookRotation( rotDir ) ;
				transform.rotation = Quaternion.Slerp(transform.rotation, rotation,Time.deltaTime*15);
			}

			// move to waypoint
			var distance = Vector3.Distance( transform.position,p ) ;
			var dir = (p - transform.position).normalized;
			// The step is capped at the remaining distance so the guard never overshoots a node.
			transform.Translate( dir * Mathf.Min(distance, moveSpeed*Time.deltaTime), Space.World ) ;
			
			// remove waypoint if at waypoint
			if(Vector3.Distance(transform.position, p) < 0.02f)
				path.RemoveAt(0);
			
			// if last waypoint reached, start delay cooutine
			if(path.Count == 0) 
				StartCoroutine(DestinationReached());
		}
	}
	
	IEnumerator DestinationReached() {
		yield return new WaitForSeconds(delayAtWaypoint);
		
		currentWP ++;
		// Wraps back to the first waypoint, looping the patrol.
		if( currentWP >= waypoints.Length)
			currentWP=0;
		// when delay is over, start new path search.
		SearchPath(waypoints[currentWP].position);
	}
	
	void SearchPath(Vector3 point) {
		PathFinderC.GetPath(transform.position, point, new SetPathCallback(SetPath));
	}
	
	// Set the path as the current path when it has been found
	void SetPath(List<Vector3> p) {
		path = p;
	}
	
	void OnDrawGizmos() {
		if(!showGizmo) return;
		if(path!=null && path.Count >0) {
			Gizmos.color = gizmoColor;
			Gizmos.DrawLine(transform.position, path[0]);
			for (int i=1;i<path.Count;i++) {
				Gizmos.DrawLine(path[i-1], path[i]);
			}
		}
		if(waypoints != null && waypoints.Length > 0)
			Gizmos.DrawSphere(waypoints[currentWP].position, 0.15f);
	}
}
