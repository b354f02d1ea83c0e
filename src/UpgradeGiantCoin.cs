/*
 * Giant coin power: an integer coin value from field 3 and a float knockback from field 4;
 * int.Parse throws on a decimal value such as 2.5.
 */
using UnityEngine;

public class UpgradeGiantCoin : UpgradePowerBase
{
  public int _coinValue;
  public float _knockBack;

  public override string ToString ()
  {
    return string.Format ("value({0}) knockback({1})", _coinValue, _knockBack);
  }
  public override void ParseUpgradePower (string[] data)
  {
    _coinValue = int.Parse(data[3]);
    _knockBack = float.Parse(data[4]);
  }
}
