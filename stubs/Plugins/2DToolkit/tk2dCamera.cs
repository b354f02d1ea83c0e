// Replacement for 2D Toolkit's camera and camera anchor: native resolution, the active camera, screen extents and anchor offsets; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	static readonly List<tk2dCamera> enabledCameras = new List<tk2dCamera>();

	public int nativeResolutionWidth = 960;
	public int nativeResolutionHeight = 640;

	static tk2dCamera()
	{
		EngineHost.Resetting += () => enabledCameras.Clear();
	}

	// The enabled camera that was enabled last.
	public static tk2dCamera Instance
	{
		get { return enabledCameras.Count > 0 ? enabledCameras[enabledCameras.Count - 1] : null; }
	}

	// The visible area in native pixels: the native width fills the screen's width, the height follows the screen's shape.
	public Rect ScreenExtents
	{
		get
		{
			if (Screen.width <= 0 || Screen.height <= 0)
				return new Rect(0, 0, nativeResolutionWidth, nativeResolutionHeight);
			return new Rect(0, 0, nativeResolutionWidth, (float)Screen.height * nativeResolutionWidth / Screen.width);
		}
	}

	void OnEnable()
	{
		enabledCameras.Remove(this);
		enabledCameras.Add(this);
	}

	void OnDisable()
	{
		enabledCameras.Remove(this);
	}
}

public class tk2dCameraAnchor : MonoBehaviour
{
	[SerializeField] Vector2 anchorOffsetPixels;
	[SerializeField] Camera anchorCamera;

	public Vector2 AnchorOffsetPixels
	{
		get { return anchorOffsetPixels; }
		set { anchorOffsetPixels = value; }
	}

	public Camera AnchorCamera
	{
		set { anchorCamera = value; }
	}

	// Places the transform at the offset (in the anchor camera's pixels), keeping its depth.
	public void ForceUpdateTransform()
	{
		transform.localPosition = new Vector3(anchorOffsetPixels.x, anchorOffsetPixels.y, transform.localPosition.z);
	}
}
