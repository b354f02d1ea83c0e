/*
 * Keeps a label showing the gem balance with thousands separators, listening for balance changes
 * only while enabled.
 */
using UnityEngine;

public class GemBalance : MonoBehaviour
{
	public tk2dTextMesh _txt;

	void OnEnable()
	{
		// Creates the shared gem bank on first use, then shows the current count at once instead
		// of waiting for a change.
		if(CDCoinBank.gems == null) CDCoinBank.gems = new CDCoinBank();
		CDCoinBank.gems._onBalanceChangedCallback += OnBalanceChanged;
		OnBalanceChanged(CDCoinBank.gems.getCoinCount());
	}
	
	void OnDisable()
	{
		CDCoinBank.gems._onBalanceChangedCallback -= OnBalanceChanged;
	}

	void OnBalanceChanged(int cnt)
	{
		_txt.text = cnt.ToString("N0");
		_txt.Commit();
	}
}
