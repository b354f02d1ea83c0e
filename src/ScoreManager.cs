/*
 * Reuses ExperienceManager as a plain score counter: the level equals the rounded running total,
 * with no threshold table and no level-up effects. For example, 2.4 plus 0.7 gives level 3.
 */
using UnityEngine;

public class ScoreManager : ExperienceManager
{
    public override void AddExperience( float amt )
    {
        _currentXp += amt;
        SetLevel(Mathf.RoundToInt(_currentXp));
    }

    public override void SetLevel( int level )
    {
        _currentLevel = level;
        OnLevelChanged();
        _ui.SetLevel(_currentLevel);
    }
}
