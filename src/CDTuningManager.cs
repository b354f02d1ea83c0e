/*
 * Scene component that, on Awake, publishes itself as the static instance, creates the tuning
 * objects and loads each one's table from an assigned text asset. The objects are created first
 * because ReadTextAssets reaches most of them through their static instance fields, and the
 * experience manager through the static field set here.
 */
using UnityEngine;

public class CDTuningManager : MonoBehaviour
{
	public static CDTuningManager instance;

	public TextAsset _txtBonusCoinAbilities;
	public TextAsset _txtPrizeDropChance;
	public TextAsset _txtLevelExperience;
	public TextAsset _txtCoinDropsUntilBonusCoin;
	public TextAsset _txtCoinDropsUntilPrize;

	public static ExperienceManager _xpManager;

	void Awake()
	{
		instance = this;


		new UpgradeSystem ();
		_xpManager = new ExperienceManager ();
		new PrizeDropChance ();
		new PrizeCollectionManager ();
		new CoinDropsUntil ();

		ReadTextAssets ();

	}


	public void ReadTextAssets()
	{
		ConsoleLog.instance.AddMessage ("CDTuningManager: ReadTextAssets", false);

		PrizeDropChance.instance.ReadTuningData (_txtPrizeDropChance.text);
		UpgradeSystem.instance.ReadTuningData (_txtBonusCoinAbilities.text);
		// One CoinDropsUntil object reads two tables, told apart by the TypeOfData argument.
		CoinDropsUntil.instance.ReadTuningData (_txtCoinDropsUntilBonusCoin.text, CoinDropsUntil.TypeOfData.BONUS_COIN);
		CoinDropsUntil.instance.ReadTuningData (_txtCoinDropsUntilPrize.text, CoinDropsUntil.TypeOfData.PRIZE);
		_xpManager.ReadTuningData (_txtLevelExperience.text);

	}


}
