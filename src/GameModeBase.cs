/*
 * Base for a game mode object, which stays inactive until StartGameMode is called. Awake creates a
 * coin bank and registers it with the coin UI. StartGameMode restores saved data at once if it has
 * loaded, or else waits for the data persister's load callback.
 */
using System;
using UnityEngine;
public class GameModeBase : MonoBehaviour
{
	public ExperienceManager _xpManager;
	public ExperienceUi _experience;
	public CDCoinBank _coinBank;
	public CoinBankUi _coinBankUi;
	protected virtual void Awake()
	{
		this._coinBank = new CDCoinBank();
		this._coinBankUi.AddCoinBank(this._coinBank);
		base.gameObject.SetActive(false);
	}
	public virtual void StartGameMode()
	{
		base.gameObject.SetActive(true);
		if (DataPersister.instance._data != null)
		{
			this.RestoreData(DataPersister.instance._data);
		}
		else
		{
			DataPersister.instance.AddOnDataLoadedCallback(this.RestoreData);
		}
	}
	protected virtual void RestoreData(PersistedData data)
	{
	}
	public virtual void StopGameMode()
	{
		base.gameObject.SetActive(false);
	}
	public virtual void CoinCaptured(Coin coin)
	{
	}
}
