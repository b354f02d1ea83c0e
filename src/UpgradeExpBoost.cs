/*
 * Experience boost power: three percent chances for 5, 15 and 30 xp, plus regular and bonus coin
 * xp, read in that order from fields 3 to 7 of a split tuning line. A line with fewer than eight
 * fields throws IndexOutOfRangeException.
 */
using UnityEngine;

public class UpgradeExpBoost : UpgradePowerBase
{
  public float _percentChance5xp;
  public float _percentChance15xp;
  public float _percentChance30xp;
  public float _regularCoinXp;
  public float _bonusCoinXp;

  public override void ParseUpgradePower(string[] data)
  {
    _percentChance5xp = float.Parse(data[3]);
    _percentChance15xp = float.Parse(data[4]);
    _percentChance30xp = float.Parse(data[5]);
    _regularCoinXp = float.Parse(data[6]);
    _bonusCoinXp = float.Parse(data[7]);
  }

  public override string ToString()
  {
    return string.Format("{0}, {1}, {2}, {3}, {4}", _percentChance5xp, _percentChance15xp, _percentChance30xp, _regularCoinXp, _bonusCoinXp);
  }
}
