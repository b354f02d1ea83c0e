/*
 * Static holder with a GameObject field and two parameterless static popup methods.
 */
using UnityEngine;

public class CTK2DPopupSpawner
{
	static GameObject _instance = null;

	public static void spawnPopupText()
	{


	}


	public static void spawnPopupGraphic()
	{


	}
}
