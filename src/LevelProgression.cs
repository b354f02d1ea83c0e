/*
 * Requirement checks for upgrades. The base version always passes and has a generic name. The
 * level version passes once the normal game mode's current XP level reaches its stored threshold.
 */
using UnityEngine;

public class BaseRequirement : IRequirement
{
    public BaseRequirement()
    {
        
    }

    public virtual bool PassesRequirement()
    {
        return true;
    }

    public virtual string GetName()
    {
        return "BaseRequirement";
    
    }

}

public class LevelRequirement: BaseRequirement
{
    public int _requiredLevel;

    public LevelRequirement(int level)
    {
        _requiredLevel = level;
    }

    public override bool PassesRequirement()
    {
        // The comparison is inclusive, so with a requirement of 5 a player at level 5 passes.
        if(MainUi.instance._gameModeNormal._xpManager._currentLevel >= _requiredLevel)
        {
            return true;
        }
        return false;
    }

    public override string GetName()
    {
        return string.Format("Level {0}", _requiredLevel);
    }

}
