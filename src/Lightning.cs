using UnityEngine;

/// <summary>
/// A lightning bolt drawn by the LineRenderer(s) on its object: Run shows it, Clear hides it.
/// </summary>
public class Lightning : MonoBehaviour
{
	public void Run()
	{
		SetVisible(true);
	}

	public void Clear()
	{
		SetVisible(false);
	}

	private void SetVisible(bool visible)
	{
		foreach (LineRenderer line in GetComponentsInChildren<LineRenderer>(true))
		{
			line.enabled = visible;
		}
	}
}
