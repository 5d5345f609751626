using UnityEngine;

/// <summary>
/// Has no members; the type alone is the marker.
/// </summary>
public class PPAssemblyLocator : MonoBehaviour
{
    //dummy script used to find assembly-csharp.dll
}
