/*
 * Challenge record between two players, read from JSON: ids, names, scores, coin pattern, state
 * and dates. A score of -1, as set by CreateChallengeWithPlayer, is what IsFirstPlayer treats as
 * not yet played. GetHashMessage flattens the fields into one string for the validating base
 * class, and each game's reward flag lives in DataPersister's challengeRewardClaimed, keyed by
 * gameId.
 */
using UnityEngine;
using System;
using System.Text;
using JsonFx.Json;

public class Challenge : ValidatingMessage {
	[JsonIgnore]
	public static Challenge _currentChallenge = null;

	/// <summary>
	/// Shared by every instance; GetHashMessage clears it at the start of each call instead of
	/// allocating a new builder.
	/// </summary>
	[JsonIgnore]
	public static StringBuilder sb = new StringBuilder();

	public string snId { get; set; }
	public string gameId { get; set; }
	public string otherSnId { get; set; }
	/// <summary>
	/// Integer view of State for JSON, which ignores State itself; any int is cast to the enum
	/// without a range check.
	/// </summary>
	public int state {
		get { return (int)State; } 
		set { State = (ChallengeState)value; }
	}
	[JsonIgnore]
	public ChallengeState State { get; set; }
	public int yourScore { get; set; }
	public int otherScore { get; set; }
    public string yourName { get; set; }
    public string otherName { get; set; }
    public string otherLastName { get; set; }
	public string otherPhotoUrl { get; set; }
	public string pattern { get; set; }
	public DateTime createdDate { get; set; }
	public DateTime updatedDate { get; set; }

	/// <summary>
	/// Field order and the comma separators define the message, so reordering changes the result;
	/// state goes in as its int, and dates go through HelperMethods.AppendSpecial.
	/// </summary>
	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(snId);
		sb.Append(",");
		sb.Append(gameId);
		sb.Append(",");
		sb.Append(otherSnId);
		sb.Append(",");
		sb.Append(state);
		sb.Append(",");
		sb.Append(yourScore);
		sb.Append(",");
		sb.Append(otherScore);
        sb.Append(",");
        sb.Append(yourName);
        sb.Append(",");
        sb.Append(otherName);
        sb.Append(",");
        sb.Append(otherLastName);
		sb.Append(",");
        sb.Append(otherPhotoUrl);
		sb.Append(",");
		sb.Append(pattern);
		sb.Append(",");
		HelperMethods.AppendSpecial(sb, createdDate);
		sb.Append(",");
		HelperMethods.AppendSpecial(sb, updatedDate);
		return sb.ToString();
	}

	/// <summary>
	/// Copies the persisted challenge back; createdDate and updatedDate are not among the restored
	/// fields and keep their current values.
	/// </summary>
	public void RestoreData(PersistedData data)
	{
		state = data.challengeState;
		gameId = data.challengeGameId;
		snId = data.challengeYourSnID;
		yourName = data.challengeYourName;
		otherSnId = data.challengeOtherSnID;
        otherName = data.challengeOtherName;
        otherLastName = data.challengeOtherLastName;
        otherPhotoUrl = data.challengePhotoUrl;
        yourScore = data.challengeYourScore;
        otherScore = data.challengeTheirScore;
		pattern = data.challengeCoinPatternName;
	}

    /// <summary>
    /// Sets gameId to "new" and both scores to -1, so IsFirstPlayer is true for the result.
    /// </summary>
    public static Challenge CreateChallengeWithPlayer(TangoFriend friend, string pattern)
    {
        return new Challenge {
            gameId = "new",
            yourName = Tango.instance._me.name,
            snId = Tango.instance._me.id,
            otherName = friend.name,
            otherLastName = friend.lastName,
            otherSnId = friend.id,
            otherPhotoUrl = friend.photoUrl,
            yourScore = -1,
            otherScore = -1,
            pattern = pattern
        };
    }

	/// <summary>
	/// Logs the input and the exception and returns null on any parse failure, so callers must
	/// check for null.
	/// </summary>
	public static Challenge CreateChallengeFromJson(string json)
	{
		try
		{
			return JsonReader.Deserialize<Challenge>(json);
		}
		catch(Exception e)
		{
			Debug.Log("could not create challenge from json: " + json);
			Debug.Log (e.ToString());
			return null;
		}
	}

	public static Challenge[] CreateChallengeListFromJson(string json)
	{
		try
		{
			return JsonReader.Deserialize<Challenge[]>(json);
		}
		catch(Exception e)
		{
			Debug.Log("could not create challenge list from json: " + json);
			Debug.Log (e.ToString());
			return null;
		}
	}

	/// <summary>
	/// Any negative opponent score counts, not just -1.
	/// </summary>
	public bool IsFirstPlayer()
	{
		if(otherScore < 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Equal scores, including both still at -1, give Tied.
	/// </summary>
	public ChallengeResult GetResult()
	{
		if(yourScore > otherScore)
		{
			return ChallengeResult.Won;
		}
		else if(yourScore < otherScore)
		{
			return ChallengeResult.Lost;
		}
		else
		{
			return ChallengeResult.Tied;
		}
	}

	/// <summary>
	/// Only fills an empty URL; the first friend whose id matches wins, and with no match the URL
	/// stays empty.
	/// </summary>
	public void checkUpdatePhoto()
	{
		//update photo url if not set -- use tango data
		if( string.IsNullOrEmpty(otherPhotoUrl) )
		{
			foreach(TangoFriend friend in Tango.instance._friends)
			{
				if(otherSnId == friend.id)
				{
					otherPhotoUrl = friend.photoUrl;
					break;
				}
			}
		}
	}

	/// <summary>
	/// The first call records the game as unclaimed (0) and saves; it returns true until CollectPrize
	/// sets 1 (2 is a reward given on display and not yet claimed).
	/// </summary>
	public bool HasPrize()
	{
		if(!DataPersister.instance._data.challengeRewardClaimed.ContainsKey(gameId))
		{
			DataPersister.instance._data.challengeRewardClaimed.Add(gameId, 0);
			DataPersister.instance.SaveData(false, true);
			return true;
		}
		else
		{
			return DataPersister.instance._data.challengeRewardClaimed[gameId] == 0 || DataPersister.instance._data.challengeRewardClaimed[gameId] == 2;
		}
	}

	/// <summary>
	/// Sets the game's entry to 1 and saves, after which HasPrize returns false.
	/// </summary>
	public void CollectPrize()
	{
		DataPersister.instance._data.challengeRewardClaimed[gameId] = 1;
		DataPersister.instance.SaveData(false, true);
	}
}
