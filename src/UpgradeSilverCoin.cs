/*
 * Silver coin power: one percent chance parsed from field 3 and printed as a bare number.
 */
using UnityEngine;

public class UpgradeSilverCoin : UpgradePowerBase
{
  public float _percentChanceForSilverCoin;

  public override void ParseUpgradePower(string[] data)
  {
    _percentChanceForSilverCoin = float.Parse(data[3]);
  }

  public override string ToString()
  {
    return _percentChanceForSilverCoin.ToString();
  }
}
