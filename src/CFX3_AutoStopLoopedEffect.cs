/*
 * Stops the particle system and its children a set number of seconds after each enable.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX3_AutoStopLoopedEffect : MonoBehaviour {
private float d;

	//Auto-stop effect after 'EffectDuration' seconds

public float effectDuration=2.5f;

	void OnEnable () {
		d=effectDuration;
	}

	void Update () {
		// Once d drops to zero or below this check fails, so the stop runs once per enable, and
		// re-enabling restarts the countdown.
		if(d>0)
		{
			d-=Time.deltaTime;
			
			if(d<=0)
			{
				// Also disables CFX3_Demo_Translate on the same object, if there is one.
				particleSystem.Stop(true);

				CFX3_Demo_Translate trans=gameObject.GetComponent<CFX3_Demo_Translate>();
				if(trans!=null) trans.enabled=false;
			}
		}
	}
}
