// Replacement for the "UnityRandom" Unity plug-in's shuffle bag: draws without replacement (UnityEngine.Random) and refills itself when empty.
using System.Collections.Generic;

namespace URandom
{
	public class ShuffleBagCollection<T>
	{
		readonly List<T> _items;
		int _remaining;

		public ShuffleBagCollection(int initCapacity)
		{
			_items = new List<T>(initCapacity);
		}

		public void Add(T item)
		{
			Add(item, 1);
		}

		public void Add(T item, int quantity)
		{
			for (int i = 0; i < quantity; i++)
				_items.Add(item);
			_remaining = _items.Count;
		}

		// Items at [0, _remaining) are still in the bag; a drawn item is swapped behind them.
		public T Next()
		{
			if (_remaining == 0)
				_remaining = _items.Count;
			int pick = UnityEngine.Random.Range(0, _remaining);
			T item = _items[pick];
			_remaining--;
			_items[pick] = _items[_remaining];
			_items[_remaining] = item;
			return item;
		}
	}
}
