using UnityEngine;

public class Initialiser : MonoBehaviour {

	// Use this for initialization
	void Start () 
    {
        // Runs the scene manager entry point once, then removes this bootstrap object.
        CCSceneManager.main();
        Destroy(this.gameObject);
	}
}
