/*
 * Loads four particle prefabs from Resources into a dictionary keyed by effect type and preloads
 * copies of each through CFX_SpawnSystem. The static EffectAt then lets any caller place the next
 * spawned copy at a world position.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleEffectManager : MonoBehaviour {

	// STATIC
	public static ParticleEffectManager _instance;
	
	// FIELDS
	public Dictionary<EffectType, GameObject> _particleDictionary;
	public enum EffectType
	{
		COIN_COLLECTED,
		MUD_SPLASH,
		CONFETTI,
		FIREWORK
	}
	
	void Start()
	{
		// EffectAt reads _instance, so effects can only be placed after this Start has run. A
		// later instance replaces the earlier one.
		_instance = this;
		_particleDictionary = new Dictionary<EffectType, GameObject>();
		
		_particleDictionary.Add( EffectType.COIN_COLLECTED,	Resources.Load("Prefabs/particles/CFX_coinCollected") as GameObject	);
		_particleDictionary.Add( EffectType.MUD_SPLASH, 	Resources.Load("Prefabs/particles/CFX_mudSplash") as GameObject		);
		_particleDictionary.Add( EffectType.CONFETTI,		Resources.Load("Prefabs/particles/FX_confetti") as GameObject		);
		_particleDictionary.Add( EffectType.FIREWORK,		Resources.Load("Prefabs/particles/CFXM_firework") as GameObject		);
		
		// Preloading looks each prefab up by type, so the dictionary must be filled first. The
		// counts are copies made up front per effect.
		PreloadEffect( EffectType.COIN_COLLECTED, 	10 );
		PreloadEffect( EffectType.MUD_SPLASH, 		6 );
		PreloadEffect( EffectType.CONFETTI, 		2 );
		PreloadEffect( EffectType.FIREWORK, 		2 );
	}
	
	private void PreloadEffect( EffectType effectType, int count )
	{
		CFX_SpawnSystem.PreloadObject( _particleDictionary[effectType], count );
	}
	
	public static void EffectAt( Vector3 positionV3, EffectType effectType )
	{
		// An effect type missing from the dictionary throws KeyNotFoundException here.
		GameObject obj = CFX_SpawnSystem.GetNextObject( _instance._particleDictionary[effectType], true );
		obj.transform.position = positionV3;
	}
}
