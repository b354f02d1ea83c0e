/*
 * Shows a bonus amount as "+N" text beside a sprite chosen by name, with both set once through
 * Setup.
 */
using UnityEngine;

public class CDLevelUpBonusItem : MonoBehaviour {
	public tk2dTextMesh _bonusCount;
	public tk2dSprite _bonusSymbol;
	
	public void Setup (int ammount, string symbolTextureName) {
		this._bonusCount.text = "+" + ammount.ToString();
		this._bonusCount.Commit();
		this._bonusSymbol.SetSprite(symbolTextureName);
	}
}
