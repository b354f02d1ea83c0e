using UnityEngine;

public class GameModeNormal : GameModeBase
{
	//----------------------------------------------------------------------
	// STATIC

	//----------------------------------------------------------------------
	// FIELDS
	
	public static int _startCoinCount = 25;//make sure this is the same as in game scene
	public static int _startGemsCount = 6;
	public static int _coinBonusOnConnect = 10;
	public float _timerCoinRecharge = 0;
	Upgrade _coinUpgradeRegenRate;
	public float _coinRegenRateOnline;

	/// <summary>
	/// The cap on regenerated coins is the starting count, plus the connect bonus while
	/// authenticated: 25, or 35 with the bonus of 10.
	/// </summary>
	public static int GetMaxRegainableCoinCount() {
		bool connected = Tango.instance._authenticated;
		return _startCoinCount + (connected ? _coinBonusOnConnect : 0);
	}
	
	//----------------------------------------------------------------------
	// PUBLIC METHODS
	
	protected override void Awake()
	{
		base.Awake();
		
		// init the shared tuning manager for the first time
		// (it can persist between gamemodes so it will already be initialised in the challenge game mode)
		_xpManager = CDTuningManager._xpManager;
		_xpManager.AddUi( _experience );
		
		// The regen rate is read here and on each restore (a restored level calls no callback),
		// and the callback refreshes it whenever the upgrade changes.
		_coinUpgradeRegenRate = UpgradeSystem.instance._upgrades[ UpgradeType.CoinRegenRate ];
		_coinUpgradeRegenRate.AddOnUpgradedCallback( OnRegenRateUpgradedCallback );
		OnRegenRateUpgradedCallback( _coinUpgradeRegenRate );
		
		_timerCoinRecharge = 0; //give the player time to connect and get the + 10 count before recharging
		
		// always hide the coin recharge timer text - it is now shown within the tango component set
		_coinBankUi._txtTimer.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Resuming the app pays out the coins that refilled while it was in the background, once
	/// persisted data has been loaded.
	/// </summary>
	void OnApplicationPause( bool pauseStatus )
	{
		if( !pauseStatus && DataPersister.instance._data != null ) //we are re-activated
		{
			regenCoinsFromTimeStamp();
		}
	}
	
	//FROM DATA
	private void OnRegenRateUpgradedCallback( Upgrade update )
	{
		_coinRegenRateOnline = ( (UpgradeCoinRegenRate)_coinUpgradeRegenRate.GetUpgradePower() )._onlineRegenRate;
	}
	
	/// <summary>
	/// The bank is reset before the saved count is applied, so the restored balance replaces the
	/// current one.
	/// </summary>
	protected override void RestoreData( PersistedData data )
	{
		_coinBank.ResetBank();
		_coinBank.balanceCoinCountUntilBottom( data.numCoinsModeNormal );
		OnRegenRateUpgradedCallback( _coinUpgradeRegenRate );
			
		// Experience is rebuilt while the level-up popup is unlinked, so restoring a saved level
		// does not show a level-up.
		CDLevelUpPopup.instance.UnlinkToExperience();
		_xpManager.Reset();
		_xpManager.SetLevel( data.xpLevelModeNormal );
		_xpManager.AddExperience( data.xpAmountModeNormal );
		CDLevelUpPopup.instance.LinkToExperience();
		
		regenCoinsFromTimeStamp();
	}
	
	/// <summary>
	/// Offline refill is handled the same way after a restore and after a resume: spawn the earned
	/// coins as a flying popup into the coin bank.
	/// </summary>
	void regenCoinsFromTimeStamp()
	{
		//do the offline coin regen here, because they're done in the same way as each other
		int regenAmount = 0;
		float regenStamp;
		CDGameScene.instance.GetCoinRegenOfflineData( out regenStamp, out regenAmount );
		if( regenAmount > 0 ) { //we need to balance them with +x stuff
			//work out the coin's visual position
			tk2dCamera camera = MainUi.instance._uiCamera;
			// The spawn point is the screen centre, moved up by a fifth of the native screen
			// height.
			Vector3 spawnPos = tk2dCamera.Instance.transform.localToWorldMatrix.MultiplyPoint( Vector3.forward ) //center of screen
						+ new Vector3( camera.nativeResolutionWidth / 2, camera.nativeResolutionHeight / 2, 0 )
						+  Vector3.forward * 10 +
			  Vector3.up * camera.nativeResolutionHeight * 0.2f;
			
			CCSceneManager.StartGlobalCoroutine( CSpritePopups.SpawnCollectedItemCor( 
				regenAmount,
				"coinsRemaining_UI", 
				spawnPos - new Vector3(0,0,-50),//the flare should be in front of the spawntext, which is in front of the uicamera, so push it forward another 50 to avoid the coin having a crazy trail from the uicamera
				MainUi.instance._gameModeCurrent._coinBankUi.transform.position - Vector3.forward*10, 
				MainUi.instance._gameModeCurrent._coinBank,
			1f ) );
		}
		
		// The refill start time is moved to now so that the same offline coins are not paid out
		// twice.
		CDGameScene.instance.UpdateTimeForBeginCoinRefillOffline();//update now we've invested it elsewhere
	}
	
	public override void StartGameMode()
	{
		base.StartGameMode();
		MainUi.instance.OpenChallengeWindow_TestAuthenticated();
		
		// The handler added here is removed in StopGameMode, so a mode that starts and stops
		// repeatedly keeps only one subscription.
		_coinBank._onBalanceChangedCallback += Handle_coinBank_onBalanceChangedCallback;
	}
	
	void Handle_coinBank_onBalanceChangedCallback ( int balance )
	{
		//keep track on how many coins left
		//when the player has 1 coin left of gems get enabled.
		if ( balance <= 1 ) 
		{
			// With one coin or fewer left, the refill offer is forced on for 30 seconds, replacing
			// any offer that is showing.
			GemConsumableManager.instance.show(GemConsumableManager.Consumable.COIN_REFILL, true, 30); //do the consumable, if it doesn't exist already
		}
	}
	
	public override void StopGameMode()
	{
		base.StopGameMode();
		CDCoinCollector.Reset(true);
		
		_coinBank._onBalanceChangedCallback -= Handle_coinBank_onBalanceChangedCallback;
	}
	
	public override void CoinCaptured( Coin coin ) 
	{
		if( _xpManager == null ) //_xpManager doesn't exist yet (We haven't PreloadCoins yet)
			return;
		
		_xpManager.AddExperience( coin.getExp() ); //to include prizes - some don't give xp
		
		_coinBank.balanceCoinCountUntilBottom(coin._value); //this makes 'extra' prizes behave normally
	}
	
	//----------------------------------------------------------------------
	// PROTECTED/PRIVATE METHODS
	
	void Update()
	{
		// The recharge timer runs in seconds. When the bank is below its cap, one coin is added
		// each time the timer reaches the online regen rate.
		_timerCoinRecharge += Time.deltaTime;

		// check if coin counter recharge is triggered
		if ( _coinBank.getCoinCount() < GetMaxRegainableCoinCount() ) 
		{
			if ( _timerCoinRecharge >= _coinRegenRateOnline ) {
				_timerCoinRecharge = 0;
				_coinBank.balanceCoinCountUntilBottom(1);
				
				//update the offline time stamp
				CDGameScene.instance.UpdateTimeForBeginCoinRefillOffline();
				// Each regenerated coin is saved at once, together with the new time stamp.
				DataPersister.instance.SaveData( false, true );//always save this, as it's fairly important
			}
			
			if ( !_coinBankUi._txtTimer.gameObject.activeSelf )
			{
				_coinBankUi._txtTimer.gameObject.SetActive(true);
			}
		}

		else
		{
			// At the cap the timer stays at zero, so the first coin spent waits a full interval.
			_timerCoinRecharge = 0;
			if ( _coinBankUi._txtTimer.gameObject.activeSelf )
			{
				_coinBankUi._txtTimer.gameObject.SetActive(false);
			}
		}
	}
}
