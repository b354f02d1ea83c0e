// Replacement for 2D Toolkit's UI item and scrollable area: a press (Click, the host's way to tap) raises the events and sends the configured method name; the area holds its scroll state.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName = "";

	public event Action OnDown;
	public event Action OnRelease;
	public event Action OnClick;

	// Taps a disabled or inactive item, or one whose collider is off, do nothing (false).
	public bool Click()
	{
		Collider c = GetComponent<Collider>();
		if (!enabled || !gameObject.activeInHierarchy || (c != null && !c.enabled))
			return false;
		if (OnDown != null)
			OnDown();
		if (OnRelease != null)
			OnRelease();
		if (OnClick != null)
			OnClick();
		if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnClickMethodName))
			sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this);
		return true;
	}
}

public class tk2dUIScrollableArea : MonoBehaviour
{
	[SerializeField] float _value;
	[SerializeField] float _contentLength;
	[SerializeField] float _visibleAreaLength;
	public tk2dUIItem backgroundUIItem;

	public event Action<tk2dUIScrollableArea> OnScroll;

	public float Value
	{
		get { return _value; }
		set
		{
			_value = Mathf.Clamp01(value);
			if (OnScroll != null)
				OnScroll(this);
		}
	}

	public float ContentLength
	{
		get { return _contentLength; }
		set { _contentLength = value; }
	}

	public float VisibleAreaLength
	{
		get { return _visibleAreaLength; }
		set { _visibleAreaLength = value; }
	}

	public void SetScrollPercentWithoutEvent(float newScrollPercent)
	{
		_value = Mathf.Clamp01(newScrollPercent);
	}
}
