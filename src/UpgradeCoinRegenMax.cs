/*
 * Power for CoinRegenMax: reads one modifier from field 3 of a split tuning line, after type, max
 * level and cost.
 */
using UnityEngine;

public class UpgradeCoinRegenMax : UpgradePowerBase {
  public float _maxCoinRegenModifier;

  public override string ToString () {
    return string.Format("maxCoins({0})", _maxCoinRegenModifier);
  }
  public override void ParseUpgradePower (string[] data) {
    _maxCoinRegenModifier = float.Parse (data [3]);
  }
}
