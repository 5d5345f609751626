using UnityEngine;
using System.Collections;

/// <summary>
/// Spins the object about a random or chosen axis, at a random speed between _AngularVelocityMin
/// and _AngularVelocityMax degrees per second.
/// </summary>
public class RandomRotation : MonoBehaviour 
{
	public enum Axis
	{
		RANDOM,
		X,
		Y,
		Z,
	}
	
	public float _AngularVelocityMin = 50f;
	public float _AngularVelocityMax = 100f;
	public bool _RandomizeSpinDirection = true;
	
	public Axis _WhichAxis = Axis.RANDOM;
	
	//storing the rotate axis, initialize it with zero length
	private Vector3 _randomAxis = Vector3.zero; 
	
	private float _angularVelocity;

	private Transform _transform;

	private bool _paused = false;
	
	// This will randomize the speed, axis and initial rotation amount
	void Awake()
	{
		_transform = transform;

		switch (_WhichAxis)
		{
		// Axis.RANDOM lands here and gets a normalized random direction.
		default:	// when _whichAxis was not set, randomize it.
			_randomAxis.x = Random.Range(-1f, 1f);
			_randomAxis.y = Random.Range(-1f, 1f);
			_randomAxis.z = Random.Range(-1f, 1f);
			_randomAxis.Normalize();
			break;
		case Axis.X:
			_randomAxis = Vector3.right;
			break;
		case Axis.Y:
			_randomAxis = Vector3.up;
			break;
		case Axis.Z:
			_randomAxis = Vector3.forward;
			break;
		}
		
		// get a random speed
		_angularVelocity = Random.Range(_AngularVelocityMin, _AngularVelocityMax);

		// set initial rotation
		_transform.Rotate(_randomAxis, Random.Range(0.0f, 360.0f));

		// and randomize whether the spinning should go clockwise or counterclockwise?
		if (_RandomizeSpinDirection && Random.Range(0, 1000) < 500)
		{
			// Random.Range with int arguments excludes the maximum, so drawing 0 to 999 gives an
			// even chance of reversing.
			_angularVelocity = -_angularVelocity;
		}
	}

	void OnEnable()
	{
		Messenger<bool>.AddListener(gameObject, "PauseWorld", OnPauseWorld);
		// A speed of zero starts no coroutine.
		if (Mathf.Abs(_angularVelocity) > Mathf.Epsilon)
		{
			StartCoroutine(UpdateRotation());
		}
	}
	
	void OnDisable()
	{
		Messenger<bool>.RemoveListener(gameObject, "PauseWorld", OnPauseWorld);
	}
	
	void OnPauseWorld(ref bool pauseWorld)
	{
		_paused = pauseWorld;
	}
	
	IEnumerator UpdateRotation()
	{
		float lastTime = Time.time;
		while (true)
		{
			float thisTime = Time.time;
			// Uses elapsed time rather than the wait length, so speed stays per second when
			// updates run late. lastTime also advances while paused, so resuming causes no jump.
			float deltaTime = thisTime - lastTime;
			lastTime = thisTime;

			if (!_paused)
				_transform.Rotate(_randomAxis, deltaTime * _angularVelocity);
			yield return new WaitForSeconds(0.0333f);
		}
	}
}
