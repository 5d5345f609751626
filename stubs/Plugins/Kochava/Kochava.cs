// Stand-in for the Kochava install-tracking component: it records and sends nothing.
using UnityEngine;

public class Kochava : MonoBehaviour
{
}
