/*
 * Tracks experience and level for one game mode. ReadTuningData fills a per-level table of
 * required experience, SetLevel takes the current threshold from that table, and AddExperience
 * adds points and rolls over into the next level when the threshold is reached. Each level change
 * raises _onLevelChanged and updates the attached ExperienceUi. AddUi and ReadTuningData must
 * therefore run before Reset or any experience is added.
 */
using System.Collections.Generic;
using UnityEngine;

public class ExperienceManager
{
	public float _currentXp;
	public int _currentLevel;
	public float _xpForNextLevel;
	public List<float> _xpPerLevel = new List<float>();
	public ExperienceUi _ui;
	public static bool _loaded = false;

	public void AddUi( ExperienceUi ui )
	{
		_ui = ui;
	}

	public void Reset()
	{
		_currentXp = 0f;
		SetLevel( 0 );
		AddExperience( 0f );
	}

	/// <summary>
	/// Gains at most one level per call, and the experience left over beyond the old threshold
	/// stays in _currentXp. Example with thresholds 100 then 150: at 90, adding 30 gives 120, which
	/// is reduced by 100 to 20, and the level rises by one. The bar then shows 20/150.
	/// </summary>
	public virtual void AddExperience( float amt )
	{
		_currentXp += amt;

		if( _currentXp >= _xpForNextLevel )
		{
			_currentXp -= _xpForNextLevel;

			SetLevel( _currentLevel + 1 );

			// The step from level 0 to level 1 gets no popup, no tracking events and no review
			// prompt.
			if( _currentLevel > 1 )
			{
				CSpritePopups.SpawnLevelUpMessage();

				//level up
				CDServer.instance.UploadUserEvent
				(
					new TrackingEvent( TrackingEventCategory.play )
					{
						sub2 = TrackingEventSub2.level_up,
						sub6 = _currentLevel.ToString(),
						cnt = 1,
						val = _currentLevel
					}
				);
				
				//level up coins gift
				CDServer.instance.UploadUserEvent
				(
					new TrackingEvent( TrackingEventCategory.gain )
					{
						sub1 = TrackingEventSub1.coins,
						sub2 = TrackingEventSub2.level_up,
						sub6 = _currentLevel.ToString(),
						cnt = 1,
						val = 10
					}
				);
			}
			if( _currentLevel > 3 )
			{
				EtceteraAndroid.askForReview( 0, 0, 12, "You're doing great!", "Would you like to rate Farm Dozer in the App Store?", false );
			}

			PrizeCollectionManager.instance.UpdateShuffleBags();
		}

		_ui.SetBarPercent( _currentXp / _xpForNextLevel );
	}

	public virtual void SetLevel( int level )
	{
		_currentLevel = level;
		// Levels past the table's last row need that row's experience.
		_xpForNextLevel = _xpPerLevel[System.Math.Min( _currentLevel, _xpPerLevel.Count - 1 )];

		OnLevelChanged();

		_ui.SetLevel( _currentLevel );
	}

	public event System.Action<int> _onLevelChanged;
	protected void OnLevelChanged()
	{
		if( _onLevelChanged != null )
			_onLevelChanged( _currentLevel );
	}

	/// <summary>
	/// Expects lines of "level, xp" starting at level 0. Lines beginning with a space, '#', '/' or
	/// ',' are skipped. A level number that doesn't match the current row count is only logged and
	/// the row is still appended, so the row's position, not its stated level, decides which
	/// threshold applies. int.Parse throws on a non-numeric field.
	/// </summary>
	public void ReadTuningData( string txt )
	{
		ConsoleLog.instance.AddMessage( "ExperienceManager: tuning data" );

		_xpPerLevel.Clear();

		string[] lines = txt.Split( new string[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries );

		foreach( string line in lines )
		{
			if( line[0] == ' ' || line[0] == '#' || line[0] == '/' || line[0] == ',' )
				continue;

			var values = line.Split( new string[] { ",", ", " }, System.StringSplitOptions.RemoveEmptyEntries );
			int level = int.Parse( values[0] );

			if( _xpPerLevel.Count != level )
				ConsoleLog.instance.AddMessage( "error parsing level experience data. got level " + level + " but have " + _xpPerLevel.Count + " entries in array. they should be the same." );

			int reqXP = int.Parse( values[1] );

			_xpPerLevel.Add( reqXP );
		}
	}
}
