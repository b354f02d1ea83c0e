/*
 * Prize spawn chance power: a list of chances printed as percentages, so 0.25 shows as 25%. It has
 * no ParseUpgradePower override.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class UpgradePrizeSpawnChance : UpgradePowerBase
{
  public List<float> _spawnChances = new List<float>();

  public override string ToString()
  {
    var sb = new StringBuilder();
    foreach(var chance in _spawnChances)
    {
      sb.Append((chance * 100).ToString() + "%, ");
    }
    return sb.ToString();
  }
}
