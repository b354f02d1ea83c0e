using UnityEngine;
using System.Collections.Generic;

// Sends the touches (and the mouse) that hit a registered collider to its ITouchable3d. Switched
// off through enabled while a window is open.
public class TouchManager3d : MonoBehaviour
{
	public static TouchManager3d instance;

	const int MOUSE_ID = -1;

	class TouchState
	{
		public ITouchable3d _touchable;
		public RaycastHit _hit;
	}

	Dictionary<Collider, ITouchable3d> _touchables = new Dictionary<Collider, ITouchable3d>();
	Dictionary<int, TouchState> _touches = new Dictionary<int, TouchState>();
	// Fingers whose touch was ended by EndTouches count again only from their next touch.
	HashSet<int> _endedTouches = new HashSet<int>();
	bool _limitRaycastDistance;

	void Awake()
	{
		instance = this;
	}

	public void RegisterTouchable(ITouchable3d touchable, Collider collider)
	{
		_touchables[collider] = touchable;
	}

	// From now on rays reach no further than the far corner of the furthest registered collider,
	// measured from where the camera is at the time.
	public void OptimizeRaycastDistance()
	{
		_limitRaycastDistance = true;
	}

	float RaycastDistance(Vector3 origin)
	{
		if (!_limitRaycastDistance)
			return Mathf.Infinity;

		float distance = 0f;
		foreach (Collider collider in _touchables.Keys)
		{
			if (collider == null)
				continue;
			Bounds bounds = collider.bounds;
			distance = Mathf.Max(distance, Vector3.Distance(origin, bounds.center) + bounds.size.magnitude * 0.5f);
		}
		return distance;
	}

	// Every touch in progress gets its TouchEnd now, outside its touchable.
	public void EndTouches()
	{
		foreach (KeyValuePair<int, TouchState> touch in new List<KeyValuePair<int, TouchState>>(_touches))
		{
			_touches.Remove(touch.Key);
			_endedTouches.Add(touch.Key);
			touch.Value._touchable.TouchEnd(touch.Value._hit, false);
		}
	}

	void OnDisable()
	{
		EndTouches();
	}

	void Update()
	{
		// On a device the mouse only mirrors the first touch.
		if (Input.touchCount > 0)
		{
			for (int i = 0; i < Input.touchCount; i++)
			{
				Touch touch = Input.GetTouch(i);
				HandleTouch(touch.fingerId, touch.position, touch.phase);
			}
		}
		else if (Input.GetMouseButtonDown(0))
			HandleTouch(MOUSE_ID, Input.mousePosition, TouchPhase.Began);
		else if (Input.GetMouseButton(0))
			HandleTouch(MOUSE_ID, Input.mousePosition, TouchPhase.Moved);
		else if (Input.GetMouseButtonUp(0))
			HandleTouch(MOUSE_ID, Input.mousePosition, TouchPhase.Ended);
	}

	// A touch belongs to the first touchable it hits. Each frame it gets TouchStart (first frame)
	// or TouchContinue, then TouchMoveInside while it is over its touchable; TouchEnd when it is
	// lifted.
	void HandleTouch(int id, Vector3 position, TouchPhase phase)
	{
		bool lifted = phase == TouchPhase.Ended || phase == TouchPhase.Canceled;
		if (phase == TouchPhase.Began)
			_endedTouches.Remove(id);
		else if (_endedTouches.Contains(id))
		{
			if (lifted)
				_endedTouches.Remove(id);
			return;
		}

		RaycastHit hit;
		ITouchable3d hitTouchable = Raycast(position, out hit);
		TouchState state;

		if (!_touches.TryGetValue(id, out state))
		{
			if (lifted || hitTouchable == null)
				return;
			state = new TouchState { _touchable = hitTouchable, _hit = hit };
			_touches[id] = state;
			state._touchable.TouchStart(hit);
		}
		else
		{
			bool inside = hitTouchable == state._touchable;
			if (inside)
				state._hit = hit;
			if (lifted)
			{
				_touches.Remove(id);
				state._touchable.TouchEnd(state._hit, inside);
				return;
			}
			state._touchable.TouchContinue(state._hit);
		}

		if (hitTouchable == state._touchable && _touches.ContainsKey(id))
			state._touchable.TouchMoveInside(hit);
	}

	// The nearest registered collider on the ray from the camera through the screen point.
	ITouchable3d Raycast(Vector3 position, out RaycastHit hit)
	{
		Ray ray = Camera.main.ScreenPointToRay(position);
		ITouchable3d touchable = null;
		float nearest = RaycastDistance(ray.origin);
		hit = new RaycastHit();

		foreach (KeyValuePair<Collider, ITouchable3d> pair in _touchables)
		{
			RaycastHit colliderHit;
			if (pair.Key != null && pair.Key.enabled && pair.Key.gameObject.activeInHierarchy && pair.Key.Raycast(ray, out colliderHit, nearest))
			{
				hit = colliderHit;
				nearest = Vector3.Distance(ray.origin, colliderHit.point);
				touchable = pair.Value;
			}
		}
		return touchable;
	}
}
