/*
 * Loads the prize sets, keeps a flat count of collected prizes per set and color, pools disabled
 * prize objects per set, and picks the next prize and color through two shuffle bags. The
 * constructor loads and sorts the sets once and schedules the bags to be built at the end of the
 * frame. CreatePool then makes six pooled copies per set. Create takes a pooled prize when its
 * queue has one, otherwise it instantiates a new one. RemovePrizeFromScene and RemovePrizeFromUI
 * put prizes back into their set's queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PrizeCollectionManager 
{
    public const int NUM_PRIZE_SETS = 8;
    public const int NUM_PRIZES_IN_SET = 4;

    public List<PrizeSet> _prizeSets ;
    /// <summary>
    /// There are 8 * 4 = 32 counters, four per set in set order. For example, set 2, index 3 is at
    /// 2 * 4 + 3 = 11.
    /// </summary>
    public int[] _prizeInventory; //get int[] of certain setID by doing _prizeInventory[4*setID] / _prizeInventory[4*setID]+NUM_PRIZES_IN_SET-1

    public static PrizeCollectionManager instance;
    private URandom.ShuffleBagCollection<int> _bagOfPrizes;
    private URandom.ShuffleBagCollection<int> _bagOfColors;

    public Dictionary<PrizeSet, Queue<Prize>> _pool = new Dictionary<PrizeSet, Queue<Prize>>();

    private bool _prefabsInitialized;
    
    public PrizeCollectionManager( )
    {
        instance = this;
        InitPrefabs();
    }

    private void InitPrefabs()
    {
        if(!_prefabsInitialized)
        {
            Object[] data = Resources.LoadAll("Prefabs/Prizes/Prize sets", typeof(PrizeSet));
            _prizeSets = new List<PrizeSet>(data.Length);
            for(int i= 0 ; i < data.Length ; ++i)
            {
                PrizeSet set = (PrizeSet)data[i];
                _prizeSets.Add(set);
                ConsoleLog.instance.AddMessage(_prizeSets.Count + ": " + set.name, false);
            }
            // Sorting by _prizeId lets later code treat a list position and a _prizeId as the same
            // number. SpawnPrizeItem does this when it passes set._prizeId to Create, which
            // indexes this list. Equal ids are logged and compare as equal.
            _prizeSets.Sort((PrizeSet x, PrizeSet y) => 
            {
                if (x == y)
                {
                    return 0;
                }
                else if (x._prizeId > y._prizeId)
                {
                    return 1;
                }
                else if (x._prizeId < y._prizeId)
                {
                    return -1;
                }
                else
                {
                    ConsoleLog.instance.AddMessageError("prize sets have the same prize id. not allowed. " + x.name + ", " + y.name);
                    return 0;
                }
            });

            _prizeInventory = new int[NUM_PRIZE_SETS * NUM_PRIZES_IN_SET];
            for(int i= 0 ; i < NUM_PRIZE_SETS * NUM_PRIZES_IN_SET ; ++i )
            {
                _prizeInventory[i] = 0;
            }

            // Until the deferred UpdateShuffleBags runs, both bags are null, so SpawnPrizeItem
            // cannot be used before then.
            CCSceneManager.StartGlobalCoroutine( DelayUpdateShuffleBags() );
            _prefabsInitialized = true;
        }
    }

    public void CreatePool()
    {
        InitPrefabs();

        ConsoleLog.instance.AddMessage("creating new prize pools", false);
        // The dictionary is replaced outright. Objects in earlier queues are not destroyed here,
        // which is why ResetPools calls ResetPool for every set first.
        _pool = new Dictionary<PrizeSet, Queue<Prize>>();

        for(int setIdx = 0 ; setIdx < _prizeSets.Count ; ++setIdx )
        {
            Queue<Prize> q = new Queue<Prize>();
            PrizeSet set = _prizeSets[setIdx];

            for (int i = 0; i < 6; i++)
            {
                Prize prize = GameObject.Instantiate(set._prefab) as Prize;
                prize.name = string.Format("{0} - {1}", set._name, i);
                prize.Disable();
                q.Enqueue(prize);
            }

            _pool.Add(set, q);
        }
    }

    public void ResetPools()
    {
        for (int i = 0; i < _prizeSets.Count; i++)
        {
            ResetPool(i);
        }

        CreatePool();
    }

    /// <summary>
    /// Only prizes still waiting in the queue are destroyed. Prizes taken out by Create are not
    /// touched, and the set's key is removed.
    /// </summary>
    public void ResetPool( int index )
    {
        Queue<Prize> q;
        PrizeSet set = _prizeSets[index];

        if (!_pool.TryGetValue(set, out q))
        {
            ConsoleLog.instance.AddMessage("can't find the prize set pool thing");
            return;
        }

        ConsoleLog.instance.AddMessage( "destroying objects in prizeSet:" + q );

        foreach (Prize prize in q)
        {
            ConsoleLog.instance.AddMessage(prize._type.ToString());
            GameObject.Destroy(prize.gameObject);
        }

        q.Clear();
        _pool.Remove(set);
    }

    public void RemovePrizesFromScene()
    {
    }

    /// <summary>
    /// The prize's set must have a pool entry, since the dictionary indexer throws
    /// KeyNotFoundException for a missing key.
    /// </summary>
    public void RemovePrizeFromScene( Prize prize )
    {
        prize.Disable();
        _pool[prize._set].Enqueue(prize);
    }

    public void RemovePrizeFromUI(Prize prize)
    {
        // Clearing the parent moves the prize to the scene root before it is pooled.
        prize.transform.parent = null;
        prize.Disable();
        _pool[prize._set].Enqueue(prize);
    }
    
    private IEnumerator DelayUpdateShuffleBags()
    {
        yield return new WaitForEndOfFrame();
        UpdateShuffleBags();
    }

    public void AddPrizeToInventory( Prize prize )
    {
		ConsoleLog.instance.AddMessage( "added prize to inventory: " + prize._set._name + ", " + prize._id );
        // For example, a prize from set 1 with color index 2 increments counter 1 * 4 + 2 = 6.
        _prizeInventory[ ( prize._set._prizeId * NUM_PRIZES_IN_SET) + prize._id ]++;
    }
	
	public int[] GetPrizeCountsByPrizeSetID( int setID )
	{
		int [] prizeSubset = new int[NUM_PRIZES_IN_SET];
		for( int i = 0; i < NUM_PRIZES_IN_SET; i++ ) {
			prizeSubset[i] = _prizeInventory[ (setID * NUM_PRIZES_IN_SET) + i ];
		}
		return prizeSubset;
	}
	
	public int GetPrizeCount()
	{
		int total = 0;
		for( int i = 0; i < _prizeInventory.Length; i++ ) {
			total += _prizeInventory[i];
		}
		return total;
	}
	
	/// <summary>
	/// Succeeds only when each of the set's four counters is at least one, and then takes one from
	/// each. For example, counts 2, 1, 1, 3 become 1, 0, 0, 2, while 2, 1, 0, 3 fail and stay
	/// unchanged.
	/// </summary>
	public bool CompletePrizeSet( int setID, UpgradeType upgradeType )
	{
		bool passed = true;
		int [] prizeSubset = GetPrizeCountsByPrizeSetID(setID);
		for( int i = 0; i < prizeSubset.Length; i++ ) {
			if( prizeSubset[i] <= 0 ) {
				passed = false;
				break;
			}
		}
		
		if( !passed )
			return false;
		
		//else we got wunned of each, so we want to do it
		for( int i = 0; i < NUM_PRIZES_IN_SET; i++ ) {
			_prizeInventory[ NUM_PRIZES_IN_SET * setID + i ]--;
		}
		
		return true;
	}

    /// <summary>
    /// prefabID is a position in the sorted _prizeSets, and colorID picks both the tint and the
    /// _id. Pooled prizes keep their pool name, and new ones are named from these arguments.
    /// </summary>
    public Prize Create( int prefabID, int colorID, bool forGameBoard, bool setPosition)
    {
        PrizeSet set = _prizeSets[prefabID];

        Prize prize;
        Queue<Prize> q;

        if (_pool.TryGetValue(set, out q) && q.Count > 0)
        {
            prize = q.Dequeue();
            ConsoleLog.instance.AddMessage("_______new prize of type: " + set + " from POOL. " + prize.name);
        }
        else
        {
            prize = GameObject.Instantiate(set._prefab) as Prize;
            prize.name = string.Format("prize.{0}.{1}.{2}", prefabID, colorID, forGameBoard);
            ConsoleLog.instance.AddMessage("_______new prize of type: " + set + " instantiated. " + prize.name);
        }

        prize.SetData(set, colorID);

        if (forGameBoard)
        {
            CoinDataManager.instance.AddPrizeToBoard(prize, setPosition /* should the prize be placed when not added to queue */);
            prize.Enable();
            prize.UpdatePauseManagerType();
        }
        else
        {
            // Enable comes first to reactivate the object and reset its state. DisablePhysics then
            // makes it kinematic for display off the board.
            prize.Enable();
            prize.DisablePhysics();
            prize.UpdatePauseManagerType();
        }
		
        return prize;
    }

    public void UpdateShuffleBags()
    {
        UpgradePrizeSpawnChance upgrade = (UpgradeSystem.instance._upgrades[ UpgradeType.PrizeSpawnChance ].GetUpgradePower() ) as UpgradePrizeSpawnChance;
        _bagOfPrizes = new URandom.ShuffleBagCollection<int>( NUM_PRIZE_SETS );
        for (int i = 0; i < NUM_PRIZE_SETS; i++)
        {
			if ( upgrade._spawnChances[i] > 0 ) { //this if statement prevents '0 probability' prizes from being selected to do things like - 'push the bottle/can' when you actually only have gnomes + bottle/can
	            ConsoleLog.instance.AddMessage("adding prize to shuffle bag: name(" + _prizeSets[i] + ") value(" + upgrade._spawnChances[i] + ")");
	            // The chance is scaled by 100 and rounded before being added with the set index,
	            // so a chance of 0.25 is added as 25.
	            _bagOfPrizes.Add(i, Mathf.RoundToInt(upgrade._spawnChances[i] * 100));
			}
        }
		
		// Each of the four color indices 0 to 3 is added once.
		_bagOfColors = new URandom.ShuffleBagCollection<int>( NUM_PRIZES_IN_SET );
        for (int i = 0; i < NUM_PRIZES_IN_SET; i++)//these *must* be set every time
            _bagOfColors.Add(i);
    }

    public Prize SpawnPrizeItem()
    {
        ConsoleLog.instance.AddMessage("spawn prize item!");
        int prizeIdx = _bagOfPrizes.Next();
        PrizeSet set = _prizeSets[prizeIdx];
		
        int colorIdx = _bagOfColors.Next();

        ConsoleLog.instance.AddMessage("spawning prize: name(" + set._name + ") id(" + colorIdx + ")");
        // Passing set._prizeId relies on the sort, which makes it the set's position in
        // _prizeSets. After Create, the prize takes the prefab's local rotation.
        Prize prize = Create(set._prizeId, colorIdx, true, true);
		prize._t.rotation = set._prefab._t.localRotation;
        CoinDropsUntil.instance.ResetPrizeDropped();
        return prize;
    }
}
