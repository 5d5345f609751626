/*
 * Moves the object along a list of waypoints. A right click raycasts from the main camera, raises
 * the hit point by half agentHeight, and hands it to PathFinderC.GetPath with SetPath as the
 * callback. SetPath replaces the list that Update consumes from the front.
 */
using UnityEngine;
using System.Collections.Generic;

public class RTSUnit : MonoBehaviour {
	public float moveSpeed = 5;
	public float agentHeight = 1;	
	
	public bool showGizmo;
	
	List<Vector3> path = new List<Vector3>();
	Color gizmoColor;
	
	void Start()
	{
		// Each channel is drawn from 0.25 to 1, so a unit's gizmo line is never near black.
		gizmoColor = new Color(Random.Range(0.25f, 1), Random.Range(0.25f, 1), Random.Range(0.25f, 1), 1);
	}
	
	void Update()
	{
		if (Input.GetMouseButtonDown(1))
		{
			Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit;
			if (Physics.Raycast(mouseRay, out hit, Mathf.Infinity))
			{
				// move to the point
				SearchPath(hit.point + new Vector3(0, agentHeight / 2, 0));
			}
		}
		
		if (path.Count > 0)
		{
			// position
			Vector3 curPoint = path[0];
			Vector3 groundDiff = curPoint - transform.position;
			
			// face the direction
			if (groundDiff != Vector3.zero)
			{
				Quaternion targetRotation = Quaternion.LookRotation(groundDiff);
				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 15f);		
			}
			
			// move towards
			float distance = Vector3.Distance(transform.position, curPoint);
			Vector3 dir = (curPoint - transform.position).normalized;
			// Mathf.Min limits the step to the remaining distance, so the unit never overshoots a
			// waypoint; with moveSpeed 5 at 60 fps a step is about 0.083.
			transform.Translate(dir * Mathf.Min(distance, moveSpeed * Time.deltaTime), Space.World);
			
			// move to next point?
			if (Vector3.Distance(transform.position, curPoint) < 0.1f)
			{
				// Dropping the reached waypoint makes the next frame head for the following one.
				path.RemoveAt(0);
			}
		}
	}
	
	void SearchPath(Vector3 point)
	{
		PathFinderC.GetPath(transform.position, point, SetPath);
	}
	
	void SetPath(List<Vector3> p)
	{
		path = p;
	}
	
	void OnDrawGizmos()
	{
		if (showGizmo)
		{
			if (path != null && path.Count > 0)
			{
				Gizmos.color = gizmoColor;
				Gizmos.DrawLine(transform.position, path[0]);				
				for (int i = 1; i < path.Count; i++)
				{
					Gizmos.DrawLine(path[i - 1], path[i]);
				}
			}
		}
	}
}
