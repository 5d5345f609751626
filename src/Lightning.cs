using UnityEngine;

/// <summary>
/// A lightning bolt from the object to targetTransform, drawn as a jagged line by the
/// LineRenderer on the object: Run shows it (redrawn every frame while it runs), Clear hides it.
/// </summary>
public class Lightning : MonoBehaviour
{
	public Transform targetTransform;

	/// <summary> Points along the bolt, ends included. </summary>
	public int m_Segments = 8;
	/// <summary> How far the middle points stray from the straight line. </summary>
	public float m_Jitter = 0.5f;

	private bool m_Running = false;

	public void Run()
	{
		m_Running = true;
		Draw();
	}

	public void Clear()
	{
		m_Running = false;
		foreach (LineRenderer line in GetComponentsInChildren<LineRenderer>(true))
		{
			line.enabled = false;
		}
	}

	public bool GetIsPlaying()
	{
		return m_Running;
	}

	void Update()
	{
		if (m_Running)
		{
			Draw();
		}
	}

	private void Draw()
	{
		LineRenderer line = GetComponent<LineRenderer>();
		if (null == line)
		{
			return;
		}
		Vector3 start = transform.position;
		Vector3 end = (null != targetTransform) ? targetTransform.position : start;
		int points = Mathf.Max(2, m_Segments);
		line.enabled = true;
		line.SetVertexCount(points);
		for (int i = 0; i < points; i++)
		{
			Vector3 point = Vector3.Lerp(start, end, i / (float)(points - 1));
			if (i > 0 && i < points - 1)
			{
				point += Random.insideUnitSphere * m_Jitter;
			}
			line.SetPosition(i, point);
		}
	}
}
