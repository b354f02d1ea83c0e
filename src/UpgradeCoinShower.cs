/*
 * Coin shower power: one spawn chance per coin type, read from the middle fields of a tuning line
 * and printed as percentages.
 */
using UnityEngine;
using System.Text;

public class UpgradeCoinShower : UpgradePowerBase
{
  public float[] _coinTypeSpawnChances;

  public override string ToString()
  {
    var sb = new StringBuilder();
    foreach(var chance in _coinTypeSpawnChances)
    {
      sb.Append((chance * 100).ToString() + "%, ");
    }
    return sb.ToString();
  }

  public override void ParseUpgradePower(string[] data)
  {
    // Skips the three leading fields and the last two; a 9-field line gives four chances, from
    // indices 3 to 6.
    _coinTypeSpawnChances = new float[data.Length - 5];
    for (int i = 3; i < (data.Length-2); i++)
      _coinTypeSpawnChances[i-3] = float.Parse(data[i]);
  }
}
