/*
 * Moves an enemy forward at 5 units per second. While it is visible and has a player assigned, it
 * fires three bullets at most once every 1.5 seconds. The bullets aim at the player and at points
 * 10 units to either side on x, and each is tagged Enemy.
 */
using UnityEngine;

public class cInputDemoBoss : MonoBehaviour
{
	public GameObject bulletPrefab;
	public Renderer renderedMesh;
	public Transform playerTransform;
	private float bulletTimer;
	// Use this for initialization
	void Start () {
		if(GetComponent<Renderer>())
		{
			renderedMesh = GetComponent<Renderer>();
		}
	}

	void Update()
	{
		// Without a renderer, visibility cannot be checked, so the object removes itself.
		if(!renderedMesh) {
			Destroy(gameObject);
			return;
		}
		transform.Translate(Vector3.forward * 5 * Time.deltaTime);
		if(playerTransform && renderedMesh.isVisible && Time.time > bulletTimer + 1.5f)
		{
			GameObject bullet;
			bullet = (GameObject)Instantiate (bulletPrefab, transform.position, Quaternion.identity); //main bullet
			bullet.transform.LookAt (playerTransform);
			bullet.tag="Enemy";
			bullet = (GameObject)Instantiate (bulletPrefab, transform.position, Quaternion.identity); //left hand bullet
			Vector3 leftHandPos = new Vector3 (playerTransform.position.x - 10, playerTransform.position.y,playerTransform.position.z);
			bullet.transform.LookAt (leftHandPos);
			bullet.tag="Enemy";
			bullet = (GameObject)Instantiate (bulletPrefab, transform.position, Quaternion.identity); //right hand bullet
			Vector3 rightHandPos = new Vector3 (playerTransform.position.x + 10, playerTransform.position.y,playerTransform.position.z);
			bullet.transform.LookAt (rightHandPos);
			bullet.tag="Enemy";
			// Setting the timer here starts the wait before the next volley. For example, a volley
			// fired at 3.0 lets the next one come after 4.5.
			bulletTimer = Time.time;
		}
	}
}
