/*
 * Groups a Rigidbody r with two Vector3 values, v and av, in one struct.
 */
using UnityEngine;

public struct PhysicsVelocityData {
	public Vector3 v;
	public Vector3 av;
	public Rigidbody r;
}
