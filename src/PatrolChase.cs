using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PatrolChase : MonoBehaviour 
{
	enum _State {Patroling, Chasing}
	_State state;
	
	public Transform[] waypoints;
	private int currentWP;
	public float moveSpeed = 5;
	public float delayAtWaypoint = 1;
	
	List<Vector3> path = new List<Vector3>();
	
	public float chaseRange=5;
	public Transform target;
	private Color gizmoColor;

	public bool showGizmo = true;

	void Start () 
	{
		StartCoroutine(DelayStart());	
		gizmoColor = new Color(Random.Range(0.25f,1), Random.Range(0.25f,1), Random.Range(0.25f,1), 1);
	}	
	IEnumerator DelayStart () {
		yield return null;
		if(waypoints != null && waypoints.Length >0)
			SearchPath(waypoints[currentWP].position);
	}
	
	// Update is called once per frame
	void Update () {
		// While chasing, the guard heads straight at the target each frame without a path. The old
		// path is kept until ResumePatrol replaces it.
		if(state == _State.Patroling) {
			if(path.Count>0) {
				var p = path[0];
				Move(p);
				// remove waypoint if at waypoint
				if(Vector3.Distance(transform.position, p) < 0.02f)
					path.RemoveAt(0);
				
				// if last waypoint reached, start delay cooutine
				if(path.Count == 0) 
					StartCoroutine(DestinationReached());
			}
		} else {
			// if chasing the enemy target
			if(target) {
				Move(target.position);
			} else {
				state = _State.Patroling;
				ResumePatrol();
			}
		}
		
		if(!target) return;
		
		// Chasing starts only when the target is within chaseRange and the line to it is
		// unblocked. Losing either returns to patrol with a fresh path.
		if(Vector3.Distance( target.position, transform.position ) <= chaseRange) {
			// The walkable layer is excluded from the linecast so the floor never blocks sight,
			// while any other collider does.
			var mask = (LayerMask)(1 << NodeGeneratorC.nodeGenerator.walkableLayer);
			// only if line of sight with target
			if(!Physics.Linecast(transform.position, target.position,~mask)) {
				if(state != _State.Chasing) {
					state = _State.Chasing;
				}
			} else if(state == _State.Chasing) {
				state = _State.Patroling;
				ResumePatrol();
			}
		}  else if(state == _State.Chasing) {
			state = _State.Patroling;
			ResumePatrol();
		}
	}
	
	void Move(Vector3 point) {
		//rotate towards point
		var rotDir = point - transform.position;
		if(rotDir != Vector3.zero) {
			var rotation = Quaternion.LookRotation( rotDir ) ;
			transform.rotation = Quaternion.Slerp(transform.rotation, rotation,Time.deltaTime*15);
		}
		
		var distance = Vector3.Distance( transform.position,point ) ;
		var dir = (point - transform.position).normalized;
		transform.Translate( dir * Mathf.Min(distance, moveSpeed*Time.deltaTime), Space.World ) ;
	}
	
	/// <summary>
	/// Searches from the current position back to the same waypoint. currentWP is not advanced.
	/// </summary>
	void ResumePatrol() {
		// search path to new point
		SearchPath(waypoints[currentWP].position);
	}
	
	IEnumerator DestinationReached() {
		yield return new WaitForSeconds(delayAtWaypoint);
		
		currentWP ++;
		// Wraps to the first waypoint. This needs a non-empty waypoints array.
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
	}
}
