/*
 * Keeps two registries of IPausable objects, those with a Rigidbody and those without, and pauses
 * or resumes them all together. Pausing a body stores its linear and angular velocity, zeroes both
 * and makes it kinematic. Resuming restores them and clears kinematic. The m_paused flag turns
 * repeated Pause or UnPause calls into no-ops. In both passes, rigidbody objects are handled
 * before the others.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class PauseManager
{
	const float Y_WAKEUP = 2.8f;//'2.8' seems to stop much of the 'missed coins' problem... magic number!
	
	public static PauseManager m_instance;
	public bool m_paused;

	protected HashSet<IPausable> pausables_noRigidbody = new HashSet<IPausable>();
	/// <summary>
	/// m_set holds the same objects as m_data's keys, so RemoveObject can tell which registry an
	/// object is in.
	/// </summary>
	protected Dictionary<IPausable, PhysicsVelocityData> m_data = new Dictionary<IPausable, PhysicsVelocityData>();
	protected HashSet<IPausable> m_set = new HashSet<IPausable>();

	public PauseManager()
	{
		m_instance = this;
	}

	public void AddObject( IPausable p )
	{
		pausables_noRigidbody.Add( p );
	}

	public void AddObject( IPausable p, Rigidbody r )
	{
		// PhysicsVelocityData is a struct, so its fields are filled one by one on a local copy.
		PhysicsVelocityData data;
		data.v = Vector3.zero;
		data.av = Vector3.zero;
		data.r = r;

		// Dictionary.Add throws if the same object is registered twice with a rigidbody.
		m_data.Add( p, data );
		m_set.Add( p );
	}

	public void RemoveObject( IPausable p )
	{
		if( m_set.Contains( p ) ) {
			m_data.Remove( p );
			m_set.Remove( p );
		} else {
			pausables_noRigidbody.Remove( p );
		}
	}

	public void Pause()
	{
		if( m_paused )
			return;

		m_paused = true;
		foreach( IPausable pausable in m_set ) {
			// This is a copy of the struct, so the captured velocities have to be written back
			// into m_data under the same key.
			PhysicsVelocityData velocityData = m_data[pausable];
			pausable.Pause();

			if( velocityData.r != null ) {
				PhysicsVelocityData data;
				data.av = velocityData.r.angularVelocity;
				data.v = velocityData.r.velocity;
				data.r = velocityData.r;

				m_data[ pausable ] = data;
				
				if (velocityData.r.isKinematic)
				{
					ConsoleLog.instance.AddMessage("error: trying to pause an object that has a rigidbody that is kinematic!", false);
					ConsoleLog.instance.AddMessage(velocityData.r.gameObject.ToString(), false);
				}

				velocityData.r.velocity = Vector3.zero;
				velocityData.r.angularVelocity = Vector3.zero;
				// While kinematic, the body is not moved by gravity or collisions, so it holds its
				// place during the pause.
				velocityData.r.isKinematic = true;
			}
		}

		foreach( IPausable pausable in pausables_noRigidbody ) {
			pausable.Pause();
		}
	}

	public void UnPause()
	{
		if( !m_paused )
			return;

		m_paused = false;
		// Iterating m_data covers the same objects as m_set, and each object's stored velocities
		// come with it.
		foreach( KeyValuePair<IPausable, PhysicsVelocityData> kvp in m_data ) {
			PhysicsVelocityData data = kvp.Value;
			Rigidbody rigidbody = data.r;

			if( rigidbody != null ) {
				rigidbody.isKinematic = false;
				rigidbody.velocity = data.v;
				rigidbody.angularVelocity = data.av;
				if(rigidbody.transform.localPosition.y > Y_WAKEUP)//only wake up the coins that are above the screen, this seems to help the 'missed coin' issue
				rigidbody.AddForce( Vector3.zero );//just to stop sleeping
			}

			kvp.Key.UnPause();
		}

		foreach( IPausable pausable in pausables_noRigidbody ) {
			pausable.UnPause();
		}
	}
}
