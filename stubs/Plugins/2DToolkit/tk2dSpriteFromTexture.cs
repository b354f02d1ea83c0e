// Replacement for 2D Toolkit's sprite-from-texture, collection size and tk2dSystem: Create keeps the texture and size and gives the object a tk2dSprite in a new collection; Clear drops them.
using UnityEngine;

public class tk2dSpriteCollectionSize
{
	public enum Type
	{
		PixelsPerMeter = 1
	}

	public Type type;
	public float pixelsPerMeter;
}

public class tk2dSpriteFromTexture : MonoBehaviour
{
	public tk2dSpriteCollectionSize spriteCollectionSize;
	public Texture texture;
	tk2dSpriteCollectionData collection;

	public void Create(tk2dSpriteCollectionSize spriteCollectionSize, Texture texture, tk2dBaseSprite.Anchor anchor)
	{
		Clear();
		this.spriteCollectionSize = spriteCollectionSize;
		this.texture = texture;
		GameObject go = new GameObject("SpriteFromTexture");
		go.transform.parent = transform;
		collection = go.AddComponent<tk2dSpriteCollectionData>();
		if (GetComponent<MeshRenderer>() == null)
			gameObject.AddComponent<MeshRenderer>();
		tk2dSprite sprite = GetComponent<tk2dSprite>();
		if (sprite == null)
			sprite = gameObject.AddComponent<tk2dSprite>();
		sprite.SetSprite(collection, 0);
	}

	public void Clear()
	{
		if (collection != null)
			Destroy(collection.gameObject);
		collection = null;
		texture = null;
		spriteCollectionSize = null;
	}
}

public class tk2dSystem : ScriptableObject
{
	static tk2dSystem()
	{
		EngineHost.Resetting += () => CurrentPlatform = null;
	}

	public static string CurrentPlatform { get; set; }
}
