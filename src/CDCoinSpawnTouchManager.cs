/*
 * Turns drags across registered touch regions into dropped coins, and animates a "tap here"
 * overlay that invites the first drop. Awake registers every region's collider with the 3D touch
 * manager under this one handler, and only the drag-inside callback acts. Each drag first passes a
 * rate limit and then calls SpawnCoinFromTouch. That method checks the drop charges and the coin
 * bank, spends a charge, clamps the point into the board, picks silver or normal by the upgrade
 * chance, creates the coin through CoinDataManager and restarts the overlay timer. Update uses
 * that timer, the main UI's visibility and the hide flag to shrink or grow the overlay.
 */
using UnityEngine;

public class CDCoinSpawnTouchManager : MonoBehaviour, ITouchable3d
{
	public float _overlayTapHereReappearTime = 30f;
	public float _overlayTapHereStartupTime = 3f;
    /// <summary>
    /// Added to the touch point's y, and the sum is then capped at MAX_COIN_Y, so a hit at y 1 with
    /// offset 5 spawns at 5.4, not 6.
    /// </summary>
    public float _spawnHeightOffset = 5f; //our spawn handling points are below the board now for momentum looks

	//Static bounds on the coin drop.
	//Coin Max Y is currently driven by a protusion at the the top of the corkboard.
	const float MAX_COIN_Y = 5.4f;
	//Max Z driven by boundary between playable game area and decoration in the board ground
	const float MAX_COIN_Z = -7.5f;
	
	//Coin max X is currently pegged as the width of the board - the diameter of a standard 'bronze' coin
	const float MIN_COIN_X = -2.35f;
	const float MAX_COIN_X = 2.35f;
	
	/// <summary>
	/// Static, so it affects every instance; while true, drags are ignored before the rate limit is
	/// checked.
	/// </summary>
	public static bool _blockSpawning = false;

	public CDCoinSpawnTouchArea[] _touchAreas;
	public float _coinSpawnCooldownTime;

	public CoinDataManager _coinDataManager;

	public static CDCoinSpawnTouchManager instance = null;

	public bool _overlayEnabled;
	public bool _hidingOverlay;
	public GameObject _overlayTapHere;
	public Transform _overlayTapHereT;
	/// <summary>
	/// Seconds since the last successful drop, or since the overlay was last shown.
	/// </summary>
	float _overlayTapHereLastAppearenceTimer;

	/// <summary>
	/// Time.time before which drags cannot spawn; it starts at 0, so the first drag spawns at once.
	/// </summary>
	float _timeUntilNextAllowedDrop;

	/// <summary>
	/// Static running total of successful touch drops, handed to the tutorial popup.
	/// </summary>
	public static int _droppedCoins = 0;
	void ITouchable3d.TouchStart(RaycastHit hit)
	{
	}

    void ITouchable3d.TouchContinue(RaycastHit hit)
	{
	}

	void ITouchable3d.TouchEnd(RaycastHit hit, bool endInside)
	{
	}

	/// <summary>
	/// The delay restarts even when SpawnCoinFromTouch refuses, so a drag with no coins left still
	/// waits a full spawn delay before trying again.
	/// </summary>
	void ITouchable3d.TouchMoveInside(RaycastHit hit)
	{
		if(_blockSpawning)
			return;
        if (Time.time >= _timeUntilNextAllowedDrop)
		{
			SpawnCoinFromTouch(hit.point, _spawnHeightOffset);
			_timeUntilNextAllowedDrop = Time.time + CDGameScene.instance._coinSpawnDelay;
		}
	}
	
	void Awake()
	{
		instance = this;
		// Every region reports to this same object, so a drag over any of them spawns here.
		foreach(CDCoinSpawnTouchArea csta in _touchAreas)
		{
			TouchManager3d.instance.RegisterTouchable(this, csta._collider);
		}
		// Called once, after all regions are registered.
		TouchManager3d.instance.OptimizeRaycastDistance();
		_overlayEnabled = true;
		_overlayTapHereT = _overlayTapHere.transform;
		// Starting the timer at 30 - 3 = 27 makes it reach the 30 s threshold 3 seconds after
		// Awake, so the overlay first appears then.
		_overlayTapHereLastAppearenceTimer = _overlayTapHereReappearTime - _overlayTapHereStartupTime;
		// The overlay starts invisible at zero scale, and Update grows it in.
		_overlayTapHereT.localScale = new Vector3(0,0,0);
	}
	void Update()
	{
		_overlayTapHereLastAppearenceTimer += Time.deltaTime;
		if(_hidingOverlay == false)
		{
			if(_overlayEnabled)
			{
				// A recent drop or a hidden main UI shrinks the overlay at 10 units per second.
				// Because a drop zeroes the timer, the overlay stays away for 30 s after each
				// drop.
				if(_overlayTapHereLastAppearenceTimer < _overlayTapHereReappearTime || MainUi.instance.gameObject.activeSelf == false)
				{
					_overlayTapHereT.localScale = Vector3.MoveTowards(_overlayTapHereT.localScale, new Vector3(0,0,0), Time.deltaTime * 10);
					// Below 0.01 the overlay is deactivated and marked disabled, which switches
					// Update to the branch that waits for the timer.
					if(_overlayTapHereT.localScale.x <= 0.01f)
					{
						_overlayTapHere.SetActive(false);
						_overlayEnabled = false;
					}
				}
				else
				{
					// Eases the scale toward a target that pulses 5% around 1, closing 3 ×
					// deltaTime of the gap each frame. For example, scale 0 and a 0.02 s frame
					// give about 0.06. The Max keeps the scale above zero.
					float scaleAppear = Mathf.Max(0.0001f, _overlayTapHereT.localScale.x + ((1 + (Mathf.Sin(Time.time * 2) * 0.05f)) - _overlayTapHereT.localScale.x) * Time.deltaTime * 3);
					_overlayTapHereT.localScale = new Vector3(scaleAppear, scaleAppear, scaleAppear);
				}
			}
			else
			{
				// This branch only reactivates the overlay; the growing happens on later frames in
				// the branch above.
				if(_overlayTapHereLastAppearenceTimer >= _overlayTapHereReappearTime && MainUi.instance.gameObject.activeSelf)
				{
					_overlayTapHere.SetActive(true);
					_overlayEnabled = true;
				}
			}
		}
		else
		{
			// While hidden, the overlay can only shrink and switch off; it is not brought back
			// until EnableCoinTouchOverlay clears the flag.
			if(_overlayEnabled)
			{
				_overlayTapHereT.localScale = Vector3.MoveTowards(_overlayTapHereT.localScale, new Vector3(0,0,0), Time.deltaTime * 10);
				if(_overlayTapHereT.localScale.x <= 0.01f)
				{
					_overlayTapHere.SetActive(false);
					_overlayEnabled = false;
				}
			}
		}
	}
	/// <summary>
	/// Returns false without spending anything when no drop charge is left or the bank refuses one
	/// coin. Only after both checks pass are the counter, charge and coin touched.
	/// </summary>
	public bool SpawnCoinFromTouch(Vector3 pos, float heightOffset)
	{
		// Don't spawn if out of coins
		if(_coinDataManager._coinsRemaining <= 0)
			return false;

		// A false result refuses the drop, and the out-of-coins window appears only in Normal
		// mode.
		if(MainUi.instance._gameModeCurrent._coinBank.balanceCoinCountIfNoOverdraft(-1) == false)
		{
			if(CDGameScene.instance.mode == CDGameScene.GameMode.Normal)
			{
				MainUi.instance.ShowOutOfCoins();
			}
			return false;
		}

		_droppedCoins++;
		CDTutorialPopup.instance.OnCoinSpawned (_droppedCoins, CoinType.Normal);

		// Spends one drop charge and starts its recharge timer.
		_coinDataManager.ConsumeCoin();
        pos.y += heightOffset;
		//freeze placement within Corkboard game area.
		pos.x = Mathf.Clamp(pos.x, MIN_COIN_X, MAX_COIN_X);
		// Z is held between the scene's spawn marker z and MAX_COIN_Z.
		pos.z = Mathf.Clamp(pos.z, CDGameScene.instance._coinCropSpawnPositionMarker.position.z, MAX_COIN_Z);
		// Y has only an upper cap; a low touch point stays low.
		pos.y = Mathf.Min(MAX_COIN_Y, pos.y);
		
		// Random spin about y, with a fixed 90 degree roll about z.
		Quaternion rotation = Quaternion.Euler(0, Random.Range(0f, 360f), 90);

		//coin chance fetch, then set material;
		UpgradeSilverCoin sc = (UpgradeSilverCoin)UpgradeSystem.instance._upgrades[UpgradeType.SilverCoinChance].GetUpgradePower();
		Coin coin = _coinDataManager.Create(Random.value <= sc._percentChanceForSilverCoin ? CoinType.SilverCoin : CoinType.Normal, true);

        // Gives the coin an initial downward speed of 9 units per second.
        coin._rb.velocity = Vector3.down * 9;
		coin._t.position = pos;
		coin._t.rotation = rotation;
		coin._isLoadedFromPattern = false;
		
        StartCoroutine(CDGameScene.instance.scaleIn(coin));

		// Reactivating the overlay and zeroing the timer makes Update shrink it away, then return
		// it after the reappear time with no drops.
		_overlayTapHereLastAppearenceTimer = 0;
		_overlayEnabled = true;
		_overlayTapHere.SetActive(true);

		// The drop counter advances only in Normal mode.
		if(CDGameScene.instance.mode == CDGameScene.GameMode.Normal)
			CoinDropsUntil.instance.coinDropped();
		return true;
	}

	public void DisableCoinTouchOverlay()
	{
		// Makes Update shrink and switch off the overlay, whatever the timer says.
		_hidingOverlay = true;
	}

	public void EnableCoinTouchOverlay()
	{
		_hidingOverlay = false;
	}
}
