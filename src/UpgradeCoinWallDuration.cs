/*
 * Coin wall power: a single duration parsed from field 3 and printed as a bare number.
 */
using UnityEngine;

public class UpgradeCoinWallDuration : UpgradePowerBase
{
  public float _duration;

  public override void ParseUpgradePower(string[] data)
  {
    _duration = float.Parse(data[3]);
  }

  public override string ToString()
  {
    return _duration.ToString();
  }
}
