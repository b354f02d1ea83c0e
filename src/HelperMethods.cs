using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using JsonFx.Json;

public static class HelperMethods
{
	public static string DeviceId
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}

	// The name of the system, e.g. "Android" from "Android OS 4.2.2 / API-17".
	public static string OperatingSystem
	{
		get { return SystemInfo.operatingSystem.Split(' ')[0]; }
	}

	#region hash text
	// These texts go into the save and message hashes, so they must not depend on the culture and
	// must read the same after a save and reload: floats round-trip, dates are their ticks,
	// dictionaries and sets are in ordinal key order. A null collection appends nothing.

	public static void AppendSpecial(this StringBuilder sb, DateTime value)
	{
		sb.Append(value.Ticks.ToString(CultureInfo.InvariantCulture));
	}

	public static void AppendSpecial(this StringBuilder sb, float[] values)
	{
		if (values != null) sb.Append(Join(values, Text));
	}

	public static void AppendSpecial(this StringBuilder sb, float[][] values)
	{
		if (values != null) sb.Append(Join(values, v => v == null ? string.Empty : Join(v, Text)));
	}

	public static void AppendSpecial(this StringBuilder sb, int[] values)
	{
		if (values != null) sb.Append(Join(values, Text));
	}

	public static void AppendSpecial(this StringBuilder sb, bool[] values)
	{
		if (values != null) sb.Append(Join(values, v => v ? "1" : "0"));
	}

	public static void AppendSpecial(this StringBuilder sb, Dictionary<string, int> values)
	{
		if (values != null) sb.Append(Join(values.Keys.OrderBy(k => k, StringComparer.Ordinal), k => k + ":" + Text(values[k])));
	}

	public static void AppendSpecial(this StringBuilder sb, Dictionary<string, string> values)
	{
		if (values != null) sb.Append(Join(values.Keys.OrderBy(k => k, StringComparer.Ordinal), k => k + ":" + values[k]));
	}

	public static void AppendSpecial(this StringBuilder sb, HashSet<string> values)
	{
		if (values != null) sb.Append(Join(values.OrderBy(k => k, StringComparer.Ordinal), k => k));
	}

	public static void AppendSpecial(this StringBuilder sb, List<List<int>> values)
	{
		if (values != null) sb.Append(Join(values, v => v == null ? string.Empty : Join(v, Text)));
	}

	static string Join<T>(IEnumerable<T> values, Func<T, string> text)
	{
		return "[" + string.Join(";", values.Select(text)) + "]";
	}

	static string Text(float value)
	{
		return value.ToString("R", CultureInfo.InvariantCulture);
	}

	static string Text(int value)
	{
		return value.ToString(CultureInfo.InvariantCulture);
	}
	#endregion

	#region encoding
	public static byte[] GetBytes(string s)
	{
		return Encoding.UTF8.GetBytes(s);
	}

	public static string GetString(byte[] bytes)
	{
		return Encoding.UTF8.GetString(bytes);
	}

	public static string ToBase64(byte[] bytes)
	{
		return Convert.ToBase64String(bytes);
	}

	public static string Base64Encode(string plain)
	{
		if (plain == null)
			return null;
		return ToBase64(GetBytes(plain));
	}

	public static string Base64Decode(string encoded)
	{
		return GetString(Convert.FromBase64String(encoded));
	}

	// Null when the text is not base64.
	public static byte[] Base64DecodeIntoBytes(string encoded)
	{
		try
		{
			return Convert.FromBase64String(encoded);
		}
		catch (FormatException)
		{
			return null;
		}
	}

	// Null when the text does not parse as a T.
	public static T ParseJson<T>(string json) where T : class
	{
		try
		{
			return JsonReader.Deserialize<T>(json);
		}
		catch (Exception)
		{
			return null;
		}
	}
	#endregion

	public static bool IsSet(DateTime value)
	{
		return value != default(DateTime);
	}

	public static bool ValidateMessage(string expected, string received, string context)
	{
		if (expected == received)
			return true;

		ConsoleLog.instance.AddMessage("ValidateMessage failed: " + context + ", " + expected + " vs " + received, false);
		return false;
	}

	public static void ChangeLayer(GameObject go, int layer)
	{
		go.layer = layer;
		for (int i = 0; i < go.transform.childCount; i++)
		{
			ChangeLayer(go.transform.GetChild(i).gameObject, layer);
		}
	}

	// The sprite is drawn for the camera's native resolution; it is scaled evenly until it covers
	// what the camera shows on this screen.
	public static void Expand(tk2dSprite sprite)
	{
		tk2dCamera cam = tk2dCamera.Instance;
		Rect extents = cam.ScreenExtents;
		float scale = Mathf.Max(extents.width / cam.nativeResolutionWidth, extents.height / cam.nativeResolutionHeight);
		sprite.scale = new Vector3(scale, scale, 1f);
	}

	public static string GetClientDebugInfo()
	{
		StringBuilder sb = new StringBuilder();
		sb.AppendLine("device: " + DeviceId);
		sb.AppendLine("os: " + SystemInfo.operatingSystem);
		sb.AppendLine("screen: " + Screen.width + "x" + Screen.height);
		sb.AppendLine("data version: " + DataPersister.GAME_VERSION);
		return sb.ToString();
	}

	public static string GetAppStoreLink()
	{
		return "market://details?id=" + Application.bundleIdentifier;
	}

	public static void SendFeedback(string subject, string body)
	{
		Application.OpenURL("mailto:?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body));
	}
}
