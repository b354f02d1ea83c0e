using System.Collections;
using UnityEngine;

/// <summary>
/// Moves a kinematic pusher back and forth along z by evaluating _animCurve on a counter kept in
/// [0,1), and runs a two-phase big push on demand.
/// </summary>
public class CDCoinPusher : MonoBehaviour, IPausable
{
    public const float COUNTER_START = 0.5f;
    const float PUSH = 2.6f;
	
	Rigidbody _rb;
	BoxCollider _collider;
	public AnimationCurve _animCurve;
	public float _speed;
	public float _speedBackup;
	public Vector3 _backPosition;
	public Vector3 _fwdPosition;
	Vector3 _fwdPositionBackup;
	float _counter;

	public PhysicMaterial _physMaterial;

	public static CDCoinPusher instance;

	Vector3 _bigPushBeginV3;
	public bool _bigPushing;
	int _bigPushPhase;

	void IPausable.Pause()
	{
		enabled = false;
	}

	void IPausable.UnPause()
	{
		enabled = true;
	}

	void Awake()
	{
		instance = this;
		PauseManager.m_instance.AddObject(this);
		// If no collider was wired in the scene, a kinematic, gravity-free body and box collider
		// are added to the object named "pusher" at runtime.
		if(_collider == null)
		{
			GameObject pusher = GameObject.Find("pusher");
			_collider = pusher.AddComponent<BoxCollider>();
			_rb = pusher.AddComponent<Rigidbody>();
			_rb.isKinematic = true;
			_rb.useGravity = false;
			_collider.material = _physMaterial;
		}
		else
		{
			_rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
		}

		//set positions in the event theyve not been positioned in set up of scene
		float pusheLength = _collider.bounds.size.z;
		_fwdPosition = _rb.position;
		_fwdPositionBackup = _fwdPosition;
		_backPosition = _fwdPosition;
		_backPosition.z -= pusheLength * 0.9f;
		_speedBackup = _speed;
		resetPusher();
		_rb.position = _backPosition;
		_rb.MovePosition(Vector3.Lerp(_bigPushBeginV3, _backPosition, _animCurve.Evaluate(_counter)));
	}

	public float counterStartPosition()
	{
		return COUNTER_START;
	}

	public float resetPusher() //clear counter and return previous value
	{
		ConsoleLog.instance.AddMessage("RESETTING PUSHER");
		float previous = _counter;
		_counter = CDCoinPusher.COUNTER_START;
		return previous;
	}

	void FixedUpdate()
	{
		if (_bigPushing)
		{
			// Subtracting the floor wraps the counter into [0,1) so the curve loops; a counter of
			// 1.3 becomes 0.3.
			_counter += Time.deltaTime * _speed;
			_counter -= Mathf.Floor(_counter);
			if(_bigPushPhase == 0)
			{
				_rb.MovePosition(Vector3.Lerp(_bigPushBeginV3, _backPosition, _animCurve.Evaluate(_counter)));
			}
			else if(_bigPushPhase == 1)
			{
				_rb.MovePosition(Vector3.Lerp(_fwdPosition, _backPosition, _animCurve.Evaluate(_counter)));
			}
		}
		else
		{
			_counter += Time.deltaTime * _speed;
			_counter -= Mathf.Floor(_counter);
			_rb.MovePosition(Vector3.Lerp(_fwdPosition, _backPosition, _animCurve.Evaluate(_counter)));
		}
	}

	public void BigPush()
	{
		StartCoroutine(PushOutCor());
	}
	
	/// <summary>
	/// Phase 0 pulls the pusher to the back from wherever it is; phase 1 runs one stroke to a
	/// forward point PUSH units past normal, then all settings are restored.
	/// </summary>
	public IEnumerator PushOutCor()
	{
		_bigPushing = true;
		_bigPushBeginV3 = _rb.transform.position;
		_counter = 0;

		if (Vector3.Distance(_rb.transform.position, _backPosition) > 2) //dont move to back if we are already short distance away.
		{
			_bigPushPhase = 0;
			//calc speed to ensure same sec time regardless how far the board already is pushed
			_speed = Mathf.Max(0.5f, Vector3.Distance(_bigPushBeginV3, _backPosition) / Vector3.Distance(_fwdPosition, _backPosition));
			//wait for movementt
			while (Vector3.Distance(_rb.transform.position, _backPosition) > 0.01f)
				yield return 1;
		}
		
		_counter -= Mathf.Floor(_counter);
		_speed = _speedBackup * 1.35f;
		_fwdPosition += Vector3.forward * PUSH;
		
        
		_bigPushPhase = 1;
		//pass the fwd position by through animation curve
		Vector3 tempV3 = Vector3.Lerp(_fwdPosition, _backPosition, _animCurve.Evaluate(_counter));
		// Steps the counter forward, over at most one pass of the curve, until the curve position
		// matches where the pusher already is, so phase 1 starts without a jump; without a match
		// within 0.01 the closest step is taken.
		float best = _counter;
		float bestDistance = Vector3.Distance(tempV3, _rb.transform.position);
		while(_counter < 1f && Vector3.Distance(tempV3, _rb.transform.position) > 0.01f)
		{
			_counter += 0.01f;
			tempV3 = Vector3.Lerp(_fwdPosition, _backPosition, _animCurve.Evaluate(_counter));
			float distance = Vector3.Distance(tempV3, _rb.transform.position);
			if(distance < bestDistance)
			{
				best = _counter;
				bestDistance = distance;
			}
		}
		_counter = best;
		
		//wait for its former dest position
		while(Vector3.Distance(_rb.transform.position, _fwdPosition) > 0.01f)
			yield return 1;
		// wait for pusher to go back
		while(Vector3.Distance(_rb.transform.position, _backPosition) > 0.01f)
			yield return 1;
		// Balances the 0.01 steps added while searching; the next FixedUpdate floor-wraps any
		// negative value back into range.
		_counter--;
		//restore settigns
		_fwdPosition = _fwdPositionBackup;
		_speed = _speedBackup;
		_bigPushing = false;
	}

	public static bool IsBigPushing()
	{
		return CDCoinPusher.instance._bigPushing;
	}
}
