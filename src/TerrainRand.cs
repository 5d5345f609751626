/*
 * Holds a count, prefab and per-axis random rotation settings, running in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TerrainRand : MonoBehaviour
{
	public int count = 1000;
	public GameObject prefab;
	
	public float randomRotationX = 0;
	public float randomRotationY = 0;
	public float randomRotationZ = 0;
	
}
