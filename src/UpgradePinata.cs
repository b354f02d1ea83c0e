/*
 * Piñata power: four coin chances from fields 3 to 6 and a prize chance from field 7; taps, coins
 * per tap, coins on break and lifetime keep their field defaults.
 */
using UnityEngine;

public class UpgradePinata : UpgradePowerBase
{
  public float[] _coinChance4slots;
  public float _prizeChance;
  public int _coinsPerTap = 1;
  public int _coinsOnBreak = 4;
  public int _tapsToBreak = 3;
  public float _lifeTime = 10f;

  public override string ToString ()
  {
    // Reads four slots, so it needs _coinChance4slots filled by ParseUpgradePower first; before
    // that the array is null.
    return string.Format ("coin1({0}) coin2({1}) coin3({2}) coin4({3}) prize({4})", _coinChance4slots[0], _coinChance4slots[1], _coinChance4slots[2], _coinChance4slots[3], _prizeChance);
  }

  public override void ParseUpgradePower (string[] data)
  {
    _coinChance4slots = new float[]{ float.Parse(data[3]), float.Parse(data[4]), float.Parse(data[5]), float.Parse(data[6]) };
    _prizeChance = float.Parse (data [7]);
  }
}
