/*
 * Base for upgrade powers; the default ParseUpgradePower ignores the fields it is given.
 */
using UnityEngine;

public class UpgradePowerBase
{
  public virtual void ParseUpgradePower(string[] data)
  {

  }
}
