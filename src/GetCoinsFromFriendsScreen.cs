using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Builds a checkbox list of Tango friends on Awake, padded with placeholder rows to at least
/// three. Each checked real friend is worth one coin, capped at the normal mode's regainable
/// maximum. Get Coins sends a play request to each checked real friend, adds the coins to the
/// current bank once per window instance, records the request time and closes all windows.
/// </summary>
public class GetCoinsFromFriendsScreen : FCWindowBase {

    public tk2dTextMesh _coinAmount;
    float refillAmount;
    public ButtonFeedback _buttonFeedback;
    public tk2dUIScrollableArea _scrollArea;
    public Transform _contentParent;
    public List<FriendCheckboxListItem> _friendItemList;
    public FriendCheckboxListItem _friendCheckboxListItem;
    public FCScrollBar _scrollBar;
    public bool _allChecked;
    public GameObject _allCheckedSprite;
    public bool _shared;

    void Awake()
    {
        _shared = false;
        OnDataLoaded();
    }

    public void ButtonGetCoinsClicked()
    {
        if (!Tango.instance._authenticated)
        {
            return;
        }
        // _shared keeps a second click from paying out again.
        if (_shared)
            return;
        _shared = true;
        for (int i = 0; i < _friendItemList.Count; i++)
        {
            if (_friendItemList[i]._isChecked && _friendItemList[i]._isReal)
            {
                TangoHelper.askToPlayWithMe(_friendItemList[i]._friend);
            }
        }
        // Adds the counted coins through balanceCoinCountUntilBottom on the current game mode's
        // bank.
        MainUi.instance._gameModeCurrent._coinBank.balanceCoinCountUntilBottom((int)refillAmount);
        _buttonFeedback.Show("Coins Aquired!");
        TangoHelper.UpdateCoinRequestTime();
        MainUi.instance.HideAllWindows();
    }

    public void UpdateCoinsPerCheckmarks()
    {
        refillAmount = 0;
        for (int i = 0; i < _friendItemList.Count; i++)
        {
            if (_friendItemList[i]._isChecked && _friendItemList[i]._isReal)
            {
                refillAmount += 1;
            }
        }
        // Example: 7 checked real friends with a maximum of 5 gives 5.
        refillAmount = Mathf.Min(refillAmount, GameModeNormal.GetMaxRegainableCoinCount());
        _coinAmount.text = refillAmount.ToString();
        _coinAmount.Commit();
    }


    public void ButtonBackClicked()
    {
        MainUi.instance.HideWindow(this);
    }

    protected virtual void OnDataLoaded()
    {
        // delete all current items in scroll area
        for (int i = _contentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(_contentParent.GetChild(i).gameObject);
        }

        float totalHeight = 0.0f;

        List<TangoFriend> friends = Tango.instance._friends;

        if (friends == null)
        {
            return;
        }

        _friendItemList = new List<FriendCheckboxListItem>(friends.Count);

        for (int i = 0; i != friends.Count; i++)
        {
            FriendCheckboxListItem newItem = Instantiate(_friendCheckboxListItem) as FriendCheckboxListItem;
            // SetCheck runs before the callback is attached, so the count is computed once at the
            // end rather than per row.
            newItem.SetCheck(true);
            newItem.SetData(friends[i]);
            newItem.transform.parent = _contentParent;
            newItem.transform.localPosition = new Vector3(0, -totalHeight, 0);
            newItem.transform.localScale = new Vector3(1, 1, 1);
            // Rows stack downward, each spaced by its background height plus 4 units.
            totalHeight += newItem._bg.dimensions.y + 4;
            _friendItemList.Add(newItem);

            // Placeholder rows below are not hooked up; they would never count, since _isReal is
            // false.
            newItem._checkToggleCallback += UpdateCoinsPerCheckmarks;
        }
        // add n more "fake" friends to make the list a minimum of 3 items
        int n = 3 - friends.Count;
        // With three or more friends, n is zero or negative and no placeholders are added.
        for (int j = 0; j < n; j++)
        {
            FriendCheckboxListItem newItem = Instantiate(_friendCheckboxListItem) as FriendCheckboxListItem;
            newItem.SetCheck(true);
            newItem.SetData("Get Friend", false);

            newItem.transform.parent = _contentParent;
            newItem.transform.localPosition = new Vector3(0, -totalHeight, 0);
            newItem.transform.localScale = new Vector3(1, 1, 1);
            totalHeight += newItem._bg.dimensions.y + 4;
            _friendItemList.Add(newItem);
        }

        // decide how to set up the scroll bar
        if (_scrollArea.VisibleAreaLength > totalHeight)
        {
            totalHeight = _scrollArea.VisibleAreaLength;
            _scrollBar.Hide();
        }
        else
        {
            _scrollBar.Show();
        }

        _scrollBar.setHeight(200);
        _scrollArea.ContentLength = totalHeight;
        _scrollBar.UpdateSize();
        _scrollBar.gameObject.SetActive(false);
        _allChecked = true;
        _allCheckedSprite.SetActive(_allChecked);
        UpdateCoinsPerCheckmarks();
    }

    /// <summary>
    /// Each SetCheck fires the row callback, so the coin total is recounted for every row.
    /// </summary>
    public void ToggleAllChecks()
    {
        _allChecked = !_allChecked;
        _allCheckedSprite.SetActive(_allChecked);
        for (int i = 0; i < _friendItemList.Count; i++)
        {
            _friendItemList[i].SetCheck(_allChecked);
        }
    }

    void OnDestroy()
    {
        for (int i = 0; i < _friendItemList.Count; i++)
        {
            _friendItemList[i]._checkToggleCallback -= UpdateCoinsPerCheckmarks;
        }

    }
    /// <summary>
    /// Removing a delegate that is not attached does nothing, so detaching in both OnDisable and
    /// OnDestroy does no harm.
    /// </summary>
    void OnDisable()
    {
        for (int i = 0; i < _friendItemList.Count; i++)
        {
            _friendItemList[i]._checkToggleCallback -= UpdateCoinsPerCheckmarks;
        }
    }
}
