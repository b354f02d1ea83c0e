/*
 * A single friend row that shows the friend's name, a challenge button and a profile picture
 * loaded on demand. SetData saves the placeholder sprite so the code can later tell a real picture
 * from the placeholder and put the placeholder back. Unity's visibility callbacks start short
 * coroutines. These load the picture about 2 seconds after the row appears and unload it after the
 * row leaves the view. Clicks only start a challenge while the button is enabled.
 */
using System.Collections;
using UnityEngine;
public class FriendSelectorScreenItem : MonoBehaviour
{
	public tk2dTextMesh _name;
	public tk2dSlicedSprite _bg;
	public tk2dSpriteFromTexture _profilePic;
	public TangoFriend _friend;
	public tk2dSlicedSprite _buttonGraphic;
	private bool _buttonEnabled;
	private tk2dSpriteCollectionData _initialProfileCollection;
	private int _initialProfileID;
	private bool _visible;
	public void ButtonChallengeClicked()
	{
		if (this._buttonEnabled)
		{
			MainUi.instance.FadeToBlackThenStartChallenge(this._friend);
		}
	}
	public void SetButtonEnabled(bool enabled)
	{
		if (enabled)
		{
			this._buttonGraphic.SetSprite("button_green");
		}
		else
		{
			this._buttonGraphic.SetSprite("button_grey");
		}
		this._buttonEnabled = enabled;
	}
	public void SetData(TangoFriend friend)
	{
		// The sprite is saved before any picture loads, so IsPlaceholderProfilePic and
		// UnloadProfilePic compare against the original placeholder.
		this._initialProfileCollection = this._profilePic.GetComponent<tk2dSprite>().Collection;
		this._initialProfileID = this._profilePic.GetComponent<tk2dSprite>().spriteId;
		// The name is shortened to fit 10 characters, counting the space. "Al Smith" (2+5+1=8) is
		// shown in full. "Alexander Smith" (9+5+1=15) becomes "Alexander S". A long first name
		// with no last name is shown alone.
		if (friend.name.Length + friend.lastName.Length + 1 <= 10)
		{
			this._name.text = friend.name + " " + friend.lastName;
		}
		else if (string.IsNullOrEmpty(friend.lastName))
		{
			this._name.text = friend.name;
		}
		else
		{
			this._name.text = friend.name + " " + friend.lastName[0];
		}
		this._name.Commit();
		this._friend = friend;
	}
	public IEnumerator LoadAndUnload()
	{
		// Loads the picture, then unloads it, every 4 seconds, and keeps going until the coroutine
		// is stopped.
		while (true)
		{
			CDServer.instance.LoadProfilePic(this._friend.photoUrl, this._profilePic, null, 57f, 57f);
			yield return new WaitForSeconds(4f);
			this.UnloadProfilePic();
			yield return new WaitForSeconds(4f);
		}
	}
	public void UnloadProfilePic()
	{
		this._profilePic.GetComponent<tk2dSprite>().SetSprite(this._initialProfileCollection, this._initialProfileID);
		CDServer.instance.UnloadProfilePic(this._friend.photoUrl);
	}
	public bool IsPlaceholderProfilePic()
	{
		return this._profilePic.GetComponent<tk2dSprite>().spriteId == this._initialProfileID && this._profilePic.GetComponent<tk2dSprite>().Collection == this._initialProfileCollection;
	}
	public IEnumerator LazyLoadIfVisible()
	{
		yield return new WaitForSeconds(2f);
		// The 2-second delay skips loading for rows that scroll past quickly. It also avoids
		// loading a picture that is already in place.
		if (this._visible && this.IsPlaceholderProfilePic())
		{
			CDServer.instance.LoadProfilePic(this._friend.photoUrl, this._profilePic, null, 57f, 57f);
		}
		yield break;
	}
	public IEnumerator Unload()
	{
		yield return new WaitForSeconds(2f);
		if (!this._visible)
		{
			int countOut = 5;
			// The loop checks up to 5 times, one second apart, and stops at the first unload or
			// when the row becomes visible again.
			while (countOut > 0 && !this._visible)
			{
				countOut--;
				if (!this.IsPlaceholderProfilePic())
				{
					this.UnloadProfilePic();
					countOut = 0;
				}
				// A picture still loading is checked again a second later.
				yield return new WaitForSeconds(1f);
			}
		}
		yield break;
	}
	private void OnBecameVisible()
	{
		this._visible = true;
		base.StartCoroutine(this.LazyLoadIfVisible());
	}
	private void OnBecameInvisible()
	{
		this._visible = false;
		// Unity cannot start a coroutine on an inactive object, so an inactive row unloads its
		// picture right away.
		if (base.gameObject.activeInHierarchy)
		{
			base.StartCoroutine(this.Unload());
		}
		else if (!this.IsPlaceholderProfilePic())
		{
			this.UnloadProfilePic();
		}
	}
}
