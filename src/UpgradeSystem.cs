/*
 * Keeps one Upgrade for each of the first ten UpgradeType values and exposes the most recently
 * constructed system as a static instance. ReadTuningData rebuilds each upgrade's per-level lists
 * from comma-separated text, one row per level. For each row it picks a power class by type and
 * lets that class parse the rest of the row. GetSeriazableData and SetFromSeriazableData save and
 * restore only the current levels, as flat type and level pairs. Levels survive a tuning reload
 * because Reset clears the lists but not the levels.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UpgradeSystem 
{
  /// <summary>
  /// Types are cast from 0 to 9, so a type whose value is 10 or above is never in _upgrades, and
  /// looking it up throws KeyNotFoundException.
  /// </summary>
  private const int _numUpgrades = 10;

  public Dictionary<UpgradeType, Upgrade> _upgrades;

  public static UpgradeSystem instance;

  public UpgradeSystem()
  {
    // Each new system replaces the static instance that GetUpgradePower reads.
    instance = this;
    _upgrades = new Dictionary<UpgradeType, Upgrade>();
    for (int i = 0; i < _numUpgrades; i++)
    {
      var upgradeType = (UpgradeType)i;
      _upgrades.Add(upgradeType, new Upgrade(upgradeType)); 
    }
  }

  public static UpgradePowerBase GetUpgradePower(UpgradeType upgradeType)
  {
    // Returns the power for the current level, and throws if that level has no tuning row.
    return instance._upgrades[upgradeType].GetUpgradePower();
  }

  public void DoUpgradeForType(UpgradeType upgradeType)
  {
    _upgrades[upgradeType].DoUpgrade();
  }

  public void ReadTuningData(string txt)
  {
    ConsoleLog.instance.AddMessage("UpgradeSystem: tuning data");
    // # CoinBonusType,  MaxLevel,  BuyCostLevel1: PremCoinCost,  BuyCostLevel2: PremCoinCost, BuyCostLevel3: PremCoinCost, BuyCostLevel4: PremCoinCost, Description, BonusSpecificData1D, BonusSpecificData2D, ...
    for (int i = 0; i < _numUpgrades; i++)
    {
      var upgradeType = (UpgradeType)i;
      // special case for awesome winners, we want to preserve current level before calling reset.
      if (upgradeType == UpgradeType.PrizeSpawnChance) continue;
      // The lists of every other type are emptied, so the rows below rebuild them from index 0.
      _upgrades[upgradeType].Reset();
    }
    // Splits on CRLF or LF and drops blank lines, so each remaining line has at least one
    // character for line[0].
    var lines = txt.Split(new []{"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);
    foreach (var line in lines)
    {
      // Lines starting with a space, #, / or a comma are skipped.
      if (line[0] == ' ' || line[0] == '#' || line[0] == '/' || line[0] == ',') continue;
      // Empty fields from adjacent commas are dropped, so field positions count only non-empty
      // values.
      var elements = line.Split(new[]{",", ", "}, StringSplitOptions.RemoveEmptyEntries);
      // Enum.Parse throws ArgumentException if field 0 is not an UpgradeType name.
      var type = (UpgradeType)System.Enum.Parse(typeof(UpgradeType), elements[0]);
      var upgrade = _upgrades[type];
      // Every row for a type overwrites _maxLevel, so the last row's value is the one kept.
      var maxLevel = int.Parse(elements[1]);
      // Field 2 is the cost of this row's level; the power classes read their own values from
      // field 3 onward.
      var cost = int.Parse(elements[2]);
      // The last field after splitting is taken as the description.
      var description = elements[elements.Length-1];

      UpgradePowerBase _upgradePower = null;
      // Types with no case here, PrizeSpawnChance among them, leave the power null, and their rows
      // are skipped below.
      switch(type)
      {
        case UpgradeType.SilverCoinChance:
        {
          _upgradePower = new UpgradeSilverCoin();
          break;
        }
        case UpgradeType.ExpBoost:
        {
          _upgradePower = new UpgradeExpBoost();
          break;
        }
        case UpgradeType.CoinWallDuration:
        {
          _upgradePower = new UpgradeCoinWallDuration();
          break;
        }
        case UpgradeType.GiantCoinValue:
        {
          _upgradePower = new UpgradeGiantCoin();
          break;
        }
        case UpgradeType.PinataUpgrade:
        {
          _upgradePower = new UpgradePinata();
          break;
        }
        case UpgradeType.CoinShowerUpgrade:
        {
          _upgradePower = new UpgradeCoinShower();
          break;
        }
        case UpgradeType.CoinRegenRate:
        {
          _upgradePower = new UpgradeCoinRegenRate();
          break;
        }
        case UpgradeType.CoinRegenMax:
        {
          _upgradePower = new UpgradeCoinRegenMax();
          break;
        }
      }
      if (_upgradePower == null) 
      {
        continue;
      }
      // Each power reads its fields from the full element array, so its indices start at 3.
      _upgradePower.ParseUpgradePower(elements);

      // The five lists grow together, one entry per row in file order, so row order sets level
      // order. Requirements are always null here, so CanBuyUpgrade checks only the max level.
      upgrade._descriptions.Add(description);
      upgrade._maxLevel = maxLevel;
      upgrade._power.Add(_upgradePower);
      upgrade._premiumCoinCost.Add(cost);
      upgrade._requirement.Add(null);
    }

    for (int i = 0; i < _numUpgrades; i++)
    {
      var upgradeType = (UpgradeType)i;
      var upgrade = _upgrades[upgradeType];
      ConsoleLog.instance.AddMessage(upgrade.ToString());
    }
  }

  public void GetSeriazableData(
    out int[] levelList
  )
  {
    // Two ints per upgrade, the type value then the current level, so ten upgrades give a
    // 20-element array.
    levelList = new int[_upgrades.Keys.Count * 2];
    Upgrade upgrade;
    int index = 0;
    foreach (var u in _upgrades.Keys)
    {
      upgrade = _upgrades[u];
      levelList[(index*2) + 0] = (int)upgrade._type; 
      levelList[(index*2) + 1] = upgrade._currentLevel; 
      index++;
    }
  }

  public void SetFromSeriazableData(
    ref int[] levelList
  )
  {
    // A null array leaves all levels as they are.
    if (levelList == null)
    {
      return;
    }
    // Integer division drops a trailing odd element, and a type value not in _upgrades throws
    // KeyNotFoundException.
    for (int i = 0; i < levelList.Length/2; i++)
    {
      UpgradeType upgradeType = (UpgradeType)(levelList[(i * 2)]);
      int level = levelList[(i*2)+1];
      // The saved level is assigned directly, and the Upgrade getters then index their lists with
      // it.
      _upgrades[upgradeType]._currentLevel = level;
    }
  }

  /// <summary>
  /// Sums the current levels of all upgrades, so levels 2, 0 and 3 give 5.
  /// </summary>
  public int GetNumberOfUpgrades()
  {
    int count = 0;
    foreach(var u in _upgrades.Values)
    {
      count += u._currentLevel;
    }
    return count;
  }
}
