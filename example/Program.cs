// The host's stand-in: loads a scene (by default "Hole in the Ground"), runs frames at the fixed step
// in real time, reads commands from standard input and prints the GUI text and the logs.
// With --server it runs only the matchmaking server stand-in, on MATCHMAKING_SERVER's port.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

// Two threads feed the main loop. A reader thread turns each line of standard input into a queued
// command. Each frame, the loop takes commands until it reaches a wait, then steps the host once
// and prints the GUI text only when it changed. It then sleeps as long as it is ahead of real
// time.
if (args.Contains("--server"))
{
	string address = Environment.GetEnvironmentVariable("MATCHMAKING_SERVER") ?? "127.0.0.1:7777";
	// Only the part after the first colon is used, as the port; the server always listens on
	// loopback whatever host the variable names.
	using var server = new MatchmakingServer(int.Parse(address.Split(':')[1]));
	Console.WriteLine($"Matchmaking server on 127.0.0.1:{server.Port}; 'quit' or Ctrl+C stops it");
	// When standard input ends, the loop falls through to an endless sleep, so the server keeps
	// running until the process is killed.
	while (Console.ReadLine() is string line)
		if (line.Trim() == "quit") return;
	Thread.Sleep(Timeout.Infinite);
}

Scenes.Register();
SceneManager.LoadScene(args.FirstOrDefault(a => !a.StartsWith("--")) ?? "Hole in the Ground");

var commands = new ConcurrentQueue<string>();
new Thread(() =>
{
	while (Console.ReadLine() is string line) commands.Enqueue(line);
	// Closed input becomes a quit, so the main loop ends instead of waiting forever.
	commands.Enqueue("quit");
}) { IsBackground = true }.Start();

var clock = Stopwatch.StartNew();
string gui = "";
int waitFrames = 0;
for (long frame = 1; ; frame++)
{
	// A pending wait stops the draining. For example, "wait 3" lets three frames run before the
	// next command is taken.
	while (waitFrames == 0 && commands.TryDequeue(out string line))
	{
		// The rest of the line is kept whole for click and type labels, and is also split into
		// numbers for key, mouse and wait.
		string[] words = line.Trim().Split(' ', 2);
		string rest = words.Length > 1 ? words[1] : "";
		string[] numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// The invariant culture makes "0.5" parse on any locale; a missing value takes the
		// fallback.
		float Number(int i, float fallback) => numbers.Length > i ? float.Parse(numbers[i], CultureInfo.InvariantCulture) : fallback;
		try
		{
			switch (words[0])
			{
				case "": break;
				case "click": Host.Click(rest); break;
				case "type": Host.Type(rest); break;
				// Key names match case-insensitively; the optional second number is how many
				// frames the key is held, 1 by default.
				case "key": Host.Press(Enum.Parse<KeyCode>(numbers[0], true), (int)Number(1, 1)); break;
				case "mouse": Host.MoveMouse(Number(0, 0), Number(1, 0)); break;
				case "release": Host.ReleaseMouse(); break;
				case "wait": waitFrames = (int)Number(0, 1); break;
				case "look": Look(); break;
				case "quit": return;
				default: throw new FormatException();
			}
		}
		catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
		{
			Console.WriteLine($"Can't do '{line}': click LABEL, type TEXT, key K [FRAMES] (K: {string.Join(", ", Enum.GetNames<KeyCode>())}), mouse DX DY, release, wait FRAMES, look, quit");
		}
	}
	if (waitFrames > 0) waitFrames--;

	Host.Frame();
	if (Host.GuiText != gui) Console.WriteLine($"--- GUI ---\n{gui = Host.GuiText}\n-----------");

	// The target is frame times step in ms. With a 0.02 s step, frame 50 targets 1000 ms; if 980
	// ms have passed it sleeps 20 ms. A late frame sleeps not at all, so the loop catches up.
	int ahead = (int)(frame * Time.deltaTime * 1000 - clock.ElapsedMilliseconds);
	if (ahead > 0) Thread.Sleep(ahead);
}

static void Look()
{
	foreach (GameObject root in Host.Roots)
		Console.WriteLine($"object {root.name} at {root.transform.position}, {root.transform.childCount} children");
	// The lobby scene has no PlayerManager, so players are listed only when one exists.
	if (PlayerManager.HasInstance)
		foreach (Player player in PlayerManager.AllPlayers)
			Console.WriteLine($"player {player.name} at {player.Movement.transform.position} ({player.Movement.transform.position.magnitude:F2} from the centre), grounded {player.Movement.IsGrounded}");
	foreach (AudioSource source in Host.Roots.SelectMany(r => r.GetComponentsInChildren<AudioSource>()).Where(s => s.isPlaying))
		Console.WriteLine($"playing {source.clip.name} at volume {source.volume:F2}");
	if (Scenes.Mixer != null && Scenes.Mixer.GetFloat("BiomeVolume", out float biomeVolume))
		Console.WriteLine($"BiomeVolume {biomeVolume:F1} dB");
}
