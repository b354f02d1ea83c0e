using UnityEngine;
using System;


/// <summary>
/// One checkbox row in the friend list, holding either a real Tango friend or a placeholder flagged
/// by _isReal. Any check change updates the tick graphic and calls _checkToggleCallback, which the
/// coin screen uses to recount.
/// </summary>
public class FriendCheckboxListItem : MonoBehaviour
{
    public tk2dTextMesh _name;
    public tk2dSlicedSprite _bg;
    public tk2dSpriteFromTexture _profilePic;
    public TangoFriend _friend;
    public tk2dSlicedSprite _checkGraphic;
    public bool _isChecked;
    public bool _isReal;

    public Action _checkToggleCallback;

    void Start()
    {

    }

    void Update()
    {

    }

    public void SetCheck(bool newCheck)
    {
        _isChecked = newCheck;
        UpdateCheckGraphic();
    }

    public void ToggleCheck()
    {
        _isChecked = !_isChecked;
        UpdateCheckGraphic();
    }

    /// <summary>
    /// The callback fires on every call, including SetCheck with the value already set.
    /// </summary>
    public void UpdateCheckGraphic()
    {
        if (_isChecked)
        {
            _checkGraphic.gameObject.SetActive(true);
        }
        else
        {
            _checkGraphic.gameObject.SetActive(false);
        }
        if (_checkToggleCallback != null)
        {
            _checkToggleCallback();
        }
    }


    public void SetData(TangoFriend friend)
    {
        // Full name is used when name, space and last name fit in 10 characters, e.g. "Ann Lee"
        // (7); otherwise "Jonathan Smith" becomes "Jonathan S".
        if (friend.name.Length + friend.lastName.Length + 1 <= 10)
        {
            _name.text = friend.name + " " + friend.lastName;
        }
        else if (string.IsNullOrEmpty(friend.lastName))
        {
            _name.text = friend.name;
        }
        else
        {
            _name.text = friend.name + " " + friend.lastName[0];
        }

        _name.Commit();

        _friend = friend;
        _isReal = true;
        CDServer.instance.LoadProfilePic(friend.photoUrl, _profilePic, null, 57, 57);
    }

    public void SetData(string friendName, bool isReal)
    {
        _name.text = friendName;
        _name.Commit();
        _isReal = isReal;
        // Placeholder rows have no photo, so an empty URL is passed.
        CDServer.instance.LoadProfilePic(string.Empty, _profilePic, null, 57, 57);
    }
}
