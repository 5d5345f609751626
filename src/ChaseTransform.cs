/*
 * Moves this object toward a target Transform along paths from PathFinderC and re-plans as the
 * target moves. Every 0.1 s a coroutine compares the target with the end of the current path and
 * requests a new path once the gap exceeds one grid cell. The searching flag keeps at most one
 * request pending until SetPath runs. Update follows waypoints through Move; once the path is
 * empty it heads straight for the target.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChaseTransform : MonoBehaviour {
	public float moveSpeed = 5f;
	public float agentHeight = 1f;
	public Transform target;
	private List<Vector3> path = new List<Vector3>();

    private Vector3 currentDestination;
	private float gridSize;
	private bool searching;

    public bool showGizmo;
    private Color gizmoColor;

    private void Start() {
        StartCoroutine(CustomUpdate());
        gizmoColor = new Color(UnityEngine.Random.Range(0.25f, 1), UnityEngine.Random.Range(0.25f, 1), UnityEngine.Random.Range(0.25f, 1), 1);
    }

	IEnumerator CustomUpdate() {
        yield return new WaitForSeconds(0.1f);
        // gridSize is read only after the first wait, so it is zero before then and the loop has
        // not yet run.
        gridSize = NodeGeneratorC.GetGridSize();
		while(true) {
			if(target != null) {
				// currentDestination is the last waypoint of the most recent non-empty path, or
				// Vector3.zero before any path. With gridSize 1, a target that drifts 0.5 units
				// triggers no re-plan.
				if(Vector3.Distance(target.position, currentDestination) > gridSize * 1 && !searching) {
					SearchPath(target.position);
				}
			}
			yield return new WaitForSeconds(0.1f);
		}
	}

	void Update() {
		if(path.Count > 0) {
			Vector3 nextPoint = path[0];
			Move(nextPoint);

			if(Vector3.Distance(transform.position, nextPoint) < 0.1f) {
				if(path.Count > 0) {
					path.RemoveAt(0);
				}
			}
		}
		else if(target != null) {
			// With no waypoints left, the agent closes the final gap directly. This covers the
			// stretch between the last waypoint and a target that has since moved, and any time an
			// empty path comes back.
			Move(target.position);
		}
	}

	/// <summary>
	/// Turns smoothly toward the point and steps at most moveSpeed * deltaTime, never past the
	/// point itself.
	/// </summary>
	void Move(Vector3 point) {
		Vector3 diff = point - transform.position;
		if(diff != Vector3.zero) {
			Quaternion rotation = Quaternion.LookRotation(diff);
			transform.rotation = Quaternion.Slerp(transform.rotation, rotation, Time.deltaTime * 15f);
		}
		float distance = Vector3.Distance(transform.position, point);
		Vector3 direction = (point - transform.position).normalized;
		transform.Translate(direction * Mathf.Min(distance, (moveSpeed * Time.deltaTime)), Space.World);
	}

	void SearchPath(Vector3 point) {
		searching = true;
		PathFinderC.GetPath(transform.position, point, SetPath);
	}

	/// <summary>
	/// Replaces the whole path and clears searching even when the list is empty, so the next poll
	/// can try again.
	/// </summary>
	void SetPath(List<Vector3> p) {
		path = p;
		if(p.Count > 0) {
			currentDestination = p[p.Count - 1];
		}
		searching = false;
	}

    void OnDrawGizmos() {
        if (showGizmo && path != null && path.Count > 0) {
            Gizmos.color = gizmoColor;
            Gizmos.DrawLine(transform.position, path[0]);
            for (int i = 1; i < path.Count; i++) {
                Gizmos.DrawLine(path[i - 1], path[i]);
            }
        }
    }
}
