/*
 * Moves this object along a path toward whatever point on a collider is under the mouse cursor. A
 * coroutine polls every 0.1 s. When the mouse has moved and no search is pending, it raycasts from
 * the main camera and requests a path from PathFinderC, with SetPath as the callback. The
 * searching flag blocks overlapping requests until that callback clears it. Update steers toward
 * the first waypoint and drops each waypoint once it is reached.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChaseMouse : MonoBehaviour {
	public float moveSpeed = 5f;
	public float agentHeight = 1f;
	
	private List<Vector3> path = new List<Vector3>();

    private Vector3 currentDestination;
	private float gridSize;
	private Vector3 lastMousePos;
	private bool searching;

    public bool showGizmo;
    private Color gizmoColor;

    private void Start() {
        StartCoroutine(CustomUpdate());
        gizmoColor = new Color(UnityEngine.Random.Range(0.25f, 1), UnityEngine.Random.Range(0.25f, 1), UnityEngine.Random.Range(0.25f, 1), 1);
    }

	IEnumerator CustomUpdate() {
        // gridSize is read only after this first wait, so it stays zero until then and the polling
        // loop has not started.
        yield return new WaitForSeconds(0.1f);
        gridSize = NodeGeneratorC.GetGridSize();
		while(true) {
			if(lastMousePos != Input.mousePosition && !searching) {
				lastMousePos = Input.mousePosition;
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, Mathf.Infinity)) {
					// currentDestination starts at Vector3.zero until the first path arrives. With
					// gridSize 1, a hit 0.8 units from the current destination starts no new
					// search.
					if(Vector3.Distance(hit.point, currentDestination) > gridSize * 1 && !searching) {
						// The goal is raised by half the agent height so the path is planned for
						// the agent's centre rather than the ground point.
						SearchPath(hit.point + new Vector3(0, agentHeight / 2f, 0));
					}
				}
			}
			yield return new WaitForSeconds(0.1f);
		}
	}

	void Update() {
		if(path.Count > 0) {
			Vector3 nextPoint = path[0];
			Vector3 diff = nextPoint - transform.position;
			if(diff != Vector3.zero) {
				Quaternion rotation = Quaternion.LookRotation(diff);
				// A Slerp factor of deltaTime * 15 eases the facing toward the waypoint over
				// several frames instead of snapping.
				transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 15f);
			}
			float distance = Vector3.Distance(transform.position, nextPoint);
			Vector3 direction = (nextPoint - transform.position).normalized;
			// The step is capped at the remaining distance so the agent never overshoots. At
			// moveSpeed 5 and deltaTime 0.02 the step is 0.1, but a waypoint 0.05 away is reached
			// in 0.05.
			transform.Translate(direction * Mathf.Min(distance, (moveSpeed * Time.deltaTime)), Space.World);

			if(Vector3.Distance(transform.position, nextPoint) < 0.1f) {
				path.RemoveAt(0);
			}
		}
	}

	void SearchPath(Vector3 point) {
		searching = true;
		PathFinderC.GetPath(transform.position, point, SetPath);
	}

	/// <summary>
	/// The new list replaces the old path entirely. An empty list stops movement and keeps the
	/// previous destination, but it still clears searching so polling can retry.
	/// </summary>
	void SetPath(List<Vector3> p) {
		path = p;
		if(p.Count > 0) {
			currentDestination = p[p.Count - 1];
		}
		searching = false;
	}

    void OnDrawGizmos() {
        // The editor line runs from the agent to each remaining waypoint in order, in a colour
        // randomised once in Start.
        if (showGizmo && path != null && path.Count > 0) {
            Gizmos.color = gizmoColor;
            Gizmos.DrawLine(transform.position, path[0]);
            for (int i = 1; i < path.Count; i++) {
                Gizmos.DrawLine(path[i - 1], path[i]);
            }
        }
    }
}
