/*
 * Power holding online and offline coin regeneration rates, read from fields 3 and 4 of a split
 * tuning line; float.Parse throws on non-numeric text.
 */
using UnityEngine;

public class UpgradeCoinRegenRate : UpgradePowerBase {
  public float _onlineRegenRate;
  public float _offlineRegenRate;

  public override string ToString () {
    return string.Format ("online({0}) offline({1})", _onlineRegenRate, _offlineRegenRate);
  }
  public override void ParseUpgradePower (string[] data) {
    _onlineRegenRate = float.Parse (data [3]);
    _offlineRegenRate = float.Parse (data [4]);
  }
}
