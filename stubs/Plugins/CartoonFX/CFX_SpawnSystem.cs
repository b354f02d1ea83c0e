// Replacement for the Cartoon FX pack's spawn pool: per-prefab pools of inactive copies handed out in rotation.
using System.Collections.Generic;
using UnityEngine;

public class CFX_SpawnSystem : MonoBehaviour
{
	static readonly Dictionary<GameObject, List<GameObject>> pools = new Dictionary<GameObject, List<GameObject>>();
	static readonly Dictionary<GameObject, int> nextIndex = new Dictionary<GameObject, int>();

	static CFX_SpawnSystem()
	{
		EngineHost.Resetting += () => { pools.Clear(); nextIndex.Clear(); };
	}

	public static void PreloadObject(GameObject sourceObj, int poolSize = 1)
	{
		List<GameObject> pool;
		if (!pools.TryGetValue(sourceObj, out pool))
		{
			pool = new List<GameObject>();
			pools[sourceObj] = pool;
			nextIndex[sourceObj] = 0;
		}
		while (pool.Count < poolSize)
			pool.Add(NewCopy(sourceObj));
	}

	public static GameObject GetNextObject(GameObject sourceObj, bool activateObject = true)
	{
		if (!pools.ContainsKey(sourceObj) || pools[sourceObj].Count == 0)
			PreloadObject(sourceObj, 1);
		List<GameObject> pool = pools[sourceObj];
		int i = nextIndex[sourceObj] % pool.Count;
		nextIndex[sourceObj] = i + 1;
		if (pool[i] == null)
			pool[i] = NewCopy(sourceObj);
		GameObject obj = pool[i];
		// Deactivated first so a copy still in use restarts (its OnEnable runs again).
		obj.SetActive(false);
		if (activateObject)
			obj.SetActive(true);
		return obj;
	}

	static GameObject NewCopy(GameObject sourceObj)
	{
		GameObject obj = (GameObject)Object.Instantiate(sourceObj);
		obj.SetActive(false);
		return obj;
	}
}
