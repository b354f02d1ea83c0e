/*
 * Slides a level-up popup onto the screen when the XP manager reports a level change. It fills the
 * popup with a checkbox row per Tango friend. On a valid share it sends each checked real friend a
 * coin gift, flies a gem into the gem counter and uploads a gain event. Show builds the rows at
 * once when Tango is authenticated; otherwise it shrinks the background and waits for the
 * friends-loaded event to call OnDataLoaded. Hide tweens the handle off to the left, then disable
 * parks it off to the right and deactivates the object, so each Show enters from the right.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class CDLevelUpPopup : MonoBehaviour {

	public const float CONNECTED_HEIGHT = 515;
	public const float UNCONNECTED_HEIGHT = 290;

	public tk2dTextMesh _caption;
    
    public tk2dCameraAnchor _handle;
    public Vector2 _anchorOffscreen_right;
    public Vector2 _anchorMiddle;
    public Vector2 _anchorOffscreen_left;

	public ButtonFeedback _buttonFeedback;
	public GameObject _gem;

	public bool _isShowing = false;

	public static CDLevelUpPopup instance;

	public tk2dSlicedSprite _bg;
	public tk2dUIScrollableArea _scrollArea;
	public Transform _contentParent;
	public List<FriendCheckboxListItem> _friendItemList;
	public FriendCheckboxListItem _friendCheckboxListItem;
	public FCScrollBar _scrollBar;
	public bool _allChecked;
	public GameObject _allCheckedSprite;
	public GameObject _hideWhenUnconnected;

	void Start(){
		instance = this;
		// Starts hidden and parked at the right-hand offscreen anchor, ready for the first Show.
		disable();
	}
	public void LinkToExperience(){
		// Each call adds another subscription, so linking twice makes one level change call Show
		// twice; pair each call with UnlinkToExperience.
		MainUi.instance._gameModeNormal._xpManager._onLevelChanged += OnLevelUp;
	}
	public void UnlinkToExperience(){
		MainUi.instance._gameModeNormal._xpManager._onLevelChanged -= OnLevelUp;
	}
	public void FlushTrackingData(){
        
    }
	/// <summary>
	/// The level count is ignored: every level change opens the popup.
	/// </summary>
	public void OnLevelUp(int cnt){
		Show();
	}

	/// <summary>
	/// Rebuilds the friend rows from scratch on every run, restores the connected height and leaves
	/// every row and the select-all sprite checked.
	/// </summary>
	protected virtual void OnDataLoaded(){

		_bg.dimensions = new Vector2(_bg.dimensions.x, CONNECTED_HEIGHT);
		_hideWhenUnconnected.SetActive(true);

		//clear all children
		for(int i = _contentParent.childCount - 1; i >= 0; i--)
		{
			Destroy(_contentParent.GetChild(i).gameObject);
		}

		//now add this new children
		float posY = 0f;
		// With no friend list yet, the old rows are already destroyed and the method stops here
		// without rebuilding _friendItemList.
		List<TangoFriend> frl = Tango.instance._friends;

		if(frl == null)
		{
			return;
		}

		int n = frl.Count;
		FriendCheckboxListItem fr;

		_friendItemList = new List<FriendCheckboxListItem>(n);
		// The list is padded to at least three rows: with 1 friend nrem is 2, so two placeholder
		// rows follow; with 3 or more friends nrem is zero or negative and the padding loop does
		// not run.
		int minRows = 3;

		for(int i = 0; i < n; i++)
		{
			fr = GameObject.Instantiate(_friendCheckboxListItem) as FriendCheckboxListItem;
			fr.SetCheck(true);
			fr.SetData(frl[i]);
			fr.transform.parent = _contentParent;
			// Rows stack downward: each sits at the running offset, which then grows by that row's
			// height plus 4 units of spacing.
			fr.transform.localPosition = new Vector3(0, -posY, 0);
			fr.transform.localScale = new Vector3(1f, 1f, 1f);
			posY += fr._bg.dimensions.y + 4f;

			_friendItemList.Add(fr);
		}
		
		int nrem = minRows - n;

		for (int i = 0; i < nrem; i++)
		{
			fr = GameObject.Instantiate(_friendCheckboxListItem) as FriendCheckboxListItem;
			fr.SetCheck(true);
			fr.SetData("Get Friend", false);
			fr.transform.parent = _contentParent;
			fr.transform.localPosition = new Vector3(0, -posY, 0);
			fr.transform.localScale = new Vector3(1f, 1f, 1f);
			posY += fr._bg.dimensions.y + 4f;
			
			_friendItemList.Add(fr);
		}
		
		// When all rows fit, the content length is stretched to the visible length so the area
		// cannot scroll, and the scrollbar is hidden.
		if(_scrollArea.VisibleAreaLength > posY)
		{
			posY = _scrollArea.VisibleAreaLength;
			_scrollBar.Hide();
		}
		else
		{
			_scrollBar.Show();
		}
		_scrollBar.setHeight(200f);
		_scrollArea.ContentLength = posY;
		_scrollBar.UpdateSize();
		
		
		_scrollBar.gameObject.SetActive(false);
		
		// Every row was created checked, so the select-all state starts true to match.
		_allChecked = true;
		_allCheckedSprite.SetActive(_allChecked);
	}
	
	public void ToggleAllChecks()
	{
		// The flipped state is applied to every row, placeholders included.
		_allChecked = !_allChecked;
		_allCheckedSprite.SetActive(_allChecked);

		for(int i=0; i<_friendItemList.Count; i++)
		{
			_friendItemList[i].SetCheck(_allChecked);
		}
	}
	
	public void Scrolled()
	{
		ConsoleLog.instance.AddMessage("scrolled");
	}

	/// <summary>
	/// Bonus rule: with fewer than 5 friends every friend must be checked; with 5 or more, at least 5.
	/// Hide(2) runs in all three outcomes, so the popup closes after 2 seconds even when the gem is
	/// refused.
	/// </summary>
	public void ShareClicked()
	{
		if(Tango.instance._authenticated)
		{
			int n = 0;
			// Only rows that are both checked and real are counted. With 3 friends all three must
			// be checked; with 8 friends any 5 are enough.
			foreach(FriendCheckboxListItem f in _friendItemList)
			{
				if(f._isChecked && f._isReal)
				{
					n++;
				}
			}

			if(Tango.instance._friends.Count < 5)
			{
				if(n == Tango.instance._friends.Count)
				{
					GetBonusGemAndShareWithFriends();
				}
				else
				{
					MainUi.instance.ShowGenericWindow("You must select all of your\nfriends to get the bonus gem!");
				}
			}
			else if(n >= 5)
			{
				GetBonusGemAndShareWithFriends();
			}
			else
			{
				MainUi.instance.ShowGenericWindow("You must select at least\n5 of your friends to\nget the bonus gem!");
			}
			
			Hide(2);
		}
		else
		{
			MainUi.instance.ShowConnectToTango();
		}
	}
	/// <summary>
	/// Show resets this and the first grant sets it, so repeated clicks during one showing give at
	/// most one gem and one round of gifts.
	/// </summary>
	private bool _shared = false;
	public void GetBonusGemAndShareWithFriends()
	{
		if(_shared == false)
		{
			_shared = true;
			foreach(FriendCheckboxListItem f in _friendItemList)
			{
				if(f._isChecked && f._isReal)
				{
					// Sends one coin gift per checked real friend, while the player's own reward
					// is the gem.
					TangoHelper.sendGift(f._friend, TangoHelper.GiftType.COINS, TangoHelper.FromFlow.LEVEL_UP);
				}
			}
			
			_buttonFeedback.Show("Shared");
			// Animates one gem from the popup's gem sprite to the main UI gem counter, both
			// positions offset along z, on a coroutine started through CCSceneManager rather than
			// on this object.
			CCSceneManager.StartGlobalCoroutine(CSpritePopups.SpawnCollectedItemCor(1, "gem", _gem.transform.position - Vector3.forward * 2, MainUi.instance._gems.transform.position - Vector3.forward * 10, CDCoinBank.gems));

			// Records a gain of one gem, tagged with the current level as text.
			CDServer.instance.UploadUserEvent(new TrackingEvent(TrackingEventCategory.gain)
             	{sub1 = TrackingEventSub1.gems, 
                    sub2 = TrackingEventSub2.level_up,
                    sub6 = CDTuningManager._xpManager._currentLevel.ToString(),
                    cnt = 1, val = 1});
		}
	}
	public void DismissClicked()
	{
		Hide(0);
	}

	public void Show()
	{
		_shared = false;
		_isShowing = true;
		
		// Unauthenticated players get the short layout until the friends-loaded event rebuilds it
		// with the connected height.
		if (Tango.instance._authenticated)
		{
			OnDataLoaded();
		}
		else
		{
			_bg.dimensions = new Vector2(_bg.dimensions.x, UNCONNECTED_HEIGHT);
			_hideWhenUnconnected.SetActive(false);
			// Removing before adding keeps a single subscription even if Show runs several times
			// before friends load.
			Tango.instance._onFriendsLoaded -= OnDataLoaded;
			Tango.instance._onFriendsLoaded += OnDataLoaded;
		}

		gameObject.SetActive(true);
		
		// Tweens the anchor offset to the middle over 0.3 seconds, forcing the anchor transform to
		// refresh on each step.
		HOTween.To(_handle, 0.3f, new TweenParms().Prop("AnchorOffsetPixels", _anchorMiddle).OnUpdate(_handle.ForceUpdateTransform).Ease(EaseType.EaseOutCubic));
	}
	/// <summary>
	/// With a delay, as in ShareClicked's 2 seconds, the slide-out waits that long; disable runs
	/// when the tween completes.
	/// </summary>
	public void Hide(float delay = 0)
	{
		_isShowing = false;
		
		// Unsubscribing keeps a late friends load from rebuilding a popup that is closing.
		Tango.instance._onFriendsLoaded -= OnDataLoaded;
		HOTween.To(_handle, 0.3f, new TweenParms().Prop("AnchorOffsetPixels", _anchorOffscreen_left).OnUpdate(_handle.ForceUpdateTransform).Ease(EaseType.EaseInCubic).Delay(delay).OnComplete(disable));
	}
	public void disable()
	{
		// Parking at the right-hand anchor, not the left where Hide ended, makes the next Show
		// slide in from the right.
		_handle.AnchorOffsetPixels = _anchorOffscreen_right;
		_handle.ForceUpdateTransform();
		gameObject.SetActive(false);
	}
	#region ini

	void Awake()
	{
		instance = this;
	}

	delegate bool Check();

	#endregion
}
