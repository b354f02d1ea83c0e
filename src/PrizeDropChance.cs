/*
 * Builds the prize spawn chance upgrade from comma-separated tuning text, and buys its next level
 * automatically whenever the player's level changes. The constructor stores itself as the static
 * instance, subscribes to level changes and looks up the upgrade, so the XP manager and the
 * upgrade system must already exist. ReadTuningData resets the upgrade and then groups rows by
 * level. Each group becomes one power entry, and every group above level 1 also adds a matching
 * level requirement.
 */
using UnityEngine;

public class PrizeDropChance
{
    private Upgrade _prizeDropChanceUpgrade;

    public static PrizeDropChance instance;
    public PrizeDropChance() 
    {
        instance = this;
        CDTuningManager._xpManager._onLevelChanged += this.OnLevelChanged;
        _prizeDropChanceUpgrade = UpgradeSystem.instance._upgrades[UpgradeType.PrizeSpawnChance];
        _prizeDropChanceUpgrade.AddOnUpgradedCallback(OnPrizeDropChanceUpgraded);
    }

    void OnPrizeDropChanceUpgraded(Upgrade upgrade)
    {
    }

    void OnLevelChanged(int newLevel)
    {
        ConsoleLog.instance.AddMessage("PrizeDropChance OnLevelChanged: " + newLevel);
        // The upgrade is bought only when the upgrade itself allows it, so level-ups past the last
        // power entry or before a requirement is met do nothing.
        if (_prizeDropChanceUpgrade.CanBuyUpgrade())
        {
            ConsoleLog.instance.AddMessage("upgrading prize drop chance");
            _prizeDropChanceUpgrade.DoUpgrade();
        }
    }

    public void ReadTuningData(string txt)
    {
        ConsoleLog.instance.AddMessage("PrizeDropChance: tuning data");
        _prizeDropChanceUpgrade.Reset();
        int expectedLevel = -1;
        UpgradePrizeSpawnChance power = null;
        // Both Windows and Unix line endings are split, and blank lines are dropped.
        string[] lines = txt.Split(new string[]{"\r\n", "\n"}, System.StringSplitOptions.RemoveEmptyEntries);

        foreach(var line in lines)
        {
            //skip comments
            if (line[0] == ' ' || line[0] == '#' || line[0] == '/' || line[0] == ',') 
            {
                continue;
            }
            string[] columns = line.Split(new string[]{",", ", "}, System.StringSplitOptions.RemoveEmptyEntries);
            int level = int.Parse(columns[0]);
            // Slot numbers in the file are 1-based. They are converted to 0-based so they can be
            // compared with the count of chances already stored.
            int spawnIndex = int.Parse(columns[1]) - 1;
            // A cell of "25%" becomes 0.25, and "25" gives the same result.
            float chance = (int.Parse(columns[2].Replace("%", string.Empty)))/100.0f;

            // Rows for one level must be adjacent. A new level value closes the previous power
            // entry, so a level that appears again later starts a second entry.
            if(level != expectedLevel)
            {
                if (power != null) 
                {
   
                    _prizeDropChanceUpgrade._power.Add(power);
                }

                power = new UpgradePrizeSpawnChance();
                if (level > 1)
                {
                    _prizeDropChanceUpgrade._requirement.Add(new LevelRequirement(level));
                    
                }
            }

            // A gap or repeat in slot numbers is only logged, and the chance is still appended in
            // file order.
            if(power._spawnChances.Count != spawnIndex)
            {
                Debug.LogError("prize drop chance count of collection items was off. " + 
                                power._spawnChances.Count + " vs " + spawnIndex);
            }

            power._spawnChances.Add(chance);

            expectedLevel = level;

        }
        if (power != null) 
        {
            _prizeDropChanceUpgrade._power.Add(power);
        }
        // Levels 1, 5 and 10 give three powers and a max level of 2, with requirements added for
        // levels 5 and 10.
        _prizeDropChanceUpgrade._maxLevel = _prizeDropChanceUpgrade._power.Count - 1;
    }
}
