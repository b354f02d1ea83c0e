/*
 * Builds a scrolling list with one row per friend, where each row has a challenge button. Awake
 * subscribes to the friend-loaded event. When friends arrive, the screen forces a refresh of the
 * challenge list and waits on it. LoadCustomData then creates and stacks the rows. SetItemStates
 * turns each row's button on or off using the challenge lists cached by ChallengeScreen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class FriendSelectorScreen : FCScrollableRefreshableWindow
{
	public FriendSelectorScreenItem _friendSelectorScreenItem;
	private List<FriendSelectorScreenItem> _friendItemList;
	public static FriendSelectorScreen instance;
	protected override void Awake()
	{
		base.Awake();
		FriendSelectorScreen.instance = this;
		ConsoleLog.instance.AddMessage("opened friend selector screen", false);
		// This subscription is added on each Awake and is never removed in this class.
		Tango.instance._onFriendsLoaded += this.FriendsLoaded;
	}
	public void ForceUpdate()
	{
	}
	public void FriendsLoaded()
	{
		CDServer.instance.ForceChallengeListUpdate();
		// Removing the handler before adding it keeps OnDataLoaded from being subscribed twice
		// when friends load more than once.
		CDServer.instance._onChallengeListUpdated -= this.OnDataLoaded;
		CDServer.instance._onChallengeListUpdated += this.OnDataLoaded;
	}
	protected override int GetCustomDataNumItems()
	{
		List<TangoFriend> friends = Tango.instance._friends;
		if (friends == null)
		{
			return 0;
		}
		return friends.Count;
	}
	/// <summary>
	/// Refreshing runs only through authentication. The friend list comes back later through
	/// FriendsLoaded.
	/// </summary>
	protected override void GetData(bool forceRefresh)
	{
		Tango.instance.Authenticate(true);
	}
	protected override void UnRegisterGetDataCallbacks()
	{
	}
	protected override void RegisterGetDataCallbacks()
	{
	}
	/// <summary>
	/// Each row is placed at the running height and then adds its background height plus a 4-unit
	/// gap. Example: starting at 0 with 100-unit rows, the first row sits at y 0, the second at y
	/// -104, and the method returns 208. With no friends list it returns 0 and creates no rows.
	/// </summary>
	protected override float LoadCustomData(float contentSize)
	{
		List<TangoFriend> friends = Tango.instance._friends;
		if (friends == null)
		{
			return 0f;
		}
		this._friendItemList = new List<FriendSelectorScreenItem>(friends.Count);
		this._numItems = friends.Count;
		for (int i = 0; i < this._numItems; i++)
		{
			FriendSelectorScreenItem friendSelectorScreenItem = UnityEngine.Object.Instantiate(this._friendSelectorScreenItem) as FriendSelectorScreenItem;
			friendSelectorScreenItem.SetData(friends[i]);
			friendSelectorScreenItem.transform.parent = this._contentParent;
			friendSelectorScreenItem.transform.localPosition = new Vector3(0f, -contentSize, 0f);
			friendSelectorScreenItem.transform.localScale = new Vector3(1f, 1f, 1f);
			contentSize += friendSelectorScreenItem._bg.dimensions.y + 4f;
			this._friendItemList.Add(friendSelectorScreenItem);
		}
		this.SetItemStates();
		return contentSize;
	}
	public void SetItemStates()
	{
		if (this._friendItemList == null)
		{
			return;
		}
		// If ChallengeScreen does not exist, this flag stays false and every button is disabled.
		bool challengeDataLoaded = false;
		List<Challenge> yourTurnList = null;
		List<Challenge> theirTurnList = null;
		if (ChallengeScreen.instance != null)
		{
			yourTurnList = ChallengeScreen.instance._cachedListYourTurn;
			theirTurnList = ChallengeScreen.instance._cachedListTheirTurn;
			challengeDataLoaded = ChallengeScreen.instance._challengeDataLoaded;
		}
		foreach (FriendSelectorScreenItem item in this._friendItemList)
		{
			if (challengeDataLoaded)
			{
				item.SetButtonEnabled(true);
				// A friend who already has a challenge waiting on their turn cannot be challenged
				// again, so their button goes grey.
				if (theirTurnList != null)
				{
					for (int i = 0; i < theirTurnList.Count; i++)
					{
						if (theirTurnList[i].otherSnId == item._friend.id)
						{
							item.SetButtonEnabled(false);
							break;
						}
					}
				}
			}
			else
			{
				item.SetButtonEnabled(false);
			}
		}
	}
	public void ButtonBackClicked()
	{
		MainUi.instance.HideWindow(this, false, false, false);
		MainUi.instance.ShowChallengeIfOpenChallenges();
		// Stops profile picture downloads that the rows may have started.
		CDServer.instance.StopLoadingPics();
	}
}
