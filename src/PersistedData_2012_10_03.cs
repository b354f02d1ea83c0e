/*
 * Mirrors one earlier layout of the saved player state as a ValidatingMessage, so its hash can be
 * checked. CopyToLatestPersistedData moves every field into a current PersistedData and reshapes
 * the fields whose types differ: jagged save-game arrays and nested prize lists become flat
 * arrays, and the reward-claimed flags become 0/1 integers. GetHashMessage builds the comma-joined
 * text that ValidatingMessage hashes. That text must list the same fields in the same order and
 * format as when the stored hash was made, or validation fails.
 */
using System.Collections.Generic;
using System;

public class PersistedData_2012_10_03 : ValidatingMessage
{
    public int versionNumber = -1;
    public string guid;
    public DateTime updateDate;
    public int platform;
    public string tangoUserId;
    public DateTime startedDate;
    public DateTime createdDate;
    public DateTime lastSaveFileUpdate;
    public int numSessions;
    public int numActions;
    public DateTime timeForBeginCoinRefillOffline;
    public int etceteraNotifIDofflineCoinRefill = -1;
    public DateTime lastGiftSend;
    public DateTime lastGiftReceived;
    public DateTime lastGoodieSentCoins;
    public DateTime lastGoodieSentPrize;
    public bool connectedToTango = false;
    public bool music;
    public bool sounds;
    public float xpAmountModeNormal;
    public int xpLevelModeNormal;
    public float xpAmountModeChallenge;
    public int xpLevelModeChallenge;
    public int numCoinsModeNormal;
    public int numCoinsModeChallenge;
    public int numGems;
    /// <summary>
    /// Every inner array needs at least 14 entries, because CopyToLatestPersistedData reads exactly
    /// 14 from each row. A shorter row throws IndexOutOfRangeException, and extra entries are
    /// dropped.
    /// </summary>
    public float[][] saveGameModeNormal;
    public float[][] saveGameModeChallenge;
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
    public Dictionary<string, bool> challengeRewardClaimed;
    public DateTime timeOfLastGift;
    /// <summary>
    /// Each inner list needs at least four entries. Only the first four are carried into the flat
    /// prizeData.
    /// </summary>
    public List<List<int>> prizeData;
    public int[] upgradeData;
    public bool[] tutorialPopupData;
    public Dictionary<string, int> purchasedSkus;
    public int numPurchases;
    public int gameVersion;
    public string deviceId;

    public PersistedData_2012_10_03()
    {
    }

    /// <summary>
    /// Shared by all instances. GetHashMessage empties it before building and returns a new string,
    /// so the buffer is reused on the next call.
    /// </summary>
    public static System.Text.StringBuilder sb = new System.Text.StringBuilder();

    /// <summary>
    /// Overwrites pd field by field. Reference-typed fields such as challengeTauntTimestamp,
    /// upgradeData, tutorialPopupData and purchasedSkus are assigned rather than rebuilt, so pd and
    /// this object then share those collections.
    /// </summary>
    public void CopyToLatestPersistedData( PersistedData pd )
    {
        pd.guid = guid;
        pd.versionNumber = versionNumber;
        pd.updateDate = updateDate;
        pd.platform = platform;
        pd.tangoUserId = tangoUserId;
        pd.startedDate = startedDate;
        pd.createdDate = createdDate;
        pd.lastSaveFileUpdate = lastSaveFileUpdate;
        pd.numSessions = numSessions;
        pd.numActions = numActions;
        pd.timeForBeginCoinRefillOffline = timeForBeginCoinRefillOffline;
        pd.etceteraNotifIDofflineCoinRefill = etceteraNotifIDofflineCoinRefill;
        pd.lastGiftSend = lastGiftSend;
        pd.lastGiftReceived = lastGiftReceived;
        pd.lastGoodieSentCoins = lastGoodieSentCoins;
        pd.lastGoodieSentPrize = lastGoodieSentPrize;
        pd.connectedToTango = connectedToTango;
        pd.music = music;
        pd.sounds = sounds;
        pd.xpAmountModeNormal = xpAmountModeNormal;
        pd.xpLevelModeNormal = xpLevelModeNormal;
        pd.xpAmountModeChallenge = xpAmountModeChallenge;
        pd.xpLevelModeChallenge = xpLevelModeChallenge;
        pd.numCoinsModeNormal = numCoinsModeNormal;
        pd.numCoinsModeChallenge = numCoinsModeChallenge;
        pd.numGems = numGems;

        // Flattens rows of 14 floats into one array, with row i taking indices i*14 through
        // i*14+13. For example, 3 rows give a 42-element array, and row 2, column 5 lands at index
        // 33. A null source leaves pd's field as it was.
        if( saveGameModeNormal != null )
        {
            pd.saveGameModeNormal = new float[saveGameModeNormal.Length * 14];
            for( int i = 0; i < saveGameModeNormal.Length; ++i )
            {
                for( int j = 0; j < 14; ++j )
                    pd.saveGameModeNormal[i * 14 + j] = saveGameModeNormal[i][j];
            }
        }

        // Same 14-wide flattening for the challenge-mode save.
        if( saveGameModeChallenge != null )
        {
            pd.saveGameModeChallenge = new float[saveGameModeChallenge.Length * 14];
            for( int i = 0; i < saveGameModeChallenge.Length; ++i )
            {
                for( int j = 0; j < 14; ++j )
                    pd.saveGameModeChallenge[i * 14 + j] = saveGameModeChallenge[i][j];
            }
        }

        pd.pusherPosModeNormal = pusherPosModeNormal;
        pd.pusherPosModeChallenge = pusherPosModeChallenge;
        pd.coinTimerCoinsRemainingModeNormal = coinTimerCoinsRemainingModeNormal;
        pd.coinTimerCoinsRemainingModeChallenge = coinTimerCoinsRemainingModeChallenge;
        pd.challengeState = challengeState;
        pd.challengeGameId = challengeGameId;
        pd.challengeYourSnID = challengeYourSnID;
        pd.challengeYourName = challengeYourName;
        pd.challengeOtherSnID = challengeOtherSnID;
        pd.challengeOtherName = challengeOtherName;
        pd.challengeOtherLastName = challengeOtherLastName;
        pd.challengePhotoUrl = challengePhotoUrl;
        pd.challengeYourScore = challengeYourScore;
        pd.challengeTheirScore = challengeTheirScore;
        pd.challengeLastTaunt = challengeLastTaunt;
        pd.challengeCoinPatternName = challengeCoinPatternName;
        pd.challengeTauntTimestamp = challengeTauntTimestamp;

        // Always replaces pd's dictionary, even when the source is null, so the result is then
        // empty rather than null. True maps to 1 and false to 0.
        pd.challengeRewardClaimed = new Dictionary<string, int>();
        if( challengeRewardClaimed != null )
        {
            foreach( KeyValuePair<string, bool> pair in challengeRewardClaimed )
                pd.challengeRewardClaimed.Add( pair.Key, pair.Value ? 1 : 0 );
        }

        pd.timeOfLastGift = timeOfLastGift;

        // Flattens prize rows four wide, with row i filling indices i*4 through i*4+3; for
        // example, 5 rows give a 20-element array. A null source leaves pd.prizeData untouched.
        if( prizeData != null )
        {
            pd.prizeData = new int[prizeData.Count * 4];
            for( int i = 0; i < prizeData.Count; ++i )
            {
                pd.prizeData[i * 4] = prizeData[i][0];
                pd.prizeData[i * 4 + 1] = prizeData[i][1];
                pd.prizeData[i * 4 + 2] = prizeData[i][2];
                pd.prizeData[i * 4 + 3] = prizeData[i][3];
            }
        }

        pd.upgradeData = upgradeData;
        pd.tutorialPopupData = tutorialPopupData;
        pd.purchasedSkus = purchasedSkus;
        pd.numPurchases = numPurchases;
        pd.gameVersion = gameVersion;
        pd.deviceId = deviceId;
    }


    /// <summary>
    /// Builds the text that GetHash encodes and hashes. The order differs from the declaration
    /// order, and some fields are not included: the gift and goodie dates, the offline refill time
    /// and notification id, the player's own challenge id and name, and the last taunt. Changing
    /// the order, the separators or any field's formatting changes the hash, and hashes stored
    /// earlier then fail ValidateMessage.
    /// </summary>
    public override string GetHashMessage()
    {
        sb.Length = 0;

        sb.Append( guid );
        sb.Append( "," );

        sb.Append( versionNumber );
        sb.Append( "," );

        // AppendSpecial formats dates, arrays, dictionaries and nested lists. Its output is part
        // of the hashed text, so that output has to stay stable.
        sb.AppendSpecial( updateDate );
        sb.Append( "," );

        sb.Append( platform );
        sb.Append( "," );

        sb.Append( tangoUserId );
        sb.Append( "," );

        sb.AppendSpecial( startedDate );
        sb.Append( "," );

        sb.AppendSpecial( createdDate );
        sb.Append( "," );

        sb.Append( numSessions );
        sb.Append( "," );

        sb.Append( numActions );
        sb.Append( "," );

        // A bool appends as "True" or "False".
        sb.Append( connectedToTango );
        sb.Append( "," );

  
        // Float text comes from the current culture's number formatting, so the hashed string
        // follows that setting.
        sb.Append( xpAmountModeNormal );
        sb.Append( "," );

        sb.Append( xpLevelModeNormal );
        sb.Append( "," );

        sb.Append( xpAmountModeChallenge );
        sb.Append( "," );

        sb.Append( xpLevelModeChallenge );
        sb.Append( "," );


        sb.Append( numCoinsModeNormal );
        sb.Append( "," );

        sb.Append( numCoinsModeChallenge );
        sb.Append( "," );


        sb.Append( numGems );
        sb.Append( "," );

        sb.AppendSpecial( saveGameModeNormal );
        sb.Append( "," );

        sb.AppendSpecial( saveGameModeChallenge );
        sb.Append( "," );

        sb.Append( coinTimerCoinsRemainingModeNormal );
        sb.Append( "," );

        sb.Append( coinTimerCoinsRemainingModeChallenge );
        sb.Append( "," );

        sb.AppendSpecial( lastSaveFileUpdate );
        sb.Append( "," );

        sb.AppendSpecial( purchasedSkus );
        sb.Append( "," );

        sb.Append( numPurchases );
        sb.Append( "," );

        sb.Append( music );
        sb.Append( "," );

        sb.Append( sounds );
        sb.Append( "," );

        sb.AppendSpecial( prizeData );
        sb.Append( "," );

        sb.AppendSpecial( upgradeData );
        sb.Append( "," );

        sb.AppendSpecial( tutorialPopupData );
        sb.Append( "," );

        sb.Append( pusherPosModeChallenge );
        sb.Append( "," );

        sb.Append( pusherPosModeNormal );
        sb.Append( "," );

        sb.Append( gameVersion );
        sb.Append( "," );

        sb.Append( challengeState );
        sb.Append( "," );

        sb.Append( challengeGameId );
        sb.Append( "," );

        sb.Append( challengeOtherSnID );
        sb.Append( "," );

        sb.Append( challengeOtherName );
        sb.Append( "," );

        sb.Append( challengeOtherLastName );
        sb.Append( "," );

        sb.Append( challengePhotoUrl );
        sb.Append( "," );

        sb.Append( challengeYourScore );
        sb.Append( "," );

        sb.Append( challengeTheirScore );
        sb.Append( "," );


        sb.Append( challengeCoinPatternName );
        sb.Append( "," );

        // Plain Append on a dictionary writes its ToString text, so changing the entries of these
        // two dictionaries leaves the hashed string the same.
        sb.Append( challengeTauntTimestamp );
        sb.Append( "," );

        sb.Append( challengeRewardClaimed );
        sb.Append( "," );

        // Goes through plain Append, so this date appears in its default culture-dependent text
        // rather than the AppendSpecial form used for the other dates.
        sb.Append( timeOfLastGift );
        sb.Append( "," );

        // The last field has no trailing comma.
        sb.Append( deviceId );

        return sb.ToString();
    }
}
