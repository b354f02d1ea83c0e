/*
 * Every 101 frames copies the transform's child count into numChildren, and prints it if showInLog
 * is set.
 */
using UnityEngine;

public class NumChildren : MonoBehaviour
{
  public bool showInLog;
  public int numChildren;
  int cooldown = 100;

  void Start()
  {
  }

  void Update()
  {
    // Starting from 100, the counter first reaches -1 on frame 102, and after each reset to 100 it
    // reaches -1 every 101 frames.
    if (cooldown < 0)
    {
      numChildren = this.transform.childCount;
      if (showInLog)
      {
        print(numChildren);
      }
      cooldown = 100;
    }
    cooldown--;
  }
}
