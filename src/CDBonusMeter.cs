using UnityEngine;
using System.Collections.Generic;

public class CDBonusMeter : MonoBehaviour
{
	// The XP at which each bonus level is reached, in rising order, from the coin pattern's tuning
	// table.
	public static List<float> _xpPerLevel = new List<float>();

	public tk2dSlicedSprite _bar;

	float _barMaxWidth;
	float _xp;

	void Awake()
	{
		// The bar's width at Awake is taken as its 100% width.
		_barMaxWidth = _bar.dimensions.x;
	}

	public static void ReadTuningData(string txt)
	{
		ConsoleLog.instance.AddMessage("CDBonusMeter: tuning data");

		_xpPerLevel.Clear();

		string[] lines = txt.Split(new string[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

		foreach (string line in lines)
		{
			if (line[0] == ' ' || line[0] == '#' || line[0] == '/' || line[0] == ',')
				continue;

			var values = line.Split(new string[] { ",", ", " }, System.StringSplitOptions.RemoveEmptyEntries);
			_xpPerLevel.Add(float.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture));
		}
	}

	public void SetBonusMeterOnXP(float xp)
	{
		_xp = xp;
		SetBar();
	}

	public void UpdateBar(float exp)
	{
		float xpBefore = _xp;
		_xp += exp;

		// One bonus selection for every level passed with this XP.
		foreach (float levelXp in _xpPerLevel)
		{
			if (levelXp > xpBefore && levelXp <= _xp)
				MainUi.instance.ShowBonusSelectionWindow();
		}

		SetBar();
	}

	// The bar shows the way from the last level reached to the next one, full after the last.
	void SetBar()
	{
		float from = 0f;
		float to = 0f;
		foreach (float levelXp in _xpPerLevel)
		{
			to = levelXp;
			if (levelXp > _xp)
				break;
			from = levelXp;
		}

		float p = _xp < to ? (_xp - from) / (to - from) : 1f;
		_bar.dimensions = new Vector2(_barMaxWidth * p, _bar.dimensions.y);
	}

	void OnClick()
	{
		CDTutorialPopup.instance.OnBonusMeterClick();
	}
}
