// The start: plays the host's part for the game's first scene on the engine stand-in, then prints the game's log.
using UnityEngine;

static class Program
{
	static void Main()
	{
		EngineHost.Reset();
		EngineHost.SetScreenSize(640, 960);

		// The objects the first scene holds.
		new GameObject("ConsoleLog").AddComponent<ConsoleLog>();
		new GameObject("CDServer").AddComponent<CDServer>();
		new GameObject("Initialiser").AddComponent<Initialiser>();

		EngineHost.RunSeconds(5f);
		EngineHost.ApplicationQuit();
		System.Console.WriteLine(ConsoleLog.instance.GetLogDump());
	}
}
