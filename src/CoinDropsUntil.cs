/*
 * Counts coins dropped since the last bonus coin and the last prize, comparing each count against
 * a per-level threshold read from tuning text. The level comes from the XP manager's level-changed
 * event. Counters are reset only through the Reset methods, so after a threshold is met every
 * further drop spawns again until a caller resets it.
 */
using UnityEngine;

public class CoinDropsUntil
{
    public enum TypeOfData
    {
        BONUS_COIN,
        PRIZE
    }

    public static CoinDropsUntil instance;
    int _currentLevel;
    int[] _coinsUntilPrize;
    int[] _coinsUntilBonusCoin;
    int _coinsSincePrize;
    int _coinsSinceBonusCoin;

    public CoinDropsUntil()
    {
        instance = this;
        CDTuningManager._xpManager._onLevelChanged += OnLevelChanged;

        ResetDrops();
    }

    void OnLevelChanged(int newLevel)
    {
        _currentLevel = newLevel;
    }

    public void ResetBonusCoinDropped()
    {
        _coinsSinceBonusCoin = 0;
    }
    public void ResetPrizeDropped()
    {
        _coinsSincePrize = 0;
    }
    public void ResetDrops()
    {
        ResetBonusCoinDropped();
        ResetPrizeDropped();
    }

    public void coinDropped()
    {
        _coinsSinceBonusCoin++;
        _coinsSincePrize++;

        // Thresholds are stored by level minus one, so level 1 reads index 0.
        if (_coinsSinceBonusCoin >= _coinsUntilBonusCoin[_currentLevel - 1])
        {
            CoinDataManager.instance.SpawnBonusCoinRandom(CoinType.Normal);
        }
        if (_coinsSincePrize >= _coinsUntilPrize[_currentLevel - 1])
        {
            PrizeCollectionManager.instance.SpawnPrizeItem();
        }
    }

    public void ReadTuningData(string txt, TypeOfData dataType)
    {
        ConsoleLog.instance.AddMessage("CoinDropsUntil: tuning data");
        int lastLevel = -1;
        int arraySize = 100;
        // Lines look like "level,value"; lines starting with a space, '#', '/' or ',' are skipped.
        string[] txtSplit = txt.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
        int[] coinsUntilP = new int[arraySize];
        int line = 0;
        foreach (string sr in txtSplit)
        {
            if (sr[0] == ' ' || sr[0] == '#' || sr[0] == '/' || sr[0] == ',')
                continue;

            // split level/value by comma (",") 
            string[] splitArray = sr.Split(new string[] { ",", ", " }, System.StringSplitOptions.RemoveEmptyEntries);
            // Levels are 1-based in the text, so "3,40" stores 40 at index 2.
            line = (int.Parse(splitArray[0]) - 1);
            int amount = int.Parse(splitArray[1]);
            coinsUntilP[line] = amount;
        }

        // After the last parsed line, the rest of the 100 entries climb by one each: if the text
        // ends with "5,20", indices 5, 6, 7 … hold 21, 22, 23 ….
        while (line < arraySize - 1)
        {
            line++;
            coinsUntilP[line] = coinsUntilP[line - 1] + 1;
        }

        if (dataType == TypeOfData.PRIZE)
        {
            _coinsUntilPrize = coinsUntilP;
        }
        else
        {
            _coinsUntilBonusCoin = coinsUntilP;
        }
    }

}
