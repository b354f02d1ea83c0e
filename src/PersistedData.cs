/*
 * Holds the player's save state as public fields that get serialized, copies the running game into
 * them, and builds the text used to check them. DataPersister.SaveData calls SaveGame. WriteData
 * then bumps numActions, stamps gameVersion, calls SetHash and serializes the object to JSON. On
 * load the JSON is deserialized and ValidateMessage is called, unless the version-4/5 upgrade
 * turns that check off. GetHashMessage supplies this type's string for both calls. SetupNewData
 * calls DeleteGame for both modes to give a fresh profile its starting values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

// WARNING
// After the first save, all fields will be serialized. this may cause backwards compatibilty issues

public class PersistedData : ValidatingMessage
{
    // WE must always increment this when data changes
    public int versionNumber = -1;
    /// <summary>
    /// SetupNewData fills this with a new Guid in Base64. TryLoadingDataFile rejects a loaded save
    /// whose guid is null or empty, even if its JSON parsed and its check passed.
    /// </summary>
    public string guid;
    public DateTime updateDate;
    public int platform;
    public string tangoUserId;
    public DateTime startedDate;
    public DateTime createdDate;
    public DateTime lastSaveFileUpdate;
    /// <summary>
    /// A new profile starts at 1. ReplaceDataWithDownloadedSave adds 1 after every replace, so on
    /// its fallback path it subtracts 1 first to keep a fresh profile at 1.
    /// </summary>
    public int numSessions;
    /// <summary>
    /// Counts writes. WriteData picks the slot as numActions % 5 before incrementing. For example,
    /// at 7 it writes to Save_2 and the stored value becomes 8. When the log file is missing, Start
    /// keeps the slot whose count is highest.
    /// </summary>
    public int numActions;
    public DateTime timeForBeginCoinRefillOffline;
    public DateTime lastGiftSend;
    public DateTime lastGiftReceived;
    public DateTime lastGoodieSentCoins;
    public DateTime lastGoodieSentPrize;
    public bool connectedToTango;
    public bool music;
    public bool sounds;
    public bool loginRewardClaimed;

    public float xpAmountModeNormal;
    public int xpLevelModeNormal;
    public float xpAmountModeChallenge;
    public int xpLevelModeChallenge;

    public int numCoinsModeNormal;
    public int numCoinsModeChallenge;
    public int numGems;

    /// <summary>
    /// Filled by SaveGame with 14 floats per coin. The hash covers the whole array through
    /// AppendSpecial.
    /// </summary>
    public float[] saveGameModeNormal;
    public float[] saveGameModeChallenge;
    public float pusherPosModeNormal;
    public float pusherPosModeChallenge;
    public int coinTimerCoinsRemainingModeNormal;
    public int coinTimerCoinsRemainingModeChallenge;
    public int challengeState;
    public string challengeGameId;
    public string challengeYourSnID;
    public string challengeYourName;
    public string challengeOtherSnID;
    public string challengeOtherName;
    public string challengeOtherLastName;
    public string challengePhotoUrl;
    public int challengeYourScore;
    public int challengeTheirScore;
    public string challengeLastTaunt;
    public string challengeCoinPatternName;
    public Dictionary<string, string> challengeTauntTimestamp;
    public Dictionary<string, int> challengeRewardClaimed; //-1 = none, 0 = not claimed, 1 = claimed, 2 = given on display, not claimed

    public int etceteraNotifIDofflineCoinRefill = -1;

    public DateTime timeOfLastGift;
    public DateTime timeOfLastHelpRequest;
    public DateTime timeOfLastCoinRequest;


	public int[] prizeData;
	public int[] upgradeData;

	public bool[] tutorialPopupData;

	public Dictionary<string,int> purchasedSkus;
	public int numPurchases;

    public bool shady;

    public HashSet<string> iapReceipts;
    public HashSet<string> owedSkus;

    public int gameVersion;

    public string deviceId;

    public PersistedData()
    {

    }



    /// <summary>
    /// Joins the fields in a fixed order with commas between them. Reordering, adding or removing
    /// any unconditional entry changes the string that data saved before the change produces.
    /// Fields left out, such as challengeYourSnID, challengeYourName, challengeLastTaunt,
    /// lastGiftSend, lastGiftReceived and timeForBeginCoinRefillOffline, can change without
    /// affecting the check.
    /// </summary>
    public override string GetHashMessage()
    {
        StringBuilder sb = new StringBuilder();

        sb.Length = 0;

        sb.Append(guid);
        sb.Append(",");
        sb.Append(versionNumber);
        sb.Append(",");
        sb.AppendSpecial(updateDate);
        sb.Append(",");
        sb.Append(platform);
        sb.Append(",");
        sb.Append(tangoUserId);
        sb.Append(",");
        sb.AppendSpecial(startedDate);
        sb.Append(",");
        sb.AppendSpecial(createdDate);
        sb.Append(",");
        sb.Append(numSessions);
        sb.Append(",");
        sb.Append(numActions);
        sb.Append(",");
        sb.Append(connectedToTango);
        sb.Append(",");
        sb.Append(xpAmountModeNormal);
        sb.Append(",");
        sb.Append(xpLevelModeNormal);
        sb.Append(",");
        sb.Append(xpAmountModeChallenge);
        sb.Append(",");
        sb.Append(xpLevelModeChallenge);
        sb.Append(",");
        sb.Append(numCoinsModeNormal);
        sb.Append(",");
        sb.Append(numCoinsModeChallenge);
        sb.Append(",");
        sb.Append(numGems);
        sb.Append(",");
        sb.AppendSpecial(saveGameModeNormal);
        sb.Append(",");
        sb.AppendSpecial(saveGameModeChallenge);
        sb.Append(",");
        sb.Append(coinTimerCoinsRemainingModeNormal);
        sb.Append(",");
        sb.Append(coinTimerCoinsRemainingModeChallenge);
        sb.Append(",");
        sb.AppendSpecial(lastSaveFileUpdate);
        sb.Append(",");
        sb.AppendSpecial(purchasedSkus);
        sb.Append(",");
        sb.Append(numPurchases);
        sb.Append(",");
        sb.Append(music);
        sb.Append(",");
        sb.Append(sounds);
        sb.Append(",");
        sb.AppendSpecial(prizeData);
        sb.Append(",");
        sb.AppendSpecial(upgradeData);
        sb.Append(",");
        sb.AppendSpecial(tutorialPopupData);
        sb.Append(",");
        sb.Append(pusherPosModeChallenge);
        sb.Append(",");
        sb.Append(pusherPosModeNormal);
        sb.Append(",");
        sb.Append(gameVersion);
        sb.Append(",");
        sb.Append(challengeState);
        sb.Append(",");
        sb.Append(challengeGameId);
        sb.Append(",");
        sb.Append(challengeOtherSnID);
        sb.Append(",");
        sb.Append(challengeOtherName);
        sb.Append(",");
        sb.Append(challengeOtherLastName);
        sb.Append(",");
        sb.Append(challengePhotoUrl);
        sb.Append(",");
        sb.Append(challengeYourScore);
        sb.Append(",");
        sb.Append(challengeTheirScore);
        sb.Append(",");
        sb.Append(challengeCoinPatternName);
        sb.Append(",");
        sb.AppendSpecial(challengeTauntTimestamp);
        sb.Append(",");
        sb.AppendSpecial(challengeRewardClaimed);
        sb.Append(",");
        //time of last gift sent!
        sb.AppendSpecial(timeOfLastGift);
        sb.Append(",");
        sb.Append(deviceId);

        //this must be called before validity check since we removed a previously hashing value
        if (HelperMethods.IsSet(timeOfLastHelpRequest)) { sb.AppendSpecial(timeOfLastHelpRequest);}
        if (HelperMethods.IsSet(timeOfLastCoinRequest)) { sb.AppendSpecial(timeOfLastCoinRequest); }
        if(loginRewardClaimed){sb.Append(loginRewardClaimed);}

        if (shady) {sb.Append(shady);}

        if (null != iapReceipts){ sb.AppendSpecial(iapReceipts); }
        if (null != owedSkus) { sb.AppendSpecial(owedSkus); }

        return sb.ToString();
    }

    /// <summary>
    /// Copies the live game state into the fields of the current mode only; the other mode's fields
    /// keep their earlier values. It leaves numActions, gameVersion and the hash alone, because
    /// WriteData sets those after this returns.
    /// </summary>
    public void SaveGame()
    {
        CDGameScene cm = CDGameScene.instance;

        SCoinBinary[] cData;
        CoinDataManager.instance.getCoinData(out cData);
		connectedToTango = Tango.instance._authenticated;
        // Each coin fills 14 consecutive floats starting at i * 14. For example, 3 coins give a
        // 42-float array, and the third coin occupies indices 28 to 41.
        float[] saveGame = new float[cData.Length * 14];
        for (int i = 0; i < cData.Length; ++i)
        {
            cData[i].GetObjectDataForJSON(saveGame, i * 14);
        }
        // Gems come from one bank whatever the mode, so this is set on every save, unlike the
        // per-mode coin counts.
        numGems = CDCoinBank.gems.getCoinCount();

        // Any mode other than Normal is stored in the challenge fields. The current challenge's
        // players, scores and the next coin pattern are stored with it.
        if (cm.mode == CDGameScene.GameMode.Normal)
        {
            saveGameModeNormal = saveGame;
            numCoinsModeNormal = MainUi.instance._gameModeNormal._coinBank.getCoinCount();
            pusherPosModeNormal = CDGameScene.instance._lvlPusher.counterStartPosition();
            xpAmountModeNormal = MainUi.instance._gameModeNormal._xpManager._currentXp;
            xpLevelModeNormal = MainUi.instance._gameModeNormal._xpManager._currentLevel;
            coinTimerCoinsRemainingModeNormal = CoinDataManager.instance._coinsRemaining;
        }
        else
        {
            saveGameModeChallenge = saveGame;
            numCoinsModeChallenge = MainUi.instance._gameModeChallenge._coinBank.getCoinCount();

            pusherPosModeChallenge = CDGameScene.instance._lvlPusher.counterStartPosition();
            xpAmountModeChallenge = MainUi.instance._gameModeChallenge._xpManager._currentXp;
            xpLevelModeChallenge = MainUi.instance._gameModeChallenge._xpManager._currentLevel;

            challengeState = Challenge._currentChallenge.state;
            challengeGameId = Challenge._currentChallenge.gameId;
            challengeYourSnID = Challenge._currentChallenge.snId;
            challengeYourName = Challenge._currentChallenge.yourName;
            challengeOtherSnID = Challenge._currentChallenge.otherSnId;
            challengeOtherName = Challenge._currentChallenge.otherName;
            challengeOtherLastName = Challenge._currentChallenge.otherLastName;
            challengePhotoUrl = Challenge._currentChallenge.otherPhotoUrl;
            challengeYourScore = Challenge._currentChallenge.yourScore;
            challengeTheirScore = Challenge._currentChallenge.otherScore;
            challengeCoinPatternName = CDGameScene.instance._nextChallengeModeCoinPatternName;
            coinTimerCoinsRemainingModeChallenge = CoinDataManager.instance._coinsRemaining;
        }

        prizeData = PrizeCollectionManager.instance._prizeInventory;

		UpgradeSystem.instance.GetSeriazableData(out upgradeData);

        tutorialPopupData = MainUi.instance._tutorialPopup._checks;
        MainUi.instance._tutorialPopup.FlushTrackingData();

        lastSaveFileUpdate = DateTime.UtcNow;
        lastGiftSend = BonusItemsScreen._lastGiftSend;
        lastGiftReceived = BonusItemsScreen._lastGiftReceived;
    }

    /// <summary>
    /// Resets one mode's board, coin count, pusher position and XP to starting values, taking the
    /// challenge branch for any mode other than Normal. Only the Normal reset restores numGems,
    /// because gems are shared between modes. Coin-timer and challenge identity fields are not
    /// reset.
    /// </summary>
    public void DeleteGame(CDGameScene.GameMode mode)
    {
        if (mode == CDGameScene.GameMode.Normal)
        {
            saveGameModeNormal = null;
            numCoinsModeNormal = GameModeNormal._startCoinCount;
            numGems = GameModeNormal._startGemsCount;
            pusherPosModeNormal = 0f;
            xpAmountModeNormal = 0f;
            xpLevelModeNormal = 0;
        }
        else
        {

            saveGameModeChallenge = null;
            // Challenge mode restarts with its own start count (35 coins), not Normal's.
            numCoinsModeChallenge = GameModeChallenge._startCoinCount;
            pusherPosModeChallenge = 0f;
            xpAmountModeChallenge = 0f;
            xpLevelModeChallenge = 0;
        }
    }
}
