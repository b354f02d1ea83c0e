/*
 * Serializable record pairing a sprite name with a background color.
 */
using UnityEngine;

[System.Serializable]
public class CSSplashScreenDataObject
{
	public string spriteName;
	public Color backgroundColor;
}
