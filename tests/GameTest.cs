using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine stand-in keeps its scene in static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty scene, with the example's scenes registered.</summary>
public abstract class GameTest : IDisposable
{
	protected MatchmakingServer Server;
	readonly List<Process> _children = new List<Process>();

	protected GameTest()
	{
		Host.Empty();
		Scenes.Register();
	}

	public void Dispose()
	{
		foreach (Process child in _children) child.Kill(true);
		Host.Empty();
		Server?.Dispose();
	}

	protected static void Run(int frames)
	{
		for (int i = 0; i < frames; i++) Host.Frame();
	}

	protected static void RunUntil(Func<bool> condition, double seconds = 20)
	{
		var clock = Stopwatch.StartNew();
		while (!condition())
		{
			Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
			Host.Frame();
			Thread.Sleep(1);
		}
	}

	protected static GameObject Root(string name) => Host.Roots.First(r => r.name == name);

	protected static object Call(object target, string method, params object[] arguments) =>
		target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, arguments);

	/// <summary>"Hole in the Ground" without its AutoConnect, so nothing goes online.</summary>
	protected static void OfflinePearl()
	{
		Scenes.HoleInTheGround();
		Root("AutoConnect").SetActive(false);
	}

	protected void StartServer()
	{
		Server = new MatchmakingServer(0);
		Environment.SetEnvironmentVariable("MATCHMAKING_SERVER", "127.0.0.1:" + Server.Port);
	}

	/// <summary>The game as it starts, alone in a match on this test's server, its player standing on the pearl.</summary>
	protected Player StartGame()
	{
		StartServer();
		SceneManager.LoadScene("Hole in the Ground");
		RunUntil(() => PlayerManager.HasInstance && PlayerManager.LocalPlayer != null && PlayerManager.LocalPlayer.Movement.IsGrounded);
		return PlayerManager.LocalPlayer;
	}

	/// <summary>Another game, run by the example in a child process, on this test's server.</summary>
	protected Process StartChild(params string[] arguments)
	{
		var info = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
		info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Example.dll"));
		foreach (string argument in arguments) info.ArgumentList.Add(argument);
		info.Environment["MATCHMAKING_SERVER"] = "127.0.0.1:" + Server.Port;
		Process child = Process.Start(info);
		child.BeginOutputReadLine();
		_children.Add(child);
		return child;
	}
}
