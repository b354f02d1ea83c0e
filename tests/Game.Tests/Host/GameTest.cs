// The host's part for a test: a fresh engine, fresh game statics and an own data folder per test, the prefabs
// registered (a test may change them before Boot), the first scene booted as the start program does it, and helpers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using Newtonsoft.Json.Linq;
using UnityEngine;

public abstract class GameTest : IDisposable
{
	static Dictionary<FieldInfo, object> s_Statics;

	protected readonly List<string> Exceptions = new List<string>();
	protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	protected GameServer.Server Server;

	protected GameTest()
	{
		Directory.CreateDirectory(DataDir);
		Environment.SetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH", DataDir);
		Environment.SetEnvironmentVariable("GAME_HOST_MAP", null);
		Environment.SetEnvironmentVariable("TANGO_ACCOUNT_FILE", null);
		Fresh();
	}

	void Fresh()
	{
		EngineHost.Reset();
		ResetStatics();
		EngineHost.SetScreenSize(640, 960);
		BuildPrefabs();
	}

	// Registers the prefabs at each (re)start; a test class may override it to change them every time (it runs from the
	// base constructor, before the test class's own constructor body). A single test may instead change Prefab(path).
	protected virtual void BuildPrefabs() => Prefabs.RegisterAll();

	// The app starts again on the same data folder (fresh engine, statics and prefabs), then boots.
	protected void Restart()
	{
		Fresh();
		Boot();
	}

	public virtual void Dispose()
	{
		Server?.Stop();
		EngineHost.Reset();
		try { Directory.Delete(DataDir, true); } catch (IOException) { }
	}

	// Puts every static field of the game's types back to the value it had at the first test's start (a fresh app
	// start); arrays, lists and builders are copied so no run changes the kept values.
	static void ResetStatics()
	{
		if (s_Statics == null)
		{
			s_Statics = new Dictionary<FieldInfo, object>();
			foreach (Type t in typeof(CDGameScene).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
			{
				System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly) s_Statics[f] = Copy(f.GetValue(null));
			}
		}
		foreach (var kv in s_Statics) kv.Key.SetValue(null, Copy(kv.Value));
	}

	static object Copy(object v) => v switch
	{
		Array a => a.Clone(),
		StringBuilder b => new StringBuilder(b.ToString()),
		IList l when v.GetType().IsGenericType => Activator.CreateInstance(v.GetType(), l),
		_ => v,
	};

	// The first scene's objects, as the start program creates them; then frames until the normal or challenge game runs
	// on its built board.
	protected void Boot()
	{
		StartApp();
		Xunit.Assert.True(EngineHost.RunUntil(() => CDGameScene.instance != null && DataPersister.instance._loadedData && MainUi.instance._gameModeCurrent.gameObject.activeSelf
			&& CoinDataManager.instance._gameCoins.Count > 0, 10f), "the game did not start:\n" + Log);
		EngineHost.RunFrames(3);
	}

	// Only the first scene's objects; the frames are the test's. The exceptions the game logs are kept (Exceptions) on
	// their way to the console log's handler.
	protected void StartApp()
	{
		ConsoleLog log = new GameObject("ConsoleLog").AddComponent<ConsoleLog>();
		var handler = (Application.LogCallback)Delegate.CreateDelegate(typeof(Application.LogCallback), log, "HandleException");
		Application.RegisterLogCallback((condition, stack, type) =>
		{
			if (type == LogType.Exception) Exceptions.Add(condition + "\n" + stack);
			handler(condition, stack, type);
		});
		new GameObject("CDServer").AddComponent<CDServer>();
		new GameObject("Initialiser").AddComponent<Initialiser>();
	}

	protected static void RunSeconds(float s) => EngineHost.RunSeconds(s);
	protected static bool Click(tk2dUIItem button) => button.Click();

	// A finger put down on the world point where the main camera shows it (a frame), then lifted (a frame).
	protected static void Touch(Vector3 world, int finger = 1)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(world);
		foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
		{
			EngineHost.SetTouches(new Touch { fingerId = finger, position = new Vector2(p.x, p.y), phase = phase });
			EngineHost.Step();
		}
	}
	protected static string Log => ConsoleLog.instance.GetLogDump();
	protected static GameObject Prefab(string path) => (GameObject)Resources.Load("Prefabs/" + path);
	protected static T Prefab<T>(string path) where T : Component => Prefab(path).GetComponent<T>();

	// The backend stand-in on a free port, with the game's hosts pointed at it.
	protected GameServer.Server StartServer()
	{
		Server = new GameServer.Server();
		Server.Start(0, Path.Combine(DataDir, "server"));
		Environment.SetEnvironmentVariable("GAME_HOST_MAP", "api.example=127.0.0.1:" + Server.Port + ",cdn.example=127.0.0.1:" + Server.Port);
		return Server;
	}

	// What the backend stand-in stored under name ("events", "users", "logs"): one post a line, decoded.
	protected List<JsonNode> Posts(string name)
	{
		string p = Path.Combine(DataDir, "server", name + ".jsonl");
		return File.Exists(p) ? File.ReadAllLines(p).Select(l => JsonNode.Parse(l)).ToList() : new List<JsonNode>();
	}

	// The tracking events the game keeps in its queue file (written when the app pauses or quits).
	protected JsonNode[] QueuedTrackingEvents() => JsonNode.Parse(File.ReadAllText(Path.Combine(DataDir, "trackingEvent.vir"))).AsArray().ToArray();

	// The messenger stand-in finds no account file (until TANGO_ACCOUNT_FILE is set again): the player stays signed out,
	// unconnected (no connect bonus, a bank of at most 25 regenerates).
	protected void NoMessengerAccount() => Environment.SetEnvironmentVariable("TANGO_ACCOUNT_FILE", Path.Combine(DataDir, "none.json"));

	// The messenger account the stand-in signs in with from now on (account.json in dir, by default the data folder):
	// the player's profile and friends, or the error the sign-in answers with ("Error": n).
	protected void Account(JObject account, string dir = null)
	{
		string path = Path.Combine(dir ?? DataDir, "account.json");
		File.WriteAllText(path, account.ToString());
		Environment.SetEnvironmentVariable("TANGO_ACCOUNT_FILE", path);
	}

	protected void Account(JObject profile, IEnumerable<JObject> friends, string dir = null) =>
		Account(new JObject(new JProperty("Profile", profile), new JProperty("Friends", new JArray(friends))), dir);

	// A messenger person (last name Lee, with the app, the default photo) on the platforms.
	protected static JObject Person(string id, string name, params string[] platforms) => new JObject(new JProperty("AccountId", id), new JProperty("FirstName", name),
		new JProperty("LastName", "Lee"), new JProperty("AppInstalled", true), new JProperty("ProfilePhotoSource", "DEFAULT"), new JProperty("SupportedPlatforms", new JArray(platforms)));

	// The save files in the data folder: "Save_Log" or "Save_0".."Save_4".
	protected string SavePath(string name) => Path.Combine(DataDir, name + ".exe");
	protected void WriteSave(string name, string json) => File.WriteAllText(SavePath(name), json);
	protected void WriteSave(string name, object data) => WriteSave(name, JsonFx.Json.JsonWriter.Serialize(data));
	protected string ReadSave(string name) => File.Exists(SavePath(name)) ? File.ReadAllText(SavePath(name)) : null;
	protected T ReadSave<T>(string name) => JsonFx.Json.JsonReader.Deserialize<T>(ReadSave(name));
	// The newest save, the one the log names.
	protected PersistedData NewestSave() => ReadSave<PersistedData>("Save_" + ReadSave<PersistedDataLog>("Save_Log").fileId);
	protected string[] SaveFiles() => Directory.GetFiles(DataDir, "Save_*").Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray();
}
