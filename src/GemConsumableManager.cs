/*
 * Shows one gem-bought consumable button at a time, sliding its camera anchor on and off screen
 * with HOTween, and keeps the gem total text in step with the gems bank. Update counts frames down
 * on timer. When the timer runs out, a showing button is slid away and a random gap starts;
 * otherwise the next entry of rotatingList is shown. Other code can also call show directly, as
 * for the coin refill, and consumableCheck decides which requests go through. Pause, UnPause,
 * HideConsumables and ShowConsumables only switch the _active flag that Update reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins.Core;

public class GemConsumableManager : MonoBehaviour, IPausable
{
	public enum Consumable
	{
		NONE,
		COIN_WALL,
		COIN_REFILL,
		MYSTERY_COIN,
		MYSTERY_PRIZE,
		BIG_PUSH
	}
	public enum GameMode
	{
		NORMAL,
		CHALLENGE
	}
	/// <summary>
	/// These costs are written onto the button labels by AttachToGemsUI.
	/// </summary>
	public const int buyCoinRefill_cost = 9;
	public const int buyCoinWall_cost = 4;
	public const int buyBigPush_cost = 6;
	public const int buyMysteryPrize_cost = 4;
	public const int buyMysteryCoin_cost = 3;

	/// <summary>
	/// This is the gap between consumables in seconds. Update picks a whole number from 12 to 20,
	/// since Random.Range excludes its int maximum, and multiplies it by 30, giving 360 to 600
	/// frames.
	/// </summary>
	const int TIME_BETWEEN_MIN = 12;
	const int TIME_BETWEEN_MAX = 20;

	public static GemConsumableManager instance;
	
	private bool _active;					//controls whether the manager is active or not

	GameObject buyCoinRefill;
	GameObject buyCoinWall;
	GameObject buyMysteryPrize;
	GameObject buyMysteryCoin;	
	GameObject buyBigPush;
	
	UnityEngine.Vector2 OFFSCREEN_V2 = new Vector2(-180, -540);
	UnityEngine.Vector2 ONSCREEN_V2 = new Vector2(90, -540);
	
	UnityEngine.Vector3 OFFSCREEN_V3 = new Vector3(-180, 503, 0);
	UnityEngine.Vector2 ONSCREEN_V3 = new Vector3(90, 503, 0);
	
	/// <summary>
	/// Counted down once per Update call rather than in seconds, so 120 brings the first rotation
	/// step after 120 frames.
	/// </summary>
	int timer = 120;
	/// <summary>
	/// This is the BIG_PUSH cooldown in frames. It starts at the int default of zero, so Big Push
	/// is available at once, and it keeps falling below zero afterwards.
	/// </summary>
	int bigPushTimer;

	tk2dTextMesh gemTotal_text;
	
	public List <Consumable> rotatingList;
	
	/// <summary>
	/// NONE means no button is on screen. Only show and hideCurrentConsumable write this field.
	/// </summary>
	Consumable _currentConsumableOption;		//keeps track of the current consumable option

	int index;
	
	bool overrideLock;

	/// <summary>
	/// Registers the manager through PauseManager.m_instance, so a PauseManager must already have
	/// been constructed.
	/// </summary>
	public static void initialize()
	{
		GameObject gemConsumableObject = new GameObject("Gem Consumable Manager");
		GemConsumableManager manager = gemConsumableObject.AddComponent<GemConsumableManager>();
		PauseManager.m_instance.AddObject( manager );
	}
	
	void Start()
	{
		// Only the first instance becomes the singleton. A later one destroys just its own
		// component and leaves its GameObject.
		if (instance == null)
		{
			GemConsumableManager.instance = this;
			_active = true;
			linkToUI ();
		}
		else 
		{
			Destroy(this);
		}
	}
	
	public void linkToUI()
	{
		StartCoroutine( AttachToGemsUI() );		
	}
	
	/// <summary>
	/// Polls once per frame until the gems count object exists, and only then looks the five
	/// buttons up by name, so they must exist by that frame.
	/// </summary>
	public IEnumerator AttachToGemsUI()
	{
		GameObject gems_go = null;
		
		while( gems_go == null ) {
			gems_go = GameObject.Find("gems/sprite/count");
			yield return 1;
		}
		
		buyCoinRefill	= GameObject.Find("button buy coin refill");
		buyCoinWall 	= GameObject.Find("button buy coin wall");
		buyMysteryCoin 	= GameObject.Find("button buy mystery coin");
		buyMysteryPrize = GameObject.Find("button buy mystery prize");
		buyBigPush		= GameObject.Find("button buy big push");
		
		UpdateCost( buyCoinRefill, 	buyCoinRefill_cost 		);
		UpdateCost( buyCoinWall, 	buyCoinWall_cost 		);
		UpdateCost( buyMysteryCoin, buyMysteryCoin_cost 	);
		UpdateCost( buyMysteryPrize,buyMysteryPrize_cost 	);
		UpdateCost( buyBigPush, 	buyBigPush_cost 		);
		
		gemTotal_text = gems_go.GetComponent<tk2dTextMesh>();
		CDCoinBank.gems._onBalanceChangedCallback += HandleGemsUpdated;
		CDCoinBank.gems.balanceCoinCountUntilBottom( 0 );
	}
	
	void OnDestroy()
	{
		// The gems bank is static and outlives this manager and its text.
		if( CDCoinBank.gems != null )
			CDCoinBank.gems._onBalanceChangedCallback -= HandleGemsUpdated;
	}
	
	void UpdateCost( GameObject button_go, int cost )
	{
		// The label is found by path under the button's name, so each button needs a child named
		// button_buy. Commit makes tk2d rebuild the text mesh.
		GameObject buy_go = GameObject.Find( button_go.name + "/button_buy" );
		buy_go.GetComponentInChildren<tk2dTextMesh>().text = cost.ToString();
		buy_go.GetComponentInChildren<tk2dTextMesh>().Commit();
	}
	
	/// <summary>
	/// NORMAL rotates four consumables and any other mode rotates three, leaving out MYSTERY_PRIZE.
	/// COIN_REFILL is in neither list.
	/// </summary>
	public void SetConsumableList (GameMode gameMode)
	{
		
		if( gameMode == GameMode.NORMAL )
		{
			rotatingList = new List<Consumable>();
			rotatingList.Add( Consumable.COIN_WALL );
			rotatingList.Add( Consumable.MYSTERY_COIN);
			rotatingList.Add( Consumable.MYSTERY_PRIZE);
			rotatingList.Add( Consumable.BIG_PUSH );
		}
		else
		{
			rotatingList = new List<Consumable>();
			rotatingList.Add( Consumable.COIN_WALL );
			rotatingList.Add( Consumable.MYSTERY_COIN);
			rotatingList.Add( Consumable.BIG_PUSH );
		}
		
		//this is so we don't show the previous gamemode's next consumable when entering the new one
		hideCurrentConsumable();
	}
	
	
	public void HandleGemsUpdated( int balance )
	{
		gemTotal_text.text = balance.ToString();
		gemTotal_text.Commit();
	}
	
	// Update is called once per frame
	void Update () 
	{
		if( _active ) {
			timer--;
			bigPushTimer--;
			if (timer < 0 ) {
				// A showing button is always hidden first, so the rotation alternates a visible
				// period with a random empty gap.
				if( _currentConsumableOption != Consumable.NONE ) {
					hideCurrentConsumable();
					//reset the timer
					timer = UnityEngine.Random.Range( TIME_BETWEEN_MIN, TIME_BETWEEN_MAX + 1 ) * 30;
					overrideLock = false;
				}
				else {
					// If show refuses this entry, timer stays negative and the next Update moves
					// on to the following entry. With index at 0, the NORMAL list first shows
					// MYSTERY_COIN. SetConsumableList must have filled rotatingList before the
					// timer first runs out.
					index = (index + 1) % rotatingList.Count;
					show( rotatingList[index] );
				}
			}	
		}
	}
	
	/// <summary>
	/// The COIN_REFILL test blocks every other consumable, including a refill-hiding rotation
	/// request, until hideCurrentConsumable clears it.
	/// </summary>
	public bool consumableCheck( Consumable consumable )
	{
		if( _currentConsumableOption == consumable ) //we already are showing this one
			return false;
		
		if( consumable == Consumable.BIG_PUSH && bigPushTimer > 0 ) //the cooldown for buying bigpush is still ongoing...
			return false;
		
		if( _currentConsumableOption == Consumable.COIN_REFILL ) //refill is showing right now, don't let other tabs show.
			return false;
		
		return true;
	}
	
	/// <summary>
	/// duration is in seconds and becomes frames at 30 per second. The default 8 gives 240 frames,
	/// and the 30 used for the coin refill gives 900.
	/// </summary>
	public void show( Consumable consumable, bool overrideCurrent = false, float duration = 8f )
	{
		if( consumableCheck( consumable ) ) //the consumable button is currently not showing
		{
			if ( !overrideLock || overrideCurrent ) {
				//Handle the consumable right now.
				//then slide it in.
			
				float timeToHideCurrent = 0;
				// The replaced button slides out over 0.3 seconds, and the new one's slide-in is
				// delayed 0.4 seconds so it starts after that.
				if( _currentConsumableOption != Consumable.NONE ) {
					hideCurrentConsumable();
					//don't show the next tween until the current one's hidden
					timeToHideCurrent = 0.4f;
				}
				
				_currentConsumableOption = consumable;
				
				HOTween.To( consumableToAnchor( _currentConsumableOption ), 0.3f,
					new TweenParms().Prop( "AnchorOffsetPixels", new PlugVector2( ONSCREEN_V2 ) )
					.Ease( EaseType.EaseOutCubic )
					.OnUpdate(consumableToAnchor( _currentConsumableOption ).ForceUpdateTransform )
					.Delay( timeToHideCurrent )
				);
				
				timer = (int)( duration * 30 ); //time to stay on
			
				if(_currentConsumableOption == Consumable.BIG_PUSH)
				{
					bigPushTimer = 25 * 30; //25 seconds cooldown for bigpush
				}
				
			}
		}
	}
	
	public void hideCurrentConsumable()
	{
		// The field is set to NONE at once while the slide-out tween runs on, so a new show can
		// begin straight away.
		if( _currentConsumableOption != Consumable.NONE )
		{
			//remove the current guy
			HOTween.To( consumableToAnchor( _currentConsumableOption ), 0.3f,
				new TweenParms().Prop( "AnchorOffsetPixels", new PlugVector2( OFFSCREEN_V2 ) )
				.Ease( EaseType.EaseInCubic )
				.OnUpdate(consumableToAnchor( _currentConsumableOption ).ForceUpdateTransform )
			);
			
			_currentConsumableOption = Consumable.NONE;
		}
	}
	
	/// <summary>
	/// Pause also clears _active and UnPause sets it back, so an unpause restarts the rotation even
	/// after HideConsumables.
	/// </summary>
	public void HideConsumables()
	{
		//hide the current consumable
		hideCurrentConsumable();
		_active = false;
	}
	
	public void ShowConsumables()
	{
		_active = true;
    }
	
	public GameObject consumableToGameObject( Consumable consumable )
	{
		if( consumable == Consumable.COIN_WALL )
			return buyCoinWall;
		if( consumable == Consumable.COIN_REFILL )
			return buyCoinRefill;
		if( consumable == Consumable.MYSTERY_COIN )
			return buyMysteryCoin;
		if( consumable == Consumable.MYSTERY_PRIZE )
			return buyMysteryPrize;
		if( consumable == Consumable.BIG_PUSH )
			return buyBigPush;
			
		return null;
	}
	
	public tk2dCameraAnchor consumableToAnchor( Consumable consumable )
	{
		return consumableToGameObject( consumable ).GetComponent<tk2dCameraAnchor>();
	}
	
	public void Pause()
	{
		_active = false;
	}
	
	public void UnPause()
	{
		_active = true;
	}
}
