/*
 * Carries one analytics event for upload. Callers set the category and sub fields, and both
 * constructors stamp the UTC creation time, the platform, the game version and whether the player
 * has bought anything. ToString formats the main fields for logging.
 */
using System;
using UnityEngine;

public class TrackingEvent
{
	public DateTime createdDate;

	public int secondsAgo;
	public TrackingEventCategory cat;
	public TrackingEventSub1 sub1;
	public TrackingEventSub2 sub2;
	public string sub3;
	public string sub4;
	public string sub5;
	public string sub6;
	public float val;
	public string txt_val;
	public float cnt;
	public string playerGuid;
	public string playerSnId;

	public string target_playerGuid;
	public string target_snId;

	public int version_number;
	public string platform;
	public bool is_payer;

	public float bank_balance;
	public int experience;
	public int level;

	public TrackingEvent( TrackingEventCategory cat )
	{
		this.cat = cat;

		AddExtraData();
	}

	public TrackingEvent()
	{
		AddExtraData();
	}

	/// <summary>
	/// is_payer becomes true only when DataPersister.instance, its saved data and purchasedSkus all
	/// exist and hold at least one entry. Any missing link leaves it false.
	/// </summary>
	private void AddExtraData()
	{
		createdDate = DateTime.UtcNow;
		platform = HelperMethods.OperatingSystem;
		version_number = DataPersister.GAME_VERSION;
		is_payer = false;
		if( DataPersister.instance != null && DataPersister.instance._data != null && DataPersister.instance._data.purchasedSkus != null && DataPersister.instance._data.purchasedSkus.Count > 0 )
			is_payer = true;
	}

	public override string ToString()
	{
		// Placeholder {14} puts secondsAgo first in the text, even though it is the last argument.
		return string.Format
		( 
				"TrackingEvent secondsAgo({14}) cat({0}) sub1({1}) sub2({2}) sub3({3}) sub4({4}) sub5({5}) sub6({6}) val({7}) cnt({8}) guid({9}) tangoId({10}) txtVal({11}) lvl({12}) xp({13})",
				cat,
				sub1,
				sub2,
				sub3,
				sub4,
				sub5,
				sub6,
				val,
				cnt,
				playerGuid,
				playerSnId,
				txt_val,
				level,
				experience,
				secondsAgo
		);
	}
}
