/*
 * Scales the object uniformly by a curve sampled on the fractional part of level time, repeating
 * each second.
 */
using UnityEngine;

public class Bounce : MonoBehaviour {
    public AnimationCurve bounceCurve;
    void Start () {
        
	}
	
	void Update () {
	    transform.localScale =  Vector3.one * bounceCurve.Evaluate(Time.timeSinceLevelLoad - (int)Time.timeSinceLevelLoad);
	}
}
