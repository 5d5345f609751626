/*
 * Each physics step with a target set, moves this object to the target's position plus offset and
 * faces it toward the target.
 */
using UnityEngine;

public class AttachCamera : MonoBehaviour
{
  public Vector3 offset = new Vector3( 0, 5, -5 );
  Transform myTransform;
  public Transform target = null;
  
  void Start()
  {
    myTransform = transform;
  }
  
  void FixedUpdate()
  {
    if( target != null )
    {
      myTransform.position = target.position + offset;
      myTransform.LookAt( target.position, Vector3.up );
    }
  }
}
