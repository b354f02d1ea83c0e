/*
 * Receives touch start, continue, move and end callbacks, each carrying a Unity raycast hit.
 */
using UnityEngine;

public interface ITouchable3d
{
	void TouchStart(RaycastHit hit);
	void TouchContinue(RaycastHit hit);
	void TouchEnd(RaycastHit hit, bool endInside);
	void TouchMoveInside(RaycastHit hit);
}
