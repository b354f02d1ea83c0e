// Shared by the service stand-ins: answers on a later frame of the engine loop, as the real plug-ins call back.
using System;
using System.Collections;
using UnityEngine;

class NextFrame : MonoBehaviour
{
	static NextFrame host;

	public static void Run(Action action)
	{
		if (host == null)
			host = new GameObject("plug-in callbacks").AddComponent<NextFrame>();
		host.StartCoroutine(After(action));
	}

	static IEnumerator After(Action action)
	{
		yield return null;
		action();
	}
}
