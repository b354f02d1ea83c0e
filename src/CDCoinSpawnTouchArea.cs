/*
 * Holds the box collider of one touch region, plus a height value.
 */
using UnityEngine;

public class CDCoinSpawnTouchArea : MonoBehaviour
{
	public float _heightMod = 0f;
	public BoxCollider _collider;
}
