/*
 * Spins this object each frame at _rotationSpeed degrees per second per axis, scaled by frame
 * time.
 */
using UnityEngine;

public class AutoRotate : MonoBehaviour {
	
	public Vector3 _rotationSpeed;

	private Transform _t;

	
	// Methods
	
	private void Awake () {
		_t = transform;
	}
	
	private void Update () {
		_t.Rotate(_rotationSpeed * Time.deltaTime);
	}

}
