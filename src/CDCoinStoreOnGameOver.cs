/*
 * A window that registers itself as the static instance and hides on back.
 */
using UnityEngine;

public class CDCoinStoreOnGameOver : FCWindowBase
{
	public static CDCoinStoreOnGameOver instance;

	void Awake()
	{
		instance = this;
	}

    void ButtonBackClicked()
    {
        MainUi.instance.HideWindow(this);
    }
}
