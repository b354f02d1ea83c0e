/*
 * Holds one upgrade track as parallel per-level lists of requirement, premium coin cost, power and
 * description, all indexed by _currentLevel. The getters return the entry at that index. DoUpgrade
 * advances the level and raises _onUpgraded. CanBuyUpgrade checks _maxLevel and then that level's
 * requirement.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

public class Upgrade
{
  /// <summary>
  /// Each list holds one entry per tuning row, in the order the rows were read.
  /// </summary>
  public List<IRequirement> _requirement;
  public List<int> _premiumCoinCost;
  public List<UpgradePowerBase> _power;
  public List<string> _descriptions;

  public int _currentLevel;
  public int _maxLevel;
  public UpgradeType _type;
  public event Action<Upgrade> _onUpgraded;

  public Upgrade(UpgradeType type)
  {
    _type = type;
    Reset();
  }
  /// <summary>
  /// Replaces the four lists but leaves _currentLevel, _maxLevel and subscribers in place, so
  /// reloading tuning data keeps progress.
  /// </summary>
  public void Reset()
  {
    _requirement = new List<IRequirement>();
    _premiumCoinCost = new List<int>();
    _power = new List<UpgradePowerBase>();
    _descriptions = new List<string>();
  }
  public void AddOnUpgradedCallback (Action<Upgrade> cb)
  {
    _onUpgraded += cb;
  }

  public void RemoveOnUpgradedCallback (Action<Upgrade> cb)
  {
    _onUpgraded -= cb;
  }

  /// <summary>
  /// The index getters throw ArgumentOutOfRangeException once _currentLevel is not below the list's
  /// count.
  /// </summary>
  public int GetPremiumCoinCost()
  {
    return _premiumCoinCost[_currentLevel];
  }
  
  public UpgradePowerBase GetUpgradePower()
  {
    return _power[_currentLevel];
  }

  public string GetDescription()
  {
    return _descriptions[_currentLevel];
  }

  public IRequirement GetRequirement()
  {
    return _requirement[_currentLevel];
  }

  public void DoUpgrade()
  {
    // Advances with no check against _maxLevel; that limit is kept only in CanBuyUpgrade.
    _currentLevel++;
    if (_onUpgraded != null) _onUpgraded(this);
  }

  public bool CanBuyUpgrade()
  {
    // already maxed out
    if (_currentLevel >= _maxLevel) return false;
    // don't have any requirements -> shortcut
    if (_requirement[_currentLevel] == null) return true;
    // check if requirements fulfilled
    if (_requirement[_currentLevel].PassesRequirement()) return true;
    return false;
  }
  /// <summary>
  /// A false purchaseSuccessful leaves the level and the callbacks untouched.
  /// </summary>
  public void BuyUpgrade(bool purchaseSuccessful = true)
  {
    if (purchaseSuccessful) DoUpgrade();
  }

  /// <summary>
  /// Writes a header with the type and levels, then the powers, costs and descriptions, each group
  /// on its own line with separator prefixes.
  /// </summary>
  public override string ToString()
  {
    var sb = new StringBuilder();
    sb.AppendLine(string.Format("{0}: currentLevel({1}) maxLevel({2})", _type, _currentLevel, _maxLevel));

    sb.AppendLine("power:");
    foreach (var power in _power)
    {
      sb.Append(" ][ " + power.ToString());
    }
    sb.AppendLine("\ncosts:");
    foreach (var cost in _premiumCoinCost)
    {
      sb.Append(", " + cost.ToString());
    }
    sb.AppendLine("\ndescriptions:");
    foreach (var description in _descriptions)
    {
      sb.Append(", " + description.ToString());
    }
    return sb.ToString();
  }
}
