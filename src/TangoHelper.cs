/*
 * Static helpers that send Tango gifts, help requests and play invitations for the player, log a
 * tracking event per recipient, and answer cooldown and challenge-state questions. Each send comes
 * in a single-friend form and an all-friends form. The all-friends form runs as a coroutine on
 * MainUi, waits half a second between recipients and reads Tango.instance._friends as it goes.
 * Request and gift times are kept in DataPersister and saved after each change, and the CanAsk
 * checks compare them with the current local time.
 */
using UnityEngine;
using System;
using System.Collections;

public class TangoHelper {

	public enum GiftType { PRIZE, COINS }
	public enum FromFlow { OUT_OF_COINS, LEVEL_UP }

	/// <summary>
	/// Cooldowns in hours, checked by CanAskForHelp and CanAskForCoins.
	/// </summary>
	public const float HOURS_TO_HELP = 4f;
	public const float HOURS_TO_COINS = 4f;


	//------------------------------------------------------------------------------------------
	
	public static void sendGift( TangoFriend friend, GiftType giftType, FromFlow flow ){
		// Stamps the last-sent time for the gift type and maps both enums to tracking strings. The
		// type string is passed as the gift id, so the recipient's link encodes prize or coins. An
		// unknown type becomes none and stamps nothing.
		string msg = "You just received a gift from a friend!";
		string _type;
		switch (giftType) {
		case GiftType.PRIZE:
			_type = "prize";
			DataPersister.instance._data.lastGoodieSentPrize = DateTime.UtcNow;
			break;
		case GiftType.COINS:
			_type = "coins";
			DataPersister.instance._data.lastGoodieSentCoins = DateTime.UtcNow;
			break;
		default:
			_type = "none";
			break;
		}
		string flow_s = "";
		switch (flow) {
		case FromFlow.LEVEL_UP:
			flow_s = "level_up";
			break;
			
		case FromFlow.OUT_OF_COINS:
			flow_s = "out_of_coins";
			break;
		default:
			flow_s = string.Empty;
			break;
		}

		// The tracking event and save below run whether or not SendFreeGift accepted the message.
		if( Tango.instance.SendFreeGift( friend.id, msg, _type )){
		}

		CDServer.instance.UploadUserEvent( new TrackingEvent( TrackingEventCategory.channel ){sub1=TrackingEventSub1.tango, sub2=TrackingEventSub2.gift, sub3 = _type, sub4 = flow_s, sub6 = "send", cnt=1, target_snId=friend.id} );
		DataPersister.instance.SaveData(false,true);
	}
	
	public static void sendGift( GiftType giftType, FromFlow flow ){
		// Runs on MainUi because this static class is not a MonoBehaviour and cannot start
		// coroutines itself.
		MainUi.instance.StartCoroutine(SendGiftToAllFriends( giftType, flow ));
	}

	/// <summary>
	/// Mirrors the single-friend sendGift, but stamps and saves once before the loop. It then sends
	/// to and tracks each friend in turn with a half-second gap, so ten friends take about five
	/// seconds.
	/// </summary>
	static IEnumerator SendGiftToAllFriends( GiftType giftType, FromFlow flow ){
		string msg = "You just received a gift from a friend!";
		string _type;
		switch( giftType ){
		case GiftType.PRIZE:
			_type = "prize"; 
			DataPersister.instance._data.lastGoodieSentPrize = DateTime.UtcNow;
			break;
		case GiftType.COINS:
			_type = "coins"; 
			DataPersister.instance._data.lastGoodieSentCoins = DateTime.UtcNow;
			break;
		default:
			_type = "none";
			break;
		}

		string flow_s = "";
		switch (flow) {
		case FromFlow.LEVEL_UP:
			flow_s = "level_up";
			break;
			
		case FromFlow.OUT_OF_COINS:
			flow_s = "out_of_coins";
			break;
		default:
			flow_s = string.Empty;
			break;
		}

		DataPersister.instance.SaveData(false,true);

		if( Tango.instance._friends != null ) {
			foreach( TangoFriend friend in Tango.instance._friends ){
				if( Tango.instance.SendFreeGift( friend.id, msg, _type )){
				}

				CDServer.instance.UploadUserEvent( new TrackingEvent( TrackingEventCategory.channel ){sub1=TrackingEventSub1.tango, sub2=TrackingEventSub2.gift, sub3 = _type, sub4 = flow_s, sub6 = "send", cnt=1, target_snId=friend.id} );
				yield return new WaitForSeconds(0.5f);
			}
		}
	}

	//------------------------------------------------------------------------------------------

	public static void askForHelp( TangoFriend friend ){
		// Stamps the help request time before sending, so the cooldown starts even when AskForHelp
		// returns false.
		UpdateHelpRequestTime();
		if( Tango.instance.AskForHelp( friend.id ) ){
		}

		CDServer.instance.UploadUserEvent( new TrackingEvent( TrackingEventCategory.channel ){sub1=TrackingEventSub1.tango, sub2=TrackingEventSub2.ask_for_help, cnt=1, target_snId=friend.id} );
	}
	
	public static void askForHelp(){
		// Stamped once for the whole batch, before any message goes out.
		UpdateHelpRequestTime();
		MainUi.instance.StartCoroutine( AskForHelpFromAllFriends() );
	}
	
	static IEnumerator AskForHelpFromAllFriends(){
		if( Tango.instance._friends != null ) {
			foreach( TangoFriend friend in Tango.instance._friends ){
				if( Tango.instance.AskForHelp( friend.id ) ){
				}

				CDServer.instance.UploadUserEvent( new TrackingEvent( TrackingEventCategory.channel ){sub1=TrackingEventSub1.tango, sub2=TrackingEventSub2.ask_for_help, cnt=1, target_snId=friend.id} );
				yield return new WaitForSeconds(0.5f);
			}
		}
	}

	//------------------------------------------------------------------------------------------

	public static void askToPlayWithMe( TangoFriend friend ){
		// Shares the help request timestamp, so inviting a friend to play also restarts
		// CanAskForHelp's cooldown.
		UpdateHelpRequestTime();
		if( Tango.instance.AskToPlayWithMe( friend.id ) ){
		}

		CDServer.instance.UploadUserEvent( new TrackingEvent( TrackingEventCategory.channel ){sub1=TrackingEventSub1.tango, sub2=TrackingEventSub2.ask_to_play_with_me, cnt=1, target_snId=friend.id} );
	}
	
	public static void askToPlayWithMe(){
		UpdateHelpRequestTime();
		MainUi.instance.StartCoroutine( AskToPlayWithMeAllFriends() );
	}
	
	static IEnumerator AskToPlayWithMeAllFriends(){

		if( Tango.instance._friends != null ) {
			foreach( TangoFriend friend in Tango.instance._friends ){
				if( Tango.instance.AskToPlayWithMe( friend.id ) ){
				}

				CDServer.instance.UploadUserEvent( new TrackingEvent( TrackingEventCategory.channel ){sub1=TrackingEventSub1.tango, sub2=TrackingEventSub2.ask_to_play_with_me, cnt=1, target_snId=friend.id} );
				yield return new WaitForSeconds(0.5f);
			}
		}
	}

	//---------------------------------------------------------------------------------------------------------

	public static bool openGames () {

		// True as soon as any challenge is waiting on the player; a null list counts as none.
		if( CDServer.instance._challenges != null ) {
			
			foreach (Challenge ch in CDServer.instance._challenges) {
				
				if (ch.State == ChallengeState.yourTurn) {
				
					return true;
				}
				
			}

		}

		return false;
	}

	public static bool tauntsOrRewards () {
		
		if( CDServer.instance._challenges != null ) {			

			foreach (Challenge ch in CDServer.instance._challenges) {
				
				// Counts a challenge where the opponent is up and ChallengeHelper allows a taunt,
				// or a finished challenge that has a prize.
				if ((ch.State == ChallengeState.theirTurn && ChallengeHelper.CanTaunt(ch)) 
					|| (ch.State == ChallengeState.finished && ch.HasPrize())) {
					
					return true;
				}
				
			}

		}
		return false;
	}

	//---------------------------------------------------------------------------------------------------------

	// returns true if last request was over 4 hours ago
	public static bool CanAskForHelp(){

		// Measured in local time against the saved stamp. A request at 09:00 gives 3.5 hours at
		// 12:30 and false, and 5 hours at 14:00 and true.
		TimeSpan timeSpan = DateTime.Now.Subtract(DataPersister.instance._data.timeOfLastHelpRequest );
		ConsoleLog.instance.AddMessage (timeSpan.TotalHours + " hours since last help request", false);

		return (timeSpan.TotalHours >= HOURS_TO_HELP);
	}

	public static DateTime LastHelpRequest (){
		return DataPersister.instance._data.timeOfLastHelpRequest;
	}
	
	public static void UpdateHelpRequestTime(){

		DataPersister.instance._data.timeOfLastHelpRequest = DateTime.Now;
		DataPersister.instance.SaveData(false,true);

	}

	//-----

	public static bool CanAskForCoins(){
		// Same rule as CanAskForHelp, with its own stamp that UpdateCoinRequestTime sets.
		TimeSpan timeSpan = DateTime.Now.Subtract(DataPersister.instance._data.timeOfLastCoinRequest );
		ConsoleLog.instance.AddMessage (timeSpan.TotalHours + " hours since last coin request", false);
		return (timeSpan.TotalHours >= HOURS_TO_COINS);
	}
	
	public static DateTime LastCoinRequest (){
		return DataPersister.instance._data.timeOfLastCoinRequest;
	}
	
	public static void UpdateCoinRequestTime(){
		DataPersister.instance._data.timeOfLastCoinRequest = DateTime.Now;
		DataPersister.instance.SaveData(false,true);
	}

}
