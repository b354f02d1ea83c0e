/*
 * Draws an XP bar and level label. Awake stores the bar's full width, and SetBarPercent scales it
 * by a fraction read against the XP needed for the next level.
 */
using UnityEngine;

public class ExperienceUi : MonoBehaviour {
	
	public tk2dSlicedSprite _bar;
	public tk2dTextMesh _level;
	public tk2dTextMesh _expNumber;
	
	float _barMaxWidth;
	
	
	void Awake () {
		if (_bar != null)
		{
			_barMaxWidth = _bar.dimensions.x;	
		}
	}
	
	public void SetBarPercent(float p) {
		if (_bar != null)
		{
			// For example, p 0.5 with a 200-unit full width and 300 XP needed gives a 100-unit bar
			// and the text "150/300".
			_bar.dimensions = new Vector2(_barMaxWidth * p, _bar.dimensions.y);
			float maxExp = MainUi.instance._gameModeNormal._xpManager._xpForNextLevel;
			_expNumber.text = Mathf.Floor(maxExp * p) + "/" + maxExp;
			_expNumber.Commit();
		}
	}
	public void SetLevel(int lvl) {
		_level.text = lvl.ToString();
		_level.Commit();
	}
}
