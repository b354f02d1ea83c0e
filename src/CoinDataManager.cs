/*
 * Keeps every managed coin on the board. It holds per-type pools of inactive instances, the list
 * of active coins, a small stock of drop charges that refill over time, and a collection streak
 * that pays out bonus coins or prizes. Prefabs are loaded once, and pools must be built by
 * ResetPools or CreatePools before Create can reuse instances; otherwise Create instantiates.
 * Create adds coins to the active list, and RemoveCoinFromSceneAtIndex either returns them to a
 * pool up to its maximum size or destroys them. FixedUpdate culls coins that fell off and closes
 * expired streaks. getCoinData and createCoinsFromCoinBinary turn the board into SCoinBinary
 * records and back.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One coin as 14 floats, in the order position, euler rotation, linear velocity, angular velocity,
/// type, extra value; the constructor and GetObjectDataForJSON share this layout at offset i.
/// </summary>
[System.Serializable]
public struct SCoinBinary
{
	//WARNING: If adding a value here, update COIN_PROPERTY_COUNT to reflect number of properties
	public const int COIN_PROPERTY_COUNT = 14;
	public Vector3 _pos;
	public Vector3 _rot;
	public Vector3 _velPos;
	public Vector3 _velRot;
	/// <summary>
	/// The coin type is kept as a float and read back by casting to int and then to CoinType.
	/// </summary>
	public float _type;
    public float _extraValue;

	/// <summary>
	/// Reads the coin that starts at index i, so coin n of a flat array sits at i = n × 14, and the
	/// array must hold at least i + 14 values.
	/// </summary>
	public SCoinBinary(float[] values, int i)
	{
		_pos = new Vector3(values[0 + i], values[1 + i],  values[2 + i]);
		_rot = new Vector3(values[3 + i], values[4 + i], values[5 + i]);
		_velPos = new Vector3(values[6 + i], values[7 + i], values[8 + i]);
		_velRot = new Vector3(values[9 + i], values[10 + i], values[11 + i]);
		_type = values[12 + i];
		_extraValue = values[13 + i];
	}
	
	/// <summary>
	/// A boxed double or Int32 becomes a float; any other type gives 0.
	/// </summary>
	static float getFloat(object value)
	{
		if (typeof (double) == value.GetType())
			return (float)((double)value);
		else if (typeof (System.Int32) == value.GetType())
			return (float)(((int)value));
		else 
			return 0;
	}

	/// <summary>
	/// Writes into the caller's array at offset i, in the same order the constructor reads.
	/// </summary>
	public void GetObjectDataForJSON(float[] values, int i)
	{
		values[i] = _pos.x;
		values[i + 1] = _pos.y;
		values[i + 2] = _pos.z;
		values[i + 3] = _rot.x;
		values[i + 4] = _rot.y;
		values[i + 5]= _rot.z;
		values[i + 6] = _velPos.x;
		values[i + 7] = _velPos.y;
		values[i + 8] = _velPos.z;
		values[i + 9] = _velRot.x;
		values[i + 10] = _velRot.y;
		values[i + 11] = _velRot.z;
		values[i + 12] = _type;
		values[i + 13] = _extraValue;
	}
}
public class CoinDataManager : MonoBehaviour, IPausable
{
	public const float _timeBetweenCoinCollectionToKeepStreak = 1.5f;
	/// <summary>
	/// Fixed time after which the current streak is paid out and reset.
	/// </summary>
	float _streakEndTime;
	
	public int _coinStreak;
	public Transform _coinParent;
	
	/// <summary>
	/// Inactive, disabled coins per type, filled by CreatePools and refilled by
	/// RemoveCoinFromSceneAtIndex.
	/// </summary>
	public Dictionary<CoinType, Queue<Coin>> _pool = new Dictionary<CoinType, Queue<Coin>>();
	public Dictionary<CoinType, Coin> _prefabs = new Dictionary<CoinType, Coin>();
		
	public List<Coin> _gameCoins = new List<Coin>();

	public float _bottomBoundCoinCullingPosition = -4f;

	public string _coinPrefabResourcePath = "Prefabs/Coins/";

	public static CoinDataManager instance;
	
	public const int _COINS_REMAINING_MAX = 5;
	public const float _COINS_REMAINING_RECHARGE_TIME = 3.8f;
	/// <summary>
	/// Drop charges start full at 5; each drop spends one and gets it back after 3.8 s.
	/// </summary>
	public int _coinsRemaining = _COINS_REMAINING_MAX;

	bool _prefabsLoaded;
	public const int COINS_FOR_PRIZE = 6;
	public const int COINS_FOR_BONUS_COIN = 4;

    URandom.ShuffleBagCollection<CoinType> _bonusCoinShuffleBag;

	private bool _paused = false;
	/// <summary>
	/// Fixed time at Pause, used by UnPause to push the streak deadline back.
	/// </summary>
	private float _pausedTime;

	void Awake()
	{
		instance = this;
		PauseManager.m_instance.AddObject(this);
	}
	
	void Start()
	{
		LoadPrefabs();
        // Types with index 1 up to just below Prize are added, each with 3; index 0 and Prize
        // onward are never drawn.
        _bonusCoinShuffleBag = new URandom.ShuffleBagCollection<CoinType>(_prefabs.Count - 1); //dont include GiantCoin atm.
        for (int i = 1; i < (int)CoinType.Prize; i++)
        {
            _bonusCoinShuffleBag.Add((CoinType)i, 3);
        }
	}
	
	/// <summary>
	/// Runs once per manager because of _prefabsLoaded, using the scene mode at the first call. It
	/// tries "Coin_&lt;Type&gt;_&lt;Mode&gt;" and then "Coin_&lt;Type&gt;". A type with neither
	/// prefab stays out of _prefabs, so Create returns null for it.
	/// </summary>
	void LoadPrefabs()
	{
		if(!_prefabsLoaded)
		{
			_prefabs = new Dictionary<CoinType, Coin>();
			for(int i = 0; i < (int)CoinType.LENGTH; ++i)
			{
				GameObject prefab = Resources.Load(_coinPrefabResourcePath + "Coin_" + ((CoinType)i).ToString() + "_" + CDGameScene.instance.mode) as GameObject;
				if(null == prefab)
				{
					prefab = Resources.Load(_coinPrefabResourcePath + "Coin_" + ((CoinType)i).ToString()) as GameObject;
				}
				if(null != prefab)
				{
					_prefabs.Add((CoinType)i, prefab.GetComponent<Coin>());
				}
			}
			_prefabsLoaded = true;
		}
	}
	
	/// <summary>
	/// Destroys every existing pool and rebuilds them; coins already on the board are left alone.
	/// </summary>
	public void ResetPools()
	{
		LoadPrefabs();

		for(int i = 0; i < (int)CoinType.LENGTH; ++i)
		{
			ResetPool((CoinType)i);
		}
		CreatePools();
	}
	
	/// <summary>
	/// Does nothing for a type with no prefab or no pool.
	/// </summary>
	public void ResetPool(CoinType poolType)
	{
		Coin prefab = GetCoinPrefabForType(poolType);
		
		if(prefab == null)
			return;
		
		Queue<Coin> pool;
		
		if(!_pool.TryGetValue(poolType, out pool))
		{
			return;
		}
		
		foreach(Coin coin in pool)
		{
			ConsoleLog.instance.AddMessage("destroying: " + coin.name);
			Destroy(coin.gameObject);
		}
		pool.Clear();
		// Removing the entry matters: CreatePools uses Dictionary.Add, which throws on a key that
		// is still present.
		_pool.Remove(poolType);
	}

	/// <summary>
	/// Snapshot of every active coin, in _gameCoins order, for saving.
	/// </summary>
	public void getCoinData(out SCoinBinary[] array)
	{
		array = new SCoinBinary[_gameCoins.Count];

		Coin coin;
		for(int i = 0; i < _gameCoins.Count; i++)
		{
			coin = _gameCoins[i];

			array[i]._pos = coin.transform.position;
			array[i]._rot = coin.transform.rotation.eulerAngles;
			array[i]._velPos = coin._rb.velocity;
			array[i]._velRot = coin._rb.angularVelocity;
			array[i]._type = (int)coin._type;
            array[i]._extraValue = coin.getExtraValues();
		}
	}

	IEnumerator Test()
	{
		yield break;
	}

	/// <summary>
	/// Compares squared speeds, so the default threshold flags any coin moving at 1 unit per second
	/// or faster.
	/// </summary>
	public bool IsAnyCoinMoving(float velocityThreshold = 1.0f)
	{
		foreach (Coin coin in _gameCoins)
		{
            if (coin._rb.velocity.sqrMagnitude >= velocityThreshold * velocityThreshold)
                return true;
		}
		return false;
	}

    public void setNormalCoinBufferaccordingToGameMode(CDGameScene.GameMode mode)
    {
    }

	/// <summary>
	/// Always removes index 0 until the list is empty; each coin is pooled or destroyed.
	/// </summary>
	public void clearActiveCoins()
	{
        while (_gameCoins.Count > 0)
            RemoveCoinFromSceneAtIndex(0);
	}

	/// <summary>
	/// Prize types are decoded from the extra value with the 0.5 removed first. For example, 305.5
	/// gives 305, so the prize set is 5 and the variant 3.
	/// </summary>
	public void createCoinsFromCoinBinary(ref SCoinBinary[] coinBinary)
	{
		Coin coin;
		CoinType type;
		for(int i = 0; i < coinBinary.Length; i++)
		{
			type = (CoinType)(int)coinBinary[i]._type;
			if(CoinType.Prize <= type)
			{
                // fetch decimalCoinType = _extraValue - 0.5f; prizeBucket = decimalCoinType%100; variantType = (decimalCoinType-bucketType)/100;
                int prizeSetId = (int)(coinBinary[i]._extraValue - 0.5f) % 100;
                int variant = (int)((coinBinary[i]._extraValue - 0.5f) / 100);
                coin = PrizeCollectionManager.instance.Create(prizeSetId, variant, true, false);
			}
			else
			{
				coin = Create(type);
                coin.setExtraValues(coinBinary[i]._extraValue);
			}
			// A null coin gets no state restored.
			if(null != coin)
			{
				coin._isLoadedFromPattern = true;
				coin._rb.transform.position = coinBinary[i]._pos;
				coin._rb.transform.rotation = Quaternion.Euler(coinBinary[i]._rot);
				coin._rb.velocity = coinBinary[i]._velPos;
				coin._rb.angularVelocity = coinBinary[i]._velRot;
			}
		}
	}
	
	/// <summary>
	/// For each type with a prefab, builds getMinPoolSize disabled instances. It must follow
	/// ResetPool for that type, or Add throws on the existing key.
	/// </summary>
	public void CreatePools()
	{
		for(int i = 0; i < (int)CoinType.LENGTH; ++i)
		{
			Coin prefab = GetCoinPrefabForType((CoinType)i);
			
			if(null == prefab) continue;
			
			// The type is stamped on the prefab so every instance carries it; pool lookup on
			// removal keys on _type.
			prefab._type = (CoinType)i;
			
			int size = Coin.getMinPoolSize((CoinType)i);

			Queue<Coin> pool = new Queue<Coin>();
			for(int j = 0; j < size; ++j)
			{
				Coin coin = Instantiate(prefab) as Coin;
				coin._t.parent = _coinParent;
				coin.isManaged = true;
				pool.Enqueue(coin);
				DisableCoin(coin);
			}
			_pool.Add((CoinType)i, pool);
		}
	}
		
	public Coin GetCoinPrefabForType(CoinType type)
	{
		Coin retValue = null;
		_prefabs.TryGetValue(type, out retValue);
		return retValue;
	}
	
	public void Pause()
	{
		_paused = true;
		_pausedTime = Time.fixedTime;
	}

	public void UnPause()
	{
		_paused = false;
	
		// so it doesn't skip a bit of time
		_streakEndTime += Time.fixedTime - _pausedTime;
	}

	/// <summary>
	/// Walks backward because removing index i shifts only later entries. A coin is dropped once
	/// below y -10 unless caught.
	/// </summary>
	void FixedUpdate()
	{
		if (!_paused)
		{
			
			Coin coin;
			for (int i = _gameCoins.Count - 1; i >= 0; --i)
			{
				coin = _gameCoins[i];
				if (null != coin._rb)
				{
					if (coin.transform.position.y < -10 && !coin._caught)
						RemoveCoinFromSceneAtIndex(i);
				}
			}
			
		    // After the deadline this fires every step, but with a zero streak CoinStreakComplete
		    // does nothing.
		    if (Time.fixedTime >= _streakEndTime)
			{
				CoinStreakComplete(_coinStreak);
				_coinStreak = 0;
			}
		}
	}
	public void ConsumeCoin()
	{
		StartCoroutine(RechargeCoin());
		_coinsRemaining--;
		MainUi.instance.SetCoinsRemaining(_coinsRemaining);
	}

	/// <summary>
	/// Clamps to 0 through 5 but schedules 5 - count refills from the raw count. For example, 2
	/// gives three refills, the first after 3.8 s and the others 0.5 s apart; 5 or more schedules
	/// none.
	/// </summary>
	public void SetCoinsRemaining(int count)
	{
		_coinsRemaining = Math.Max(0, Math.Min(_COINS_REMAINING_MAX, count));
		StartCoroutine(RechargeCoin(_COINS_REMAINING_MAX - count));
		MainUi.instance.SetCoinsRemaining(_coinsRemaining);
	}

	/// <summary>
	/// Each step adds one charge, after the full recharge time for the first and 0.5 s for later
	/// ones.
	/// </summary>
	IEnumerator RechargeCoin(int count = 1)
	{
		for(int i = 0; i < count; i++)
		{
			float time = i > 0 ? 0.5f : _COINS_REMAINING_RECHARGE_TIME;
			while(time > 0)
			{
				time -= Time.deltaTime;
				yield return 1;
			}
			
			// Recharges still pending from before a SetCoinsRemaining stop at the maximum.
			_coinsRemaining = Math.Min(_COINS_REMAINING_MAX, _coinsRemaining + 1);
			MainUi.instance.SetCoinsRemaining(_coinsRemaining);
		}
	}
	
	/// <summary>
	/// Each collection extends the streak window to 1.5 s from now.
	/// </summary>
	public void AddCoinForCombo(int amount)
	{
		_coinStreak += amount;
		_streakEndTime = Time.fixedTime + _timeBetweenCoinCollectionToKeepStreak;
	}
	
	void CoinStreakComplete(int numCoins)
	{
		//SPAWN TEXT TO USER
		if (numCoins > 0)
		{
            // The color index is capped at the last entry: a streak of 9 with 5 colors uses index
            // 4.
            Color color = CDGameScene.instance._popupColorListCoinCollect[Math.Min(numCoins, CDGameScene.instance._popupColorListCoinCollect.Length) - 1];
            // Gives text such as "+1 Extra Coin!" in Normal mode or "+3 Points!" otherwise. The
            // integer Random.Range offsets x by -2 to 1.
            CSpritePopups.SpawnTextPopupShootingUp(CDGameScene.instance._extraCoinMessageSpawnPos.position + new Vector3(UnityEngine.Random.Range(-2, 2), 0, 0), "+" + numCoins + (CDGameScene.instance.mode == CDGameScene.GameMode.Normal ? " Extra Coin" : " Point") + (numCoins > 1 ? "s!" : "!"), color);
        }

		// In normal mode a streak of 6 or more gives a prize instead of a bonus coin; 4 or more
		// gives a bonus coin.
		if (numCoins >= COINS_FOR_PRIZE && CDGameScene.instance.mode == CDGameScene.GameMode.Normal)
		{
            PrizeCollectionManager.instance.SpawnPrizeItem();
            CSpritePopups.SpawnSpritePopupFromCenter(CSpritePopups.PopupType.PRIZEDROP);
            AudioPlayer.instance.PlayRandomSound(1f, AudioPlayer.SoundType.Prize_Appear, 0f, 0f);
		}
		else if (numCoins >= COINS_FOR_BONUS_COIN)
		{
            SpawnBonusCoinRandom();
            CSpritePopups.SpawnSpritePopupFromCenter(CSpritePopups.PopupType.BONUS_COIN);
            AudioPlayer.instance.PlayRandomSound(1f, AudioPlayer.SoundType.Special_Coin_Appear, 0f, 0f);
		}
	}
	
	/// <summary>
	/// Marking the coin caught keeps FixedUpdate's cull and SlamUpCoins away from it.
	/// </summary>
	void DisableCoin(Coin coin)
	{
		coin._rb.velocity = Vector3.zero;
		coin._rb.angularVelocity = Vector3.zero;
		coin._go.SetActive(false);

		coin.enabled = false;
		coin._caught = true;
		coin._rb.useGravity = false;
		coin._rb.Sleep();
	}

	/// <summary>
	/// Resets only state and scale; physics settings are left to Create.
	/// </summary>
	void EnableCoin(Coin coin)
	{
		coin._go.SetActive(true);

		coin.enabled = true;
		coin._caught = false;
		coin._collected = false;
		coin._go.transform.localScale = coin._startScale;
	}

	/// <summary>
	/// Pools the coin when its type has a pool below getMaxPoolSize; otherwise prizes go back to
	/// the prize manager and other coins are destroyed.
	/// </summary>
	public void RemoveCoinFromSceneAtIndex(int index)
	{
		Coin coin = _gameCoins[index];
		_gameCoins.RemoveAt(index);

		Queue<Coin> pool;
		bool poolFound = _pool.TryGetValue(coin._type, out pool);
		
		if (poolFound && pool.Count < Coin.getMaxPoolSize(coin._type))
		{
			pool.Enqueue(coin);
			DisableCoin(coin);
		}
		else
		{
			if (coin._type == CoinType.Prize)
			{
				Prize prize = (Prize)coin;
				ConsoleLog.instance.AddMessage("removing from scene: " + coin.name);
				PrizeCollectionManager.instance.RemovePrizeFromScene(prize);
			}
			else
			{
				ConsoleLog.instance.AddMessage("destroying: " + coin._go.name);
				Destroy(coin._go);
			}
		}
	}
	
	/// <summary>
	/// Adopts a coin created elsewhere, reparenting it unless it sits in the overlay. A coin
	/// already tracked is left as is. Otherwise one pooled coin of its type is destroyed, so that
	/// type's instance count does not grow. A coin whose type has no pool is not added to
	/// _gameCoins.
	/// </summary>
	public void ManageCoin(Coin coin)
	{
		coin.isManaged = true;
		if(!coin.inOverlay)
			coin._t.parent = _coinParent;
		
		foreach (Coin val in _gameCoins)
		{
			if (object.ReferenceEquals(val, coin))
				return;
		}
		
		Queue<Coin> pool;
		
		if(_pool.TryGetValue(coin._type, out pool))
		{
			if(pool.Count > 0)
			{
				Coin pooledCoin = pool.Dequeue();
				ConsoleLog.instance.AddMessage("destroying: " + pooledCoin.name);
				Destroy(pooledCoin.gameObject);
			}
			EnableCoin(coin);
			_gameCoins.Add(coin);
		}
	}
	
	//Spawn coin based on type. This method is used to spawn both regular coins & prizes.
	//Prizes are really just dressed up regular coins, which means there isn't actually separate pools for them.
	//They only have special behavior when caught, and have special win check ups during delta updates.
	public Coin Create(CoinType type, bool usePhysics = true)
	{
		Coin coin;
		Coin prefab = GetCoinPrefabForType(type);
		
		if(null == prefab) return null;
		
		Queue<Coin> pool;
		
		// The pool key is the prefab's _type, which CreatePools set to the same type.
		if(_pool.TryGetValue(prefab._type, out pool) && pool.Count > 0)
		{
			coin = pool.Dequeue();
			EnableCoin(coin);
			coin._rb.isKinematic = false;
			coin._t.localScale = coin._startScale;
			coin._rb.angularVelocity = Vector3.zero;
			coin._rb.velocity = Vector3.zero;
			coin._rb.WakeUp();
		}
		else
		{
			// With no pool or an empty one, a new managed instance is made.
			coin = Instantiate(prefab) as Coin;
			coin._t.parent = _coinParent;
			coin.isManaged = true;
			EnableCoin(coin);
			coin._rb.isKinematic = false;
			coin._t.localScale = coin._startScale;
			coin._rb.angularVelocity = Vector3.zero;
			coin._rb.velocity = Vector3.zero;
			coin._rb.WakeUp();
		}
		
		if(true == usePhysics)
		{
			coin._rb.isKinematic = false;
			coin._rb.useGravity = true;
			coin._rb.WakeUp();
			coin.SetCollidersEnabled(true);
		}
		else
		{
			// Without physics the coin is kinematic and asleep, with colliders off and its start
			// rotation.
			coin._rb.isKinematic = true;
			coin._rb.useGravity = false;
			coin._rb.Sleep();
			coin._t.localRotation = coin._startRotation;
			coin.SetCollidersEnabled(false);
		}
		
		_gameCoins.Add(coin);

		// From 64 active coins on, every Create shows the big push offer for 9 s.
		if(_gameCoins.Count >= 64)
		{
			GemConsumableManager.instance.show(GemConsumableManager.Consumable.BIG_PUSH, true, 9f);
		}

		return coin;
	}
	
	//must be done after prize is spawned
	public void AddPrizeToBoard(Prize prize, bool doSetSpawnPosition = true)
	{
		// The prize takes this manager's layer, and when placed it starts at 0.1 scale at a
		// scene-chosen spawn point.
		HelperMethods.ChangeLayer(prize.gameObject, gameObject.layer);
		_gameCoins.Add(prize);
		prize._t.parent = _coinParent;
		if(doSetSpawnPosition)
		{
			prize._t.localScale = new Vector3(0.1f, 0.1f, 0.1f);
			CDGameScene.instance.setSpawnPosition(prize, 2, 3);
		}
	}

	/// <summary>
	/// The Vector2's y is used as the world z, and the height is kept from the spawned coin.
	/// </summary>
	public Coin SpawnBonusCoin(Vector2 pos, CoinType bonusCoinType)
	{
        Coin coin = SpawnBonusCoinRandom(bonusCoinType);
		coin._rb.MovePosition(new Vector3(pos.x, coin.rigidbody.position.y, pos.y));
		return coin;
	}

	/// <summary>
	/// Passing Normal, or no type, means draw a type from the shuffle bag.
	/// </summary>
	public Coin SpawnBonusCoinRandom(CoinType bonusCoinType = CoinType.Normal)
	{
        if(bonusCoinType == CoinType.Normal)
            bonusCoinType = _bonusCoinShuffleBag.Next();

		ConsoleLog.instance.AddMessage("spawn bonus coin: " + bonusCoinType.ToString());

		Coin coin = Create(bonusCoinType);
		CDGameScene.instance.setSpawnPosition(coin, 3f, 0);
		coin._isLoadedFromPattern = false;
		
		if (coin._type == CoinType.GiantCoin)
			((CDCoinGiantCoin)coin)._didOnCollisionmGroundEvent = false;

		CoinDropsUntil.instance.ResetBonusCoinDropped();
		
		return coin;
	}
	
	/// <summary>
	/// Each free coin except the trigger gets an upward velocity change. It is tilted 0 to 19
	/// degrees about x and -15 to 14 degrees about z, with a size of 8 × the upgrade's knockback.
	/// </summary>
	public void SlamUpCoins(Coin triggerCoin = null) //triggered from giant coin when it falls
	{
		UpgradeGiantCoin ugc = (UpgradeGiantCoin)UpgradeSystem.instance._upgrades[UpgradeType.GiantCoinValue].GetUpgradePower();

		foreach (Coin pc in _gameCoins)
		{
			if (false == pc._caught && false == pc._collected && pc != triggerCoin)
			{
				Vector3 forceV3 = (Quaternion.AngleAxis(UnityEngine.Random.Range(0, 20), Vector3.right) * Vector3.up);
				forceV3 = (Quaternion.AngleAxis(UnityEngine.Random.Range(-15, 15), Vector3.forward) * forceV3);
				pc._rb.AddForce(forceV3 * 8 * ugc._knockBack, ForceMode.VelocityChange);
			}
		}
	}
	
	/// <summary>
	/// True only when every active coin moves at 0.1 or slower; an empty board counts as settled.
	/// </summary>
	public bool CoinsSettled()
	{
		for (int i = 0; i < _gameCoins.Count; i++)
		{
			if (_gameCoins[i].rigidbody.velocity.magnitude > .1f)
				return false;
		}
		return true;
	}

	void OnApplicationQuit()
	{
		// Saves when the application quits.
		DataPersister.instance.SaveData(true, true);
	}
}
