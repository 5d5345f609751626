using UnityEngine;

/// <summary>
/// A scene helper component of the match scenes; the network object clears every one of them
/// when it resets the scene.
/// </summary>
public class MeshCombine : MonoBehaviour
{
}
