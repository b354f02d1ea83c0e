/*
 * Slides in a panel where a Tango player asks friends for help with a lost prize, shown as a
 * spinning copy. Show creates the display prize under _prizeAnchor, sets the caption and buttons
 * from the Tango state and tweens the panel to the middle. The friend rows are built directly, or
 * once friends finish loading. A valid request calls askForHelp for each checked real friend, sets
 * _addPrize and hides after two seconds. disable runs when the hide tween ends: it removes the
 * display prize and, if _addPrize is set, creates the prize again through PrizeCollectionManager
 * with both flags true.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class CDSaveThePrizeSlideout : MonoBehaviour {

	public const string UNCONNECTED_TEXT = "Connect to Tango so your friends\ncan help you save this prize!";
	public const string CONNECTED_TEXT = "Your friends can help\nyou save this prize!";
	public const float CONNECTED_HEIGHT = 515;
	public const float UNCONNECTED_HEIGHT = 290;

	public tk2dTextMesh _caption;
    
    public tk2dCameraAnchor _handle;
    public Vector2 _anchorOffscreen_right;
    public Vector2 _anchorMiddle;
    public Vector2 _anchorOffscreen_left;

	public ButtonFeedback _buttonFeedback;
	public GameObject _connectButton;
	public GameObject _askForHelpButton;
	
	public bool _isShowing = false;

	private Prize _rotatingPrize = null;
	public Transform _prizeAnchor;
	private bool _addPrize = false;

	public static CDSaveThePrizeSlideout _instance;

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
		_instance = this;
		// At this point _addPrize is false and _rotatingPrize is null, so disable only parks and
		// deactivates the panel.
		disable();
	}

	#region prize events

	public void LinkToLosingPrize(){
	
	}
	public void OnPrizeLost(){
	
	}
	
	#endregion

	#region tango

	public void ConnectToTangoClicked()
	{
		// CheckTangoStatus removes itself when it fires, so each click yields one status check; a
		// second click before it fires adds a second subscription.
		Tango.instance._onAuthenticated += CheckTangoStatus;
		Tango.instance.Authenticate(true);
	}
	public void CheckTangoStatus()
	{
		Tango.instance._onAuthenticated -= CheckTangoStatus;
		if (Tango.instance._authenticated)
		{
			FCNotification.ShowNotification("Successfully connected to Tango. Now you can play with your friends!", 5f, 0.1f);
			// Data is saved only after a successful connection; a failed one just refreshes the
			// buttons.
			DataPersister.instance.SaveData(false, true);
		}
		
		UpdateButtonsBasedOnTango();
	}
	/// <summary>
	/// Dereferences _rotatingPrize, so it needs a prize already created by Show; the spinning prize
	/// is visible only while connected.
	/// </summary>
	public void UpdateButtonsBasedOnTango()
	{
		if (Tango.instance._authenticated)
		{
			_caption.text = CONNECTED_TEXT;
			_caption.Commit();
			
			_connectButton.SetActive(false);
			_askForHelpButton.SetActive(true);
			
			
			_rotatingPrize.gameObject.SetActive(true);
		}
		else
		{
			_caption.text = UNCONNECTED_TEXT;
			_caption.Commit();
			
			_connectButton.SetActive(true);
			_askForHelpButton.SetActive(false);

			_rotatingPrize.gameObject.SetActive(false);
		}
	}

	#endregion
	
	#region buttons

	/// <summary>
	/// Same rule as the level-up bonus: with fewer than 5 friends all friends must be checked,
	/// otherwise at least 5. Unlike the level-up popup, a refused request leaves the slideout open.
	/// </summary>
	public void SaveThePrizeClicked()
	{
		if(Tango.instance._authenticated)
		{
			int n = 0;
			// The thresholds below compare this count against the full friend count, so with 4
			// friends all 4 must be ticked, and with 9 friends any 5 will do.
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
					AskSelectedFriendsForHelpAndGetPrize();
				}
				else
				{
					MainUi.instance.ShowGenericWindow("You must select all of your\nfriends to get the prize back!");
				}
			}
			else if(n >= 5)
			{
				AskSelectedFriendsForHelpAndGetPrize();
			}
			else
			{
				MainUi.instance.ShowGenericWindow("You must select at least\n5 of your friends to\nget the prize back!");
			}
		}
		else
		{
			MainUi.instance.ShowConnectToTango();
		}
	}
	
	private void AskSelectedFriendsForHelpAndGetPrize()
	{
		// _shared is reset in Show, so only the first valid request in a showing sends requests
		// and flags the prize.
		if(_shared == false)
		{
			_shared = true;
			foreach(FriendCheckboxListItem f in _friendItemList)
			{
				if(f._isChecked && f._isReal)
				{
					TangoHelper.askForHelp(f._friend);
				}
			}
			
			_buttonFeedback.Show("Help Requested");
			// Marks the prize to be re-created when disable runs at the end of the delayed hide.
			_addPrize = true;
			Hide(2);
		}
	}
	public void DismissClicked()
	{
		// Hides at once. The Kill in Hide drops a pending delayed hide, but _addPrize stays set,
		// so dismissing after a help request still re-creates the prize.
		Hide();
	}

	#endregion

	#region show/hide

	private bool _shared = false;
	public void Show(Prize prize)
	{
		_shared = false;
		
		if (Tango.instance._authenticated)
		{
			OnDataLoaded();
		}
		else
		{
			_bg.dimensions = new Vector2(_bg.dimensions.x, UNCONNECTED_HEIGHT);
			_hideWhenUnconnected.SetActive(false);
			Tango.instance._onFriendsLoaded -= OnDataLoaded;
			Tango.instance._onFriendsLoaded += OnDataLoaded;
		}

		// A new showing starts with no prize return pending.
		_addPrize = false;
		gameObject.SetActive(true);
		// An earlier display prize that is still referenced is removed before the new one is made.
		if (_rotatingPrize != null)
		{
			PrizeCollectionManager.instance.RemovePrizeFromUI(_rotatingPrize);
		}
		// Creates the display copy with both flags false, then fixes it under the anchor at triple
		// scale with reset rotation, on the panel's layer.
		_rotatingPrize = PrizeCollectionManager.instance.Create(prize._set._prizeId, prize._id, false, false);
		_rotatingPrize.transform.parent = _prizeAnchor;
		_rotatingPrize.transform.localPosition = Vector3.zero;
		_rotatingPrize.transform.rotation = Quaternion.identity;
		_rotatingPrize.transform.localScale = new Vector3(3, 3, 3);
		_rotatingPrize.gameObject.layer = gameObject.layer;
		
		// Runs after the prize exists, because UpdateButtonsBasedOnTango switches that prize on or
		// off.
		UpdateButtonsBasedOnTango();
		
		
		HOTween.To(_handle, 0.3f, new TweenParms().Prop("AnchorOffsetPixels", _anchorMiddle).OnUpdate(_handle.ForceUpdateTransform).Ease(EaseType.EaseOutCubic));
	}

	void Update()
	{
		// Spins the display prize at 180 degrees per second; relies on Show having set
		// _rotatingPrize.
		_rotatingPrize.transform.Rotate(Vector3.up, Time.deltaTime * 180);
	}

	public void Hide(float delay = 0)
	{
		Tango.instance._onFriendsLoaded -= OnDataLoaded;
		// Drops a hide still waiting (the delayed one after a help request), so disable runs once.
		HOTween.Kill(_handle);
		HOTween.To(_handle, 0.3f, new TweenParms().Prop("AnchorOffsetPixels", _anchorOffscreen_left).OnUpdate(_handle.ForceUpdateTransform).Ease(EaseType.EaseInCubic).Delay(delay).OnComplete(disable));
	}
	public void disable()
	{
		// _rotatingPrize is not cleared here, so its ids are still available for the re-create
		// below.
		if (_rotatingPrize != null)
		{
			PrizeCollectionManager.instance.RemovePrizeFromUI(_rotatingPrize);
		}
		if (_addPrize)
		{
			// Re-creates the prize from the display copy's set id and item id, with both flags
			// true.
			PrizeCollectionManager.instance.Create(_rotatingPrize._set._prizeId, _rotatingPrize._id, true, true);
		}
		_handle.AnchorOffsetPixels = _anchorOffscreen_right;
		_handle.ForceUpdateTransform();
		gameObject.SetActive(false);
	}

	#endregion

	#region ini

	void Awake()
	{
		_instance = this;
	}

	#endregion
	
	
	/// <summary>
	/// Rebuilds the rows in the same way as the level-up popup: old rows are cleared, one checked
	/// row is added per friend, placeholders pad the list to three rows, and the list starts fully
	/// checked.
	/// </summary>
	protected virtual void OnDataLoaded()
	{
		_bg.dimensions = new Vector2(_bg.dimensions.x, CONNECTED_HEIGHT);
		_hideWhenUnconnected.SetActive(true);

		//clear all children
		for(int i = _contentParent.childCount - 1; i >= 0; i--)
		{
			Destroy(_contentParent.GetChild(i).gameObject);
		}

		//now add this new children
		float posY = 0f;
		List<TangoFriend> frl = Tango.instance._friends;

		if(frl == null)
		{
			return;
		}

		int n = frl.Count;
		FriendCheckboxListItem fr;

		_friendItemList = new List<FriendCheckboxListItem>(n);
		int minRows = 3;
		for(int i = 0; i < n; i++)
		{
			fr = GameObject.Instantiate(_friendCheckboxListItem) as FriendCheckboxListItem;
			fr.SetCheck(true);
			fr.SetData(frl[i]);
			fr.transform.parent = _contentParent;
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
		
		Debug.Log(_scrollArea.VisibleAreaLength + " " + posY);
		// For example, if the rows and their spacing total 180 units and the visible area is 300,
		// the content length becomes 300 and the scrollbar hides.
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
		
		_allChecked = true;
		_allCheckedSprite.SetActive(_allChecked);
	}
	
	public void ToggleAllChecks()
	{
		// Placeholder rows are toggled too, though they never count toward the request thresholds.
		_allChecked = !_allChecked;
		_allCheckedSprite.SetActive(_allChecked);

		for(int i=0; i < _friendItemList.Count; i++)
		{
			_friendItemList[i].SetCheck(_allChecked);
		}
	}
}
