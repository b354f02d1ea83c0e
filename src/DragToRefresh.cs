/*
 * Sets a pull-to-refresh header between its idle label with the spinner hidden and a loading state
 * with the spinner shown. The loading text is the caller's text, or "Refreshing..." when none is
 * given.
 */
using UnityEngine;

public class DragToRefresh : MonoBehaviour {
	
	public tk2dTextMesh _text;
	public tk2dSlicedSprite _bg;
	public FCLoadingIndicatorCircle _spinner;
	
	void Awake(){
		
	}
	
	public void Setup(){
		_spinner.Setup();
	}
	
	public void SetLoading(bool status, string txt = null)
	{
		if(status)
		{
			if(txt == null)
			{
				_text.text = "Refreshing...";
			}
			else
			{
				_text.text = txt;
			}
			_text.Commit();
			_spinner.gameObject.SetActive(true);
		}
		else
		{
			_text.text = "Pull Down To Refresh";
			_text.Commit();
			_spinner.gameObject.SetActive(false);
		}
	}
}
