using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using UnityEngine;
using Xunit;

public class ReportingTests : GameTest
{
	const string Pic = "http://cdn.example/friend_32x16.png";
	HttpListener _versionFile;

	public override void Dispose()
	{
		_versionFile?.Close();
		base.Dispose();
	}

	List<JsonNode> Events(string sub6) => Posts("events").Where(e => ((string)e["json"]["sub6"] ?? "").StartsWith(sub6)).ToList();

	static TrackingEvent Play(int val) => new TrackingEvent(TrackingEventCategory.play) { sub6 = "job", val = val };

	// An event queued before the save data is loaded waits; the next one sends it first. Each is stamped with the
	// player's guid, messenger id and age, encrypted into the post data and posted.
	[Fact]
	public void EventsArePostedStampedOnceTheSaveIsLoaded()
	{
		StartServer();
		StartApp();
		Assert.True(EngineHost.RunUntil(() => DataPersister.instance != null, 5f));
		TrackingEvent early = Play(1);
		CDServer.instance.UploadUserEvent(early);
		Assert.EndsWith("not loaded yet.\nGenericQueueHandler: processed item. status(False) item(" + early + ")\n", Log);
		Assert.True(EngineHost.RunUntil(() => DataPersister.instance._loadedData && DataPersister.instance._TangoUserId != null, 5f));

		CDServer.instance.UploadUserEvent(Play(2));
		RunSeconds(1f);

		List<JsonNode> sent = Events("job");
		Assert.Equal(new[] { 1.0, 2.0 }, sent.Select(e => (double)e["json"]["val"]));
		string guid = DataPersister.instance._data.guid;
		Assert.All(sent, e => Assert.True((bool)e["hashValid"] && (string)e["guid"] == guid && (string)e["json"]["playerGuid"] == guid));
		Assert.Equal(DataPersister.instance._TangoUserId, (string)sent[1]["json"]["playerSnId"]);
		double age = ((DateTime)sent[0]["received"] - (DateTime)sent[0]["json"]["createdDate"]).TotalSeconds;
		Assert.True(Math.Abs((int)sent[0]["json"]["secondsAgo"] - age) <= 1);
		Assert.Empty(Exceptions);
	}

	// A failed post keeps the event at the head of the queue; pausing saves the queue, the next start loads it and the
	// next event sends it first; once sent the queue is empty.
	[Fact]
	public void AFailedEventIsKeptAcrossARestartAndSentFirst()
	{
		Boot();
		CDServer.instance.UploadUserEvent(Play(1));
		RunSeconds(1f);
		EngineHost.ApplicationPause(true);
		Assert.Contains(QueuedTrackingEvents(), e => (string)e["sub6"] == "job");

		StartServer();
		Restart();
		CDServer.instance.UploadUserEvent(Play(2));
		RunSeconds(2f);
		Assert.Equal(new[] { 1.0, 2.0 }, Events("job").Select(e => (double)e["json"]["val"]));
		EngineHost.ApplicationPause(true);
		Assert.Empty(QueuedTrackingEvents());
	}

	// The queue holds at most 500 events: later ones are dropped. A full queue is still sent when the next event comes.
	[Fact]
	public void TheQueueDropsEventsPast500()
	{
		Boot();
		for (int i = 0; i < 600; i++)
			CDServer.instance.UploadUserEvent(Play(i));
		EngineHost.ApplicationPause(true);
		JsonNode[] saved = QueuedTrackingEvents();
		Assert.Equal(500, saved.Length);
		Assert.DoesNotContain(saved, e => (double)e["val"] == 599);

		StartServer();
		Restart();
		CDServer.instance.UploadUserEvent(Play(600));
		RunSeconds(20f);
		Assert.Contains(Events("job"), e => (double)e["json"]["val"] == 0);
		EngineHost.ApplicationPause(true);
		Assert.Empty(QueuedTrackingEvents());
	}

	// The player's data is posted once the save is loaded; a failed post is tried again a minute or two later, and
	// the log remembers the upload so the next start does not send it again.
	[Fact]
	public void UserDataIsSentOnceAndRetriedAfterAFailure()
	{
		NoMessengerAccount();
		Boot();
		StartServer();
		RunSeconds(50f);
		Assert.Empty(Posts("users"));
		RunSeconds(75f);
		JsonNode user = Assert.Single(Posts("users"));
		Assert.Equal(DataPersister.instance._data.guid, (string)user["json"]["guid"]);
		Assert.True(DataPersister.instance._log.uploadedUserData);

		EngineHost.ApplicationPause(true);
		Restart();
		RunSeconds(2f);
		Assert.Single(Posts("users"));
	}

	// An exception reaches the console log's callback: the log is dumped to the server (client info first) and the
	// error is tracked. A second exception within ten minutes is tracked but not dumped again.
	[Fact]
	public void ExceptionsDumpTheLogAtMostEveryTenMinutes()
	{
		StartServer();
		Boot();
		for (int i = 0; i < 2; i++)
		{
			CDServer.instance.gameObject.SendMessage("UnloadProfilePic", "http://cdn.example/never-loaded.png");
			RunSeconds(1f);
		}

		JsonNode dump = Assert.Single(Posts("logs"));
		Assert.Equal("1", (string)dump["isError"]);
		string log = (string)dump["log"];
		Assert.StartsWith("\n\nlog dump size: ", log);
		Assert.True(log.IndexOf("device: " + SystemInfo.deviceUniqueIdentifier) < log.IndexOf("at CDServer.UnloadProfilePic"));
		List<JsonNode> errors = Events("NullReferenceException");
		Assert.Equal(2, errors.Count);
		Assert.All(errors, e => Assert.Equal("error", (string)e["json"]["sub1"]));
		Assert.All(Posts("logs").Concat(Posts("events")), p => Assert.True((bool)p["hashValid"]));
	}

	// The version file "required,optional" is compared with the game's version.
	[Fact]
	public void TheVersionCheckFlagsARequiredUpgrade()
	{
		StartServer().RequiredVersion = DataPersister.GAME_VERSION + 1;
		Boot();
		var answers = new List<bool>();
		CDServer.instance.GetLatestVersion(answers.Add);
		RunSeconds(1f);
		Assert.Equal(new[] { true }, answers);
		Assert.True(CDServer.instance._connected);
		Assert.True(CDServer.instance._needsUpgradeRequired);
		Assert.False(CDServer.instance._needsUpgradeOptional);
		Assert.Empty(EtceteraAndroid.Alerts);
	}

	// No answer or a malformed one is a failure, shown as the connection alert.
	[Theory]
	[InlineData(null)]
	[InlineData("")]
	[InlineData("0006,006")]
	[InlineData("6")]
	[InlineData("x,6")]
	[InlineData("6,x")]
	public void AFailedVersionCheckShowsTheConnectionAlert(string answer)
	{
		if (answer != null)
			ServeVersionFile(answer);
		Boot();
		var answers = new List<bool>();
		CDServer.instance.GetLatestVersion(answers.Add);
		RunSeconds(1f);
		Assert.Equal(new[] { false }, answers);
		Assert.False(CDServer.instance._connected);
		Assert.Equal("Internet Connection Required", Assert.Single(EtceteraAndroid.Alerts).Title);
	}

	void ServeVersionFile(string text)
	{
		var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		_versionFile = new HttpListener();
		_versionFile.Prefixes.Add("http://127.0.0.1:" + port + "/");
		_versionFile.Start();
		new Thread(() =>
		{
			try
			{
				while (true)
				{
					HttpListenerResponse r = _versionFile.GetContext().Response;
					byte[] b = Encoding.UTF8.GetBytes(text);
					r.OutputStream.Write(b, 0, b.Length);
					r.Close();
				}
			}
			catch (Exception) { }
		}) { IsBackground = true }.Start();
		Environment.SetEnvironmentVariable("GAME_HOST_MAP", "cdn.example=127.0.0.1:" + port);
	}

	static tk2dSpriteFromTexture Sprite(string name)
	{
		var go = new GameObject(name);
		go.AddComponent<tk2dSprite>();
		return go.AddComponent<tk2dSpriteFromTexture>();
	}

	// An empty url loads the default picture; its sprite is applied to the asking sprite scaled to the size asked for,
	// then the callback runs.
	[Fact]
	public void AProfilePicIsDownloadedAndApplied()
	{
		StartServer();
		Boot();
		tk2dSpriteFromTexture pic = Sprite("friend");
		int calls = 0;
		CDServer.instance.LoadProfilePic("", pic, () => calls++, 57f, 57f);
		RunSeconds(2f);

		Transform cache = GameObject.Find("ProfilePics").transform.GetChild(0);
		Assert.Equal(CDServer.VERSION_HOST + "/FD_192x192.png", cache.name);
		tk2dSprite cached = cache.GetComponent<tk2dSprite>();
		tk2dSprite shown = pic.GetComponent<tk2dSprite>();
		Assert.NotNull(cached.Collection);
		Assert.Same(cached.Collection, shown.Collection);
		Assert.Equal(new Vector3(57f / 192f, 57f / 192f, 1f), shown.scale);
		Assert.True(calls > 0);
	}

	// Two users of one url share one download; the picture is freed when the last use goes.
	[Fact]
	public void AProfilePicSharedByTwoUsersIsFreedAfterBoth()
	{
		StartServer();
		Boot();
		tk2dSpriteFromTexture a = Sprite("a"), b = Sprite("b");
		CDServer.instance.LoadProfilePic(Pic, a, null, 64f, 64f);
		CDServer.instance.LoadProfilePic(Pic, b, null, 32f, 32f);
		RunSeconds(2f);
		Transform pics = GameObject.Find("ProfilePics").transform;
		Assert.Equal(1, pics.childCount);
		Assert.Equal(new Vector3(2f, 4f, 1f), a.GetComponent<tk2dSprite>().scale);
		Assert.Equal(new Vector3(1f, 2f, 1f), b.GetComponent<tk2dSprite>().scale);

		CDServer.instance.UnloadProfilePic(Pic);
		RunSeconds(0.1f);
		Assert.Equal(1, pics.childCount);
		CDServer.instance.UnloadProfilePic(Pic);
		RunSeconds(0.1f);
		Assert.Equal(0, pics.childCount);
	}

	// All pictures can be unloaded, before any was loaded too; a picture asked for again afterwards is loaded again.
	[Fact]
	public void AllProfilePicsCanBeUnloadedAndLoadedAgain()
	{
		StartServer();
		Boot();
		CDServer.instance.UnloadAllProfilePics();
		CDServer.instance.LoadProfilePic(Pic, Sprite("a"), null, 64f, 64f);
		RunSeconds(2f);

		CDServer.instance.UnloadAllProfilePics();
		tk2dSpriteFromTexture b = Sprite("b");
		CDServer.instance.LoadProfilePic(Pic, b, null, 32f, 32f);
		RunSeconds(2f);
		Assert.Equal(new Vector3(1f, 2f, 1f), b.GetComponent<tk2dSprite>().scale);
		Assert.Empty(Exceptions);
	}

	// The console log keeps the last 200 messages; the dump puts the size notes and the client info before them and
	// cuts the messages to 50000 bytes (2 a character).
	[Fact]
	public void TheConsoleLogKeepsTheLast200MessagesAndCutsTheDump()
	{
		Boot();
		for (int i = 0; i < 250; i++)
			ConsoleLog.instance.AddMessage("message " + i.ToString("D3") + new string('.', 200));
		string dump = ConsoleLog.instance.GetLogDump();

		Assert.StartsWith("\n\nlog dump size: " + 200 * 212 * 2, dump);
		Assert.Contains("log dump was greater than maxSize", dump);
		Assert.Contains("new size: 50000", dump);
		int info = dump.IndexOf(HelperMethods.GetClientDebugInfo());
		Assert.True(info > 0 && info < dump.IndexOf("message "));
		Assert.DoesNotContain("message 049", dump);
		Assert.EndsWith("message 249" + new string('.', 200) + Environment.NewLine, dump);
		Assert.Equal(25000, dump.Substring(dump.IndexOf("=\n", info) + 2).Length);
	}
}
