/*
 * Each physics step drives the attached CharacterController across the X–Z plane, using the
 * Horizontal and Vertical axes scaled by speed.
 */
using UnityEngine;

public class MovementScript : MonoBehaviour 
{
    public float speed = 10;
    private CharacterController cc;

    private void Awake()
    {
        cc = GetComponent <CharacterController> ();
    }

    private void FixedUpdate()
    {
        Vector3 cInputDir = Vector3.zero;

        cInputDir.x = Input.GetAxis("Horizontal") * speed;
        cInputDir.z = Input.GetAxis("Vertical") * speed;

        cc.SimpleMove(cInputDir);
    }
}
