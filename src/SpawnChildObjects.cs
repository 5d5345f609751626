using UnityEngine;

/// <summary>
/// Marks an object that brings child objects with it when spawned (a collectable's contents);
/// previews take it off so nothing extra appears.
/// </summary>
public class SpawnChildObjects : MonoBehaviour
{
}
