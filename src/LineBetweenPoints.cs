/*
 * Draws a two-point line from origin to destination each frame using this object's LineRenderer.
 */
using UnityEngine;

public class LineBetweenPoints : MonoBehaviour
{
	private LineRenderer line_renderer;
	public Transform origin;
	public Transform destination;

	void Awake ()
	{
		line_renderer = GetComponent<LineRenderer>();
		// Without a LineRenderer the component removes itself, so Update never runs against a
		// missing renderer.
		if (null == line_renderer)
			DestroyImmediate(this);
	}

	void Update ()
	{
		// Both ends are set again every frame, so the line follows the two transforms as they
		// move.
		line_renderer.SetPosition (0, origin.position);
		line_renderer.SetPosition (1, destination.position);
	}
}
