/*
 * Each holder class wraps one collection that its constructor fills with generated entries, twenty
 * per level.
 */
using System.Collections.Generic;

#region HELPER
public class DictionaryStringString
{
	public Dictionary<string, string> dict;

	public DictionaryStringString()
	{
		dict = new Dictionary<string, string>();
		for (int i = 0; i < 20; i++)
		{
			// Keys and values match, for example "string3" maps to "string3".
			dict.Add("string" + i, "string" + i);
		}
	}
}

public class DictionaryStringInt
{
	public Dictionary<string, int> dict;

	public DictionaryStringInt()
	{
		dict = new Dictionary<string, int>();
		for (int i = 0; i < 20; i++)
		{
			dict.Add("string" + i, i);
		}
	}
}

public class ListListInt
{
	public List<List<int>> data;

	public ListListInt()
	{
		data = new List<List<int>>();

		for (int i = 0; i < 20; ++i)
		{
			List<int> aList = new List<int>();
			for (int j = 0; j < 20; ++j)
			{
				// Each of the 20 inner lists holds 0 to 19, giving 400 ints in all.
				aList.Add(j);
			}

			data.Add(aList);
		}
	}
}
#endregion
