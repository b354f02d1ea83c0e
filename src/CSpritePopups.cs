/*
 * Creates on-screen popups from static code: text or sprite badges that grow in the screen centre,
 * text that rises and fades in the world, and items or text that fly along an arc to a target.
 * Centre popups grow through HOTween and are staggered through _nextUpwardsSpawnTime so that
 * several spawned together start one after another. The class is not a MonoBehaviour, so its
 * coroutines run either on the tk2dSprite of a lazily created "popup container" object or through
 * CCSceneManager.StartGlobalCoroutine. Prefabs are loaded from Resources on first use and cached
 * in static fields. The level-up sequence ties these together: rays, a centre badge, and a coin
 * bonus flying into the coin bank, which is credited when it arrives.
 */
using System;
using System.Collections;
using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Helper to create "Achievement Unlocked"-Style messages from game code.
/// </summary>
public class CSpritePopups
{
    /// <summary>
    /// Each value selects one sprite name in SpawnSpritePopupFromCenter.
    /// </summary>
    public enum PopupType{
        AMAZING,
	    BONUS_COIN,
	    CHALLENGE_BEGAN,
	    COINWALL,
	    LEVELUP,
	    PINATA,
	    PRIZECOLLECTED,
	    PRIZEDROP,
	    XP
    }

	private const float UPWARDS_SPAWN_BUFFER = 0.5f; // leave at least totalSpan/count space at the start.
    private static GameObject _prefabText;
	/// <summary>
	/// Holds the Time.time at which the last coroutine blow-up started, and is used to space those
	/// blow-ups at least one second apart.
	/// </summary>
	private static float _timeSinceLastpopupMovementUpwardsBegin = 0f;
	/// <summary>
	/// Earliest start time for the next centre popup tween; when it is in the past, a new popup
	/// starts at once.
	/// </summary>
	private static float _nextUpwardsSpawnTime = 0f; // default to now
	public static bool _doingTextPopup = false;
	public static GameObject _spritePopupPrefab;
    static private GameObject _popupRoot = null;
	
    static IEnumerator popupMovementBlowUp( tk2dTextMesh obj, float maxLifeTime, float scaleOverall = 1f, float tweenCurveBow = 0.5f )
    {
        float lifeTime = 0f;

        Color color = obj.color;
        Color color2 = obj.color2;

		// Sizes scale with the aspect ratio, e.g. at 16:9 (1.78) they grow from about 89 to about
		// 889.
		float screenRatio = ((float)Screen.width) / ((float)Screen.height);
		float beginScale = (0.05f)*screenRatio*1000f;
		float endScale = (0.5f)*screenRatio*1000f;
		
		// only one at a time, delay if others are still on the way
		AnimationCurve alphaCurve = MainUi.instance._spritePopupFadeOutAlpha;
		// Waits until one second has passed since the previous blow-up began.
		while( _timeSinceLastpopupMovementUpwardsBegin + 1f > Time.time ) {
			yield return 0;
		}
		_timeSinceLastpopupMovementUpwardsBegin = Time.time;
		
        while( true )
        {
            // The power curve makes growth fast at first: with bow 0.5, half the lifetime gives
            // about 71% of the full growth.
            float scale = beginScale + Mathf.Pow(lifeTime / maxLifeTime, tweenCurveBow) * (endScale - beginScale);
			obj.transform.localScale = new Vector3(scale, scale, scale) * scaleOverall;
            float alpha = alphaCurve.Evaluate(lifeTime / maxLifeTime);
			alpha = 1f;
            obj.color = new Color( color.r, color.g, color.b, alpha );
            obj.color2 = new Color( color2.r, color2.g, color2.b, alpha );
            obj.Commit();
					
            if ( lifeTime > maxLifeTime )
            {
                GameObject.Destroy( obj.gameObject );
                yield break;
            }
            lifeTime += Time.deltaTime;
            yield return 0;
        }
    }
	
    static void popupMovementBlowUp_tween( GameObject popup_go, float maxLifeTime, float scaleOverall = 1f )
    {
        Vector3 beginScale = Vector3.zero;
		Vector3 endScale = Vector3.one * 200f * scaleOverall;
		AnimationCurve scaleCurve = MainUi.instance._spritePopupScaleCurve;
        
		float tweenDelay = 0f;
		
		// Example for three popups in one frame at time 10: delays 0, 0.5 and 1.0, with the next
		// free slot moving 10.5, 11.0, 11.5.
		if(_nextUpwardsSpawnTime > Time.time) {
			tweenDelay = _nextUpwardsSpawnTime -Time.time;
			_nextUpwardsSpawnTime += UPWARDS_SPAWN_BUFFER;
		} else {
			_nextUpwardsSpawnTime = Time.time + UPWARDS_SPAWN_BUFFER;
		}
		
        popup_go.transform.localScale = beginScale;
        HOTween.To( popup_go.transform, maxLifeTime
			, new TweenParms()
			.Prop("localScale",endScale)
			.Ease(scaleCurve)
			.Delay(tweenDelay)
			.UpdateType(UpdateType.TimeScaleIndependentUpdate)
			.OnComplete(CleanupPopup, popup_go)
	  	);
    }

    /// <summary>
    /// OnComplete passes the popup object as its first parameter, which is destroyed here.
    /// </summary>
    static void CleanupPopup(TweenEvent e)
    {
		_doingTextPopup = false;
        GameObject.Destroy( e.parms[0] as UnityEngine.Object );
    }
	

    static IEnumerator popupMovementUpwards( tk2dTextMesh obj )
    {
		float lifeTime = 0f;
		float maxLifeTime = 2f;
		float raisingHeight = 5f;
		float tweenCurveBow = 0.25f;

		float beginY = obj.transform.position.y;
		
        Color color = obj.color;
        Color color2 = obj.color2;
		
        AnimationCurve alphaCurve = MainUi.instance._spritePopupFadeOutAlpha;
		while( true )
		{
			// move the message upwards
			obj.transform.position = new Vector3( obj.transform.position.x, beginY + Mathf.Pow(lifeTime / maxLifeTime, tweenCurveBow) * raisingHeight, obj.transform.position.z );
			// Copies the main camera's rotation each frame so the text stays facing the view.
			obj.transform.rotation = Camera.main.transform.rotation;
			// Grows 0.1% per frame, so the growth depends on frame rate.
			obj.transform.localScale *= 1.001f;
			
			// fadeout
			float alpha = alphaCurve.Evaluate(lifeTime / maxLifeTime);
			obj.color = new Color( color.r, color.g, color.b, alpha );
			obj.color2 = new Color( color2.r, color2.g, color2.b, alpha );
			obj.Commit();
			
			if ( lifeTime > maxLifeTime )
			{
				GameObject.Destroy( obj.gameObject );
				yield break;
			}
			lifeTime += Time.deltaTime;
			yield return 0;
		}
    }
	
	
	/// <summary>
	/// Three phases: the item grows for 0.5 s toward scale 0.75, flies along an arc to posEnd in
	/// 0.33 s, then shrinks while drifting slightly past it. Only after that is the bank, if given,
	/// credited with the amount.
	/// </summary>
	public static IEnumerator SpawnCollectedItemCor( int ammount, string spriteTextureName, Vector3 posBegin, Vector3 posEnd, CDCoinBank bank = null, float curveDir = 1 )
	{
		CDLevelUpBonusItem bonus = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Popups/LevelUpBonusItem"))).GetComponent<CDLevelUpBonusItem>();
		float s = 0.001f;
		bonus.transform.localScale = new Vector3( s, s, s );
		bonus.transform.position = posBegin;
		bonus.Setup(ammount, spriteTextureName);
		
		Vector3 direction = posEnd - posBegin;
		posBegin.z = Mathf.Min(posBegin.z, posEnd.z); // HAXX, make sure medaille is on top..
		direction.z = 0f;
		// direction turned 90 degrees in the xy plane, used for the sideways bulge of the arc.
		Vector3 directionTurned = new Vector3(direction.y, -direction.x, direction.z);
		
		// first, scale up from nothing
		float i = 0;
		while (i < 1) {
		    // Eases toward 0.75 at a rate of 10 per second rather than linearly, so the scale
		    // reached depends on frame times.
		    s += (0.75f - s) * 10 * Time.deltaTime;
		    bonus.transform.localScale = new Vector3( s, s, s );
            yield return 0;
            i += Time.deltaTime / 0.5f;
		}
		// fly to bank
		i = 0;
		while (i < 1) {
			// sin(i·π) is 0 at both ends and peaks mid-flight, bulging 0.33 of the travel length
			// sideways; the sign of curveDir picks the side.
			bonus.transform.position = posBegin + direction * i + directionTurned * Mathf.Sin(i*Mathf.PI) * 0.33f * curveDir;
            yield return 0;
            i += Time.deltaTime / 0.33f;
		}
	    // scale down to nothing
		while (i < 1.1f) {
		    s += (- s) * 10 * Time.deltaTime;
		    bonus.transform.localScale = new Vector3( s, s, s );
			bonus.transform.position = posBegin + direction * i;
            yield return 0;
            i += Time.deltaTime / 1.25f;
		}
		
		if (bank != null) {
			bank.balanceCoinCountIfNoOverdraft(ammount);
		}
		
		bonus.gameObject.SetActive(false);
		UnityEngine.Object.Destroy(bonus.gameObject);
	}


	/// <summary>
	/// Same three phases as SpawnCollectedItemCor for a caption on the UI camera's layer, with a 1
	/// s grow toward 100, a 0.05 arc bulge, no crediting, and no movement while shrinking.
	/// </summary>
	private static IEnumerator SpawnTextMovingAlongLineCor( string caption, Vector3 posBegin, Vector3 posEnd)
	{
		tk2dTextMesh bonus = ((GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Popups/TextPopup"))).GetComponent<tk2dTextMesh>();
		float s = 0.001f;
		bonus.transform.localScale = new Vector3( s, s, s );
		bonus.transform.position = posBegin;
		bonus.text = caption;
        bonus.color = Color.white;
        bonus.color2 = Color.white;
        bonus.Commit();
        
		Vector3 direction = posEnd - posBegin;
		posBegin.z = Mathf.Min(posBegin.z, posEnd.z); // HAXX, make sure medaille is on top..
		direction.z = 0f;
		Vector3 directionTurned = new Vector3(direction.y, -direction.x, direction.z);
		
		tk2dCamera cam = MainUi.instance._uiCamera;
		bonus.gameObject.layer = cam.gameObject.layer;
		// first, scale up from nothing
		float i = 0;
		while (i < 1) {
		    s += (100 - s) * 10 * Time.deltaTime;
		    // The x scale is negated, so the caption is mirrored horizontally.
		    bonus.transform.localScale = new Vector3( -s, s, s );
            yield return 0;
            i += Time.deltaTime / 1.0f;
		}
		// fly to bank
		i = 0;
		while (i < 1) {
			bonus.transform.position = posBegin + direction * i + directionTurned * Mathf.Sin(i*Mathf.PI) * 0.05f;
            yield return 0;
            i += Time.deltaTime / 0.33f;
		}
	    // scale down to nothing
		while (i < 1.1f) {
		    s += (- s) * 10 * Time.deltaTime;
		    bonus.transform.localScale = new Vector3( -s, s, s );
            yield return 0;
            i += Time.deltaTime / 1.25f;
		}
		
		bonus.gameObject.SetActive(false);
		UnityEngine.Object.Destroy(bonus.gameObject);
	}
		
	
	private static IEnumerator SpawnLevelUpMessageCor() {
		tk2dCamera cam = MainUi.instance._uiCamera;
		
		GameObject rays = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/Popups/Rays"));
		rays.layer = cam.gameObject.layer;
		float s = 0.001f;
		rays.transform.localScale = new Vector3( s, s, s );
		// Centres the rays on the UI camera's native resolution, pushed 10 units forward and
		// raised by 20% of the screen height.
		rays.transform.position = tk2dCamera.Instance.transform.localToWorldMatrix.MultiplyPoint( Vector3.forward ) +
			new Vector3((float)(cam.nativeResolutionWidth/2), (float)(cam.nativeResolutionHeight/2),0f) +
			Vector3.forward * 10f + Vector3.up * ((float)cam.nativeResolutionHeight)*0.2f;
		rays.GetComponent<tk2dSprite>().color = new Color(0.4f, 0.8f, 1f);
		
		SpawnSpritePopupFromCenter(PopupType.LEVELUP);
		
		float t = 0f;
		// Grows toward 1.5 at a rate of 4 per second for 1.5 s.
		while(t < 1.5) {
			t+=Time.deltaTime;
			s += (1.5f - s) * 4f * Time.deltaTime;
			rays.transform.localScale = new Vector3( s, s, s );
			yield return 0;
		}
		
		// After the rays have grown, ten coins' worth fly from just in front of the rays to the
		// current game mode's coin bank, which is credited on arrival.
		CCSceneManager.StartGlobalCoroutine(SpawnCollectedItemCor(10, "coinsRemaining_UI",
            rays.transform.position-Vector3.forward*2f, 
            MainUi.instance._gameModeCurrent._coinBankUi.transform.position-Vector3.forward*10f, MainUi.instance._gameModeCurrent._coinBank, 1));
        // let sprite fly away
		t = 0f;
		// fly away and fade Out
		while(t < 2f) {
			t+=Time.deltaTime;
			s += (- s) * 2f * Time.deltaTime;
			rays.transform.localScale = new Vector3( s, s, s );
			yield return 0;
		}
		// remove sprite
		rays.SetActive(false);
		UnityEngine.Object.Destroy(rays);
	}
	public static void SpawnLevelUpMessage() {
	    // Runs as a global coroutine because this class has no object to host one.
	    CCSceneManager.StartGlobalCoroutine(SpawnLevelUpMessageCor());
	}
	
    public static GameObject SpawnTextPopupFromCenter( string caption, Color color, float maxLifeTime = 1.2f, float scale = 1f, float tweenCurveBow = 0.5f )
    {
		assureRoot();
		
		if(_prefabText == null) {
			_prefabText = Resources.Load("Prefabs/Popups/TextPopup") as GameObject;
		}
        GameObject popup_go = GameObject.Instantiate( _prefabText ) as GameObject;
        tk2dTextMesh obj = popup_go.GetComponent<tk2dTextMesh>();
        obj.text = caption;
        // color is dimmed by 0.8 and color2 brightened by 1.2, giving the text a gradient at full
        // alpha.
        obj.color = new Color( color.r * 0.8f, color.g * 0.8f, color.b * 0.8f, 1f );
        obj.color2 = new Color( color.r * 1.2f, color.g * 1.2f, color.b * 1.2f, 1f );
        obj.Commit();
        tk2dCamera cam = MainUi.instance._uiCamera;
        // Horizontally centred at 78% of the native screen height, starting at zero scale until
        // the tween grows it.
        popup_go.transform.position = new Vector3( (float)cam.nativeResolutionWidth * 0.5f, (float)cam.nativeResolutionHeight * 0.78f, 200f );
        popup_go.transform.localScale = Vector3.zero;
        popup_go.transform.rotation = Quaternion.Euler(0, 0, 0);
        popup_go.layer = cam.gameObject.layer;

        popupMovementBlowUp_tween(popup_go, maxLifeTime, scale );
        return popup_go;
    }
    
    public static GameObject SpawnSpritePopupFromCenter( PopupType popupType, float maxLifeTime = 1.2f, float scale = 1f, float tweenCurveBow = 0.5f )
    {
		if(_spritePopupPrefab == null) {
			_spritePopupPrefab = Resources.Load("Prefabs/Popups/SpritePopup") as GameObject;
		}
        GameObject popup_go = GameObject.Instantiate( _spritePopupPrefab ) as GameObject;
        tk2dSprite sprite = popup_go.GetComponent<tk2dSprite>();
        if(popupType == PopupType.AMAZING) {
			// A type outside this list leaves the prefab's default sprite.
			sprite.SetSprite( "feedback_amazing" );
		} else if(popupType == PopupType.BONUS_COIN) {
			sprite.SetSprite( "feedback_bonuscoin" );
		} else if(popupType == PopupType.CHALLENGE_BEGAN) {
			sprite.SetSprite( "feedback_challenge" );
		} else if(popupType == PopupType.COINWALL) {
			sprite.SetSprite( "feedback_coinwall" );
		} else if(popupType == PopupType.LEVELUP) {
			sprite.SetSprite( "feedback_levelup" );
		} else if(popupType == PopupType.PINATA) {
			sprite.SetSprite( "feedback_pinata" );
		} else if(popupType == PopupType.PRIZECOLLECTED) {
			sprite.SetSprite( "feedback_prizecollected" );
		} else if(popupType == PopupType.PRIZEDROP) {
			sprite.SetSprite( "feedback_prizedrop" );
		} else if(popupType == PopupType.XP) {
			sprite.SetSprite( "feedback_xp" );
		}
        tk2dCamera cam = MainUi.instance._uiCamera;
        popup_go.transform.position = new Vector3( (float)cam.nativeResolutionWidth * 0.5f, (float)cam.nativeResolutionHeight * 0.78f, 200f );
        popup_go.transform.localScale = Vector3.zero;
        popup_go.transform.rotation = Quaternion.Euler(0, 0, 0);
        popup_go.layer = cam.gameObject.layer;

        // An overall scale of 0.005 makes the tween's end scale 200 × 0.005 = 1.
        popupMovementBlowUp_tween(popup_go, maxLifeTime, 0.005f );
        return popup_go;
    }

    public static void SpawnTextPopupShootingUp( Vector3 position, string caption, Color color )
    {
		assureRoot();
		
		if(_prefabText == null) {
			_prefabText = Resources.Load("Prefabs/Popups/TextPopup") as GameObject;
		}
        GameObject popup_go = GameObject.Instantiate( _prefabText ) as GameObject;
        tk2dTextMesh obj = popup_go.GetComponent<tk2dTextMesh>();
        obj.text = caption;
        obj.color = new Color( color.r * 0.8f, color.g * 0.8f, color.b * 0.8f, 1f );
        // Multiplying the whole colour also scales its alpha, unlike the centre text popup.
        obj.color2 = color*1.2f;
        obj.Commit();
     	popup_go.transform.position = position;

		// use coroutine to move upwards
	    _popupRoot.GetComponent<tk2dSprite>().StartCoroutine(popupMovementUpwards( obj ));
    }
	
	/// <summary>
	/// Creates the container once; the tk2dSprite added here is what SpawnTextPopupShootingUp
	/// starts its coroutines on.
	/// </summary>
	static void assureRoot() {
		if(_popupRoot == null) {
			_popupRoot = new GameObject("popup container");
			_popupRoot.AddComponent<tk2dSprite>();
		}
	}
}
