/*
 * Window that shows the gem amount for the next video and whether more videos are available. It
 * keeps one live instance: a later copy marks itself to hide, asks MainUi to hide it, and skips
 * its Start setup. The close paths clear instance only when it points to this window.
 */
using UnityEngine;

public class FCEarnedGemsFromVideo : FCWindowBase 
{
	public tk2dTextMesh _earnedAmount;

	
	public GameObject _videosAvailable;
	public GameObject _videosNotAvailable;
	
	public bool _videoAvailable = false;

	public static FCEarnedGemsFromVideo instance 
	{
		get;
		private set;
	}
	
	void Awake()
	{
		// Hidden windows of this type are destroyed rather than kept.
		_destroyAfterHide = true;
		if(instance == null)
		{
			instance = this;
		}
		else
		{
			// A duplicate hides itself straight away; _willHide makes Start return before touching
			// the availability objects.
			_willHide = true;
			MainUi.instance.HideWindow(this, true, true, true);
		}
		

		if(_earnedAmount != null)
		{
			_earnedAmount.text = AdColonyHelper._nextGemAmount.ToString();
			_earnedAmount.Commit();
		}
	}
	
	void Start()
	{
		if(_willHide)
		{
			ConsoleLog.instance.AddMessage("FCEarnedGemsFromVideo Start(): willhide is true, not doing anything");
			return;
		}
		
		if(_videosAvailable != null)
		{
			// Shows exactly one of the two groups, chosen by _videoAvailable.
			_videosAvailable.SetActive(_videoAvailable);
			_videosNotAvailable.SetActive(!_videoAvailable);
		}
	}
	
	
	private void ButtonWatchAnotherClicked()
	{
		CloseThis();
		// Tries the V4VC video first and plays the plain video only when that call returns false.
		if (!AdColonyHelper.PlayV4VCVideo(AdColonyHelper.V4VC_ID)){
			AdColonyHelper.PlayAVideo(AdColonyHelper.VIDEO_ID);
		}
	}
	
	private bool _willHide = false;
	
	private void ButtonBackClick()
	{
		_willHide = true;
		// Unlike CloseThis, this passes false for all three hide flags.
		MainUi.instance.HideWindow(this, false, false, false);
		if (instance == this)
		{
			instance = null;
		}
	}

	public void CloseThis()
	{
		_willHide = true;
		MainUi.instance.HideWindow(this, true, true, true);
		if (instance == this)
		{
			instance = null;
		}
	}
}
