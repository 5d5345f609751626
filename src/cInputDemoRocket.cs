/*
 * A missile that chases the object tagged Player and speeds up over time. On contact it destroys
 * itself and the player and spawns an explosion. It removes itself after five seconds, or once its
 * target is gone.
 */
using UnityEngine;

public class cInputDemoRocket : MonoBehaviour
{
	public GameObject explosionPrefab;
	private GameObject target;
	private float _startTime;
	private float _speed;
	// Use this for initialization
	void Start ()
	{
		_startTime = Time.time;
		target = GameObject.FindWithTag ("Player");
		gameObject.name = "Missile";
		Destroy (gameObject, 5);
	}

	void OnTriggerEnter(Collider col)
	{
		if (col.tag == "Player")
		{
			Destroy(gameObject);
			Destroy(target.gameObject);
			Instantiate(explosionPrefab, target.transform.position, Quaternion.identity);
		}
	}

	void Update ()
	{
		if (target)
		{
			// The lower bound grows with age, so for the first four seconds speed is elapsed
			// seconds plus 6. For example, after 2 seconds it is 8.
			_speed = Mathf.Clamp(_speed,((Time.time - _startTime) + 6f),10);
			transform.LookAt(target.transform);
			transform.Translate(Vector3.forward * _speed * Time.deltaTime);
			// Keeping only the yaw angle stops the missile from pitching toward a target at a
			// different height.
			transform.eulerAngles = new Vector3(0f,transform.eulerAngles.y,0f);
		}
		else
		{
			Destroy(gameObject);
		}
	}
}
