/*
 * Keeps one persistent object per GameObject name. The first object with a name survives scene
 * loads and later ones destroy themselves. The name is released when the survivor is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class MakeSingleton : MonoBehaviour
{
	public static HashSet<string> _LoadedSingletons = new HashSet<string>();

	private bool _RemoveFromList = true;

	void Awake()
	{
		if (!_LoadedSingletons.Contains(gameObject.name))
		{
			DontDestroyOnLoad(gameObject);
			_LoadedSingletons.Add(gameObject.name);
		}
		else
		{
			// Cleared so this duplicate's OnDestroy leaves the survivor's name in the set.
			_RemoveFromList = false;
			DestroyImmediate(gameObject);
		}
	}
	void OnDestroy()
	{
		if (_RemoveFromList)
		{
			_LoadedSingletons.Remove(gameObject.name);
		}
	}
}
