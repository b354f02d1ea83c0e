// Replacement for 2D Toolkit's sprites and sprite collections: state only (sprite id and name, collection, color, scale, dimensions); nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor
	{
		MiddleCenter = 4
	}

	// One id per sprite name, shared by every sprite, so an id always means the same name.
	static readonly Dictionary<string, int> spriteIds = new Dictionary<string, int>();
	static readonly List<string> spriteNames = new List<string>();

	[SerializeField] tk2dSpriteCollectionData collection;
	[SerializeField] int _spriteId;
	[SerializeField] Color _color = Color.white;
	[SerializeField] Vector3 _scale = Vector3.one;

	public tk2dSpriteCollectionData Collection
	{
		get { return collection; }
	}

	public int spriteId
	{
		get { return _spriteId; }
	}

	public string CurrentSpriteName
	{
		get { return _spriteId >= 0 && _spriteId < spriteNames.Count ? spriteNames[_spriteId] : null; }
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; }
	}

	public int GetSpriteIdByName(string name)
	{
		int id;
		if (!spriteIds.TryGetValue(name, out id))
		{
			id = spriteNames.Count;
			spriteIds.Add(name, id);
			spriteNames.Add(name);
		}
		return id;
	}

	public bool SetSprite(string spriteName)
	{
		_spriteId = GetSpriteIdByName(spriteName);
		return true;
	}

	public void SetSprite(int newSpriteId)
	{
		_spriteId = newSpriteId;
	}

	public void SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		collection = newCollection;
		_spriteId = newSpriteId;
	}
}

public class tk2dSprite : tk2dBaseSprite
{
}

public class tk2dSlicedSprite : tk2dBaseSprite
{
	[SerializeField] Vector2 _dimensions = new Vector2(50, 50);

	public Vector2 dimensions
	{
		get { return _dimensions; }
		set { _dimensions = value; }
	}
}

public class tk2dSpriteCollectionData : MonoBehaviour
{
}
