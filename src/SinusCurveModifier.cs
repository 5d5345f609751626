/*
 * Animates a mesh's vertices up and down along a sine wave. Once SetReady starts the coroutine, it
 * runs for the life of the component. Each vertex's phase is offset by the sum of its base
 * coordinates, so neighbouring vertices move out of step.
 */
using UnityEngine;
using System.Collections;

class SinusCurveModifier : MonoBehaviour
{
	public float scale = 10.0f;
	public float speed = 1.0f;

	private Mesh mesh;
	private Vector3[] baseHeight = new Vector3[0];
	private Vector3[] vertices = new Vector3[0];

	void Start ()
	{
	}

	void SetReady()
	{
		StartCoroutine("UpdateVertices");
	}

	IEnumerator UpdateVertices()
	{
		while (true)
		{
			int curQualityLevel = QualitySettings.GetQualityLevel();
			// At quality level 0 the vertices are not moved at all. The loop still waits one
			// second before checking the level again.
			if (curQualityLevel > 0)
			{
				for (int i = 0; i < vertices.Length; i++)
				{
					Vector3 baseVertex = baseHeight[i];
					float phase = Time.time * speed + baseVertex.x + baseVertex.y + baseVertex.z;
					Vector3 vertex = baseVertex;
					// The vertex height is base y plus sin(phase) × scale. With scale 10, the
					// offset stays between −10 and +10.
					vertex.y += Mathf.Sin(phase) * scale;
					vertices[i] = vertex;
				}
				mesh.vertices = vertices;
				mesh.RecalculateNormals();
			}

			// Lower quality levels refresh less often
			if (curQualityLevel > 2)
			{
				// Above level 2 the vertices update every frame. Levels 1 and 2 update every 0.1
				// seconds.
				yield return null;
			}
			else if (curQualityLevel > 0)
			{
				yield return new WaitForSeconds(0.1f);
			}
			else
			{
				yield return new WaitForSeconds(1.0f);
			}
		}
	}
}
