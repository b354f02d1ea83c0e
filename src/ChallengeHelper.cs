/*
 * Limits taunts per challenge and gifts overall to one per 24 hours, keeping the times in
 * DataPersister's saved data. Taunt times are stored as strings keyed by gameId; gift time as a
 * DateTime.
 */
using System;

public class ChallengeHelper
{
	public const float HOURS_TO_TAUNT = 24;
	public const float HOURS_TO_GIFT = 24;

	public static bool CanTaunt(Challenge challenge)
	{
		TimeSpan ts = DateTime.Now.Subtract(LastTaunt(challenge));
		if (ts.TotalHours >= HOURS_TO_TAUNT)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public static DateTime LastTaunt(Challenge challenge)
	{
		if(!DataPersister.instance._data.challengeTauntTimestamp.ContainsKey(challenge.gameId))
		{
			// A first lookup stores DateTime.MinValue without saving, so CanTaunt is true for a
			// new game.
			DataPersister.instance._data.challengeTauntTimestamp.Add(challenge.gameId, DateTime.MinValue.ToString());
			return DateTime.MinValue;
		}
		else
		{
		// Convert.ToDateTime parses with the current culture, matching the DateTime.ToString used
		// to write the value.
		return Convert.ToDateTime(DataPersister.instance._data.challengeTauntTimestamp[challenge.gameId]);
		}
	}
	
	public static void UpdateTaunt(Challenge challenge)
	{
		DataPersister.instance._data.challengeTauntTimestamp[challenge.gameId] = DateTime.Now.ToString();
		DataPersister.instance.SaveData(false, true);
	}
	
	public static bool CanGift()
	{
		TimeSpan ts = DateTime.Now.Subtract(DataPersister.instance._data.timeOfLastGift);
		if (ts.TotalHours >= HOURS_TO_GIFT)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	public static DateTime LastGift()
	{
		return DataPersister.instance._data.timeOfLastGift;
	}
	
	public static void UpdateGift()
	{
		DataPersister.instance._data.timeOfLastGift = DateTime.Now;
		DataPersister.instance.SaveData(false, true);
	}
}
