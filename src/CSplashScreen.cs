/*
 * Shows splash entries in turn, setting the sprite and camera background, then calls a
 * scene-manager load step one frame after each.
 */
using UnityEngine;
using System.Collections;

public class CSplashScreen : MonoBehaviour
{
	public AnimationCurve _curveBlendInOutScreen;
    public CSSplashScreenDataObject[] _diaShowBuffer;
	public tk2dSprite _sprite;
	public tk2dCamera _camera;
	public float _screenTimeForDia = 1.0f;

    #region inherited

    void Start()
    {	
		StartCoroutine(Run());
    }


    #endregion
	
	IEnumerator Run()
	{
		
		// Requires at least two buffer entries; yielding 1 waits one frame before each load call.
		SetDataObject(0);
		yield return 1;
		CCSceneManager.loadGame();
		
		SetDataObject(1);
		yield return 1;
		CCSceneManager.loadGame2();
	}

    void SetDataObject(int id)
	{
		_sprite.SetSprite(_diaShowBuffer[id].spriteName);
		HelperMethods.Expand(_sprite);
		_camera.camera.backgroundColor = _diaShowBuffer[id].backgroundColor;
	}

}
