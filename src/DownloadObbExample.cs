/*
 * Declares an empty MonoBehaviour component with no fields or methods.
 */
using UnityEngine;
using Ionic.Zlib;
using Path = System.IO.Path;

public class DownloadObbExample : MonoBehaviour {

}
