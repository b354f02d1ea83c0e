/*
 * Shows one-time tutorial tips in response to game events and tallies drop and collection counts
 * for tracking. Each tip or first-time event has an id into _checks, a flag array restored from
 * PersistedData. ShowTutorial with an id of 0 or more shows a tip only the first time, and returns
 * true only then, so the callers upload tracking once. GoUp and GoDown coroutines slide the handle
 * between _posDown and _posUp, and _isShowing lets a newer slide cut off an older one.
 * FlushTrackingData uploads the nonzero counters and resets them.
 */
using UnityEngine;
using System.Collections;

public class CDTutorialPopup : MonoBehaviour {
	
	/// <summary>
	/// Size of a fresh flag array; the ids used here run from 0 to 8.
	/// </summary>
	const int _checkCount = 12;

	public tk2dTextMesh _caption;
	
	public tk2dSlicedSprite _bg;
	public tk2dCameraAnchor _handle;
	
	public bool _isShowing = false;
	
	public static CDTutorialPopup instance;
	
	/// <summary>
	/// True means that id has already fired. After RestoreData this may be the array held by the
	/// loaded PersistedData, so a flag marked here also changes that object.
	/// </summary>
	public bool[] _checks;
	
	int _countDroppedBonusCoins = 0;
	int _countDroppedPrizes = 0;
	int _countCollectedBonusCoins = 0;
	int _countCollectedPrizes = 0;

	/// <summary>
	/// Hidden and shown y offsets and the slide speed in pixels per second; with the defaults a
	/// full slide covers 200 pixels in 2 seconds.
	/// </summary>
	public float _posUp = 100;
	public float _posDown = -100;
	public float _speed = 100;
    


	#region events
	
	void Start(){
		MainUi.instance._gameModeNormal._xpManager._onLevelChanged += OnLevelUp;
	}
	
	public bool ShowTutorial(string txt, int saveDataID){
		// A negative id skips the once-only check, so that tip shows every time.
		if(saveDataID >= 0 && !CheckSaveData(saveDataID)) return false;
		_caption.text = txt;
		_caption.Commit();
		
		StartCoroutine(GoUp());
		return true;
	}
	/// <summary>
	/// Tests and sets in one step: the first call for an id returns true and marks it, and later
	/// calls return false. The id must be within the array's length.
	/// </summary>
	private bool CheckSaveData(int saveDataID){
		if (_checks[saveDataID]) return false;
		_checks[saveDataID] = true;

		return true;
	}
	
	//normal
	public void OnCoinSpawned(int cnt, CoinType type = CoinType.Normal){
		if(type == CoinType.Normal || type == CoinType.SilverCoin){
		   
			// The out-of-coins tip is checked first: with cnt 4, an empty bank and normal mode,
			// tip 2 is tried and tip 0 is skipped.
			if(cnt > 0 && (MainUi.instance._gameModeNormal._coinBank.getCoinCount()) <= 0 && (CDGameScene.instance.mode == CDGameScene.GameMode.Normal)){
                if (ShowTutorial("You can buy coins, earn them for free, and receive free coins from your Tango friends!", 2))
                    CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ftue)
                        { sub6 = "out_of_coins" });
            }else if(cnt == 1){
                // Id 8 has no tip; its flag only makes the first single-coin drop upload once.
                if (CheckSaveData(8))
                {
                    CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ftue)
                        { sub6 = "dropped_coin", cnt = 1 });
                }
			}else if(cnt == 4){
				ShowTutorial("You can quickly drop up to\n5 coins at once.", 0);
			}else if(cnt == 10){
				if (ShowTutorial ("Collect multiple coins at once to earn bonus coins and prizes.", 1))
                {
                    CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ftue)
                        { sub6 = "dropped_10_coins" });
                }
            }
		}else if(type == CoinType.Prize){
			// Prize drops are tallied here, and every other type that is not normal or silver
			// counts as a bonus coin drop.
			_countDroppedPrizes++;
		}else{
			_countDroppedBonusCoins++;
		}
	}

	/// <summary>
	/// Uploads one event for each counter above zero, then zeroes all four, so each drop or
	/// collection is reported in a single flush.
	/// </summary>
	public void FlushTrackingData()
	{
		if(_countDroppedBonusCoins > 0)
		{
			CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ftue)
                     	{sub6 = "dropped_bonus_coin", cnt = _countDroppedBonusCoins});
		}

		if(_countDroppedPrizes > 0)
		{
			CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ftue)
                     	{sub6 = "dropped_prize", cnt = _countDroppedPrizes});
		}


		if(_countCollectedBonusCoins > 0)
		{
			CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ftue)
                     	{sub6 = "collected_bonus_coin", cnt = _countCollectedBonusCoins});
		}

		if(_countCollectedPrizes > 0)
		{
			CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ftue)
                     	{sub6 = "collected_prize", cnt = _countCollectedPrizes});
		}


		_countDroppedBonusCoins = 0;
		_countDroppedPrizes = 0;
		_countCollectedBonusCoins = 0;
		_countCollectedPrizes = 0;
	}
	
	public void OnPrizeCollected(int cnt){
		// cnt 1 tries tip 3 and cnt 2 tries tip 4; every call, whatever cnt is, adds one to the
		// collected-prize tally.
		if(cnt == 1){
			if (ShowTutorial ("View all your prizes by tapping the blue Prizes ribbon.", 3))
            {
                CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ftue)
                    { sub6 = "collected_prize" });
            }
		}else if(cnt == 2){
			ShowTutorial("Complete Prize sets to gain powerful bonuses.", 4);
		}

		_countCollectedPrizes++;
	}
	
	public void OnCoinCollected(int cnt){
		// cnt is ignored; each call counts as one collected bonus coin.
		_countCollectedBonusCoins++;
	}
	
	
	public void OnLevelUp(int cnt){
		// Subscribed in Start; only the values 2 and 3 try tips, with ids 5 and 6.
		if(cnt == 2){
			if (ShowTutorial ("You get 10 FREE coins and 1 FREE gem each time you level up.", 5))
            {
                CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ftue)
                    { sub6 = "level_2" });
            }
		}else if(cnt == 3){
			if (ShowTutorial ("You can play special challenge games against your friends!", 6))
            {
                CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ftue)
                    { sub6 = "level_3" });
            }
		}
	}
	
	public void OnStartUp(){
		ConsoleLog.instance.AddMessage("showing Tutorial 1");
		if (ShowTutorial("Collect coins and prizes by pushing them towards you. Anything that falls off the sides is lost!", 7))
        {
            CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.ftue)
                { sub6 = "new_user", cnt = 1 });
        }
	}
	
	public void OnBonusMeterClick(){
		// Id -1 bypasses the flags, so this tip appears on every click.
		ShowTutorial("Fill up the bonus bar by scoring coins. Each level you reach on the bonus bar unlocks new ability!", -1);
	}
	
	/// <summary>
	/// Called from Awake or later from the persister's callback. Either way it ends by trying the
	/// start-up tip, which shows only while flag 7 is unset.
	/// </summary>
	public void RestoreData(PersistedData data){
		if (data.tutorialPopupData != null)
		{
			_checks = data.tutorialPopupData;
		}
		else
		{
			_checks = new bool[_checkCount];
			for (int i = 0; i < _checkCount; i++)
			{
				_checks[i] = false;
			}
		}

		OnStartUp();
	}
	
	#endregion	
	#region Unity Callbacks
	
	private void OnClick(){
		StartCoroutine(GoDown());
	}
	
	private void Awake(){
		instance = this;
		
		_caption.gameObject.SetActive(false);
		_bg.gameObject.SetActive(false);
		// Begins at the hidden offset with the caption and background off, so the first GoUp
		// slides up from there.
		_handle.AnchorOffsetPixels = new Vector2(0, _posDown);
		_handle.ForceUpdateTransform();
		
		if (DataPersister.instance._data == null)
		{
			// Save data not loaded yet: RestoreData runs from the persister's callback instead.
			DataPersister.instance.AddOnDataLoadedCallback(RestoreData);
		}
		else
		{
			RestoreData(DataPersister.instance._data);
		}
	}
	
	private IEnumerator GoUp(){
		_isShowing = true;
		_caption.gameObject.SetActive(true);
		_bg.gameObject.SetActive(true);
		// Each frame rises by deltaTime times _speed, clamped at _posUp, and exits early if GoDown
		// has cleared _isShowing.
		while (_handle.AnchorOffsetPixels.y < _posUp)
		{
			if (_isShowing == false)
			{
				yield break;
			}
			_handle.AnchorOffsetPixels = new Vector2(0, Mathf.Min(_handle.AnchorOffsetPixels.y + Time.deltaTime * _speed, _posUp));
			_handle.ForceUpdateTransform();
			yield return 0;
		}

		_handle.AnchorOffsetPixels = new Vector2(0, _posUp);
		_handle.ForceUpdateTransform();

		yield break;
	}
	
	private IEnumerator GoDown(){
		// Clearing the flag first makes any running GoUp exit on its next step; a GoUp started
		// meanwhile sets it true, ending this loop and leaving the popup up.
		_isShowing = false;
		while (_handle.AnchorOffsetPixels.y > _posDown)
		{
			if (_isShowing == true)
			{
				yield break;
			}
			_handle.AnchorOffsetPixels = new Vector2(0, Mathf.Max(_handle.AnchorOffsetPixels.y - Time.deltaTime * _speed, _posDown));
			_handle.ForceUpdateTransform();
			yield return 0;
		}

		// Caption and background are switched off only after the slide reaches the bottom.
		_caption.gameObject.SetActive(false);
		_bg.gameObject.SetActive(false);
		_handle.AnchorOffsetPixels = new Vector2(0, _posDown);
		_handle.ForceUpdateTransform();

		yield break;
	}
	
	delegate bool Check();
	#endregion
}
