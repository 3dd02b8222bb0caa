// Small replacement of the Framework's networking layer: a client of the matchmaking server
// (MatchmakingServer.cs) over TCP on loopback. Messages arrive on a reader thread and are handled,
// with the sending of states, from a hidden object that lives across scene loads.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public static class Network
{
	public struct LocalMatchmakingServer { public string Address; }

	/// <summary>Local matchmaking servers take the first free port of this range, where discovery looks for them.</summary>
	const int LocalPortMin = 7780, LocalPortMax = 7789;

	sealed class NetworkObject { public GameObject GameObject; public NetworkBehaviour[] Behaviours; }
	sealed class Runner : MonoBehaviour { void Update() => Tick(); }

	static readonly Stopwatch _clock = Stopwatch.StartNew();
	static Stream _stream;
	static ConcurrentQueue<BinaryReader> _inbox = new ConcurrentQueue<BinaryReader>();
	static GameObject _runner;
	static MatchmakingServer _localServer;
	static Match[] _matches = new Match[0];
	static LocalMatchmakingServer[] _discovered = new LocalMatchmakingServer[0];
	static Task _discovery;
	static int _localId, _latency, _nextObjectId;
	static string _localName;
	static double _clockOffset, _lastList, _lastPing, _lastSend, _lastDiscovery;
	static readonly Dictionary<(int owner, int id), NetworkObject> _objects = new Dictionary<(int, int), NetworkObject>();
	static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
	static readonly List<(int owner, int id, string prefab, Vector3 position, Quaternion rotation)> _waitingSpawns = new List<(int, int, string, Vector3, Quaternion)>();

	static Network() => Host.Emptied += () =>
	{
		Disconnect();
		_localServer?.Dispose();
		_localServer = null;
		OnJoinedMatch = null;
		_prefabs.Clear();
	};

	public static event Action<Match> OnJoinedMatch;

	public static NetworkState State { get; private set; }
	public static NetworkMode Mode { get; private set; }
	public static bool IsInMatch => State == NetworkState.InMatch;
	public static string MatchName { get; private set; }
	public static int MaxPlayers { get; private set; }
	public static PlayerID[] Players { get; private set; } = new PlayerID[0];
	public static int NumPlayers => Players.Length;
	public static PlayerID LocalPlayer => new PlayerID(_localId, _localName);
	/// <summary>Seconds on the matchmaking server's clock.</summary>
	public static double SynchronizedTime => Now + _clockOffset;
	static double Now => _clock.Elapsed.TotalSeconds;

	/// <summary>Round trip to the matchmaking server in milliseconds.</summary>
	public static int GetLatency() => _latency;

	public static void Connect(bool local)
	{
		if (State != NetworkState.Offline_Disconnected) return;
		if (_runner == null)
		{
			_runner = new GameObject("Network");
			Object.DontDestroyOnLoad(_runner);
			_runner.AddComponent<Runner>();
		}
		Mode = local ? NetworkMode.Local : NetworkMode.Online;
		if (local) State = NetworkState.Offline_Connected;
		else Open(Environment.GetEnvironmentVariable("MATCHMAKING_SERVER") ?? "127.0.0.1:7777");
	}

	public static void StartLocalMatchmakingServer()
	{
		for (int port = LocalPortMin; _localServer == null && port <= LocalPortMax; port++)
		{
			try { _localServer = new MatchmakingServer(port); }
			catch (SocketException) { }
		}
		if (_localServer == null) Debug.LogError($"No free port for a matchmaking server in {LocalPortMin}-{LocalPortMax}");
		else ConnectToLocalMatchmakingServer("127.0.0.1:" + _localServer.Port);
	}

	public static LocalMatchmakingServer[] GetDiscoveredLocalMatchmakingServers() => _discovered;

	public static void ConnectToLocalMatchmakingServer(string address)
	{
		if (State == NetworkState.Offline_Connected) Open(address);
	}

	public static Match[] GetDiscoveredMatches() => _matches;

	public static void CreateMatch(string name, int maxPlayers)
	{
		if (State == NetworkState.Online_Connected) Send(Msg.Create, w => { w.Write(name); w.Write(maxPlayers); });
	}

	public static void JoinMatch(Match match)
	{
		if (State == NetworkState.Online_Connected) Send(Msg.Join, w => w.Write(match.Name));
	}

	public static void LeaveMatch()
	{
		if (!IsInMatch) return;
		Send(Msg.Leave, null);
		LeaveLocally();
		State = NetworkState.Online_Connected;
		Send(Msg.List, null);
	}

	public static void Disconnect()
	{
		LeaveLocally();
		_stream?.Close();
		_stream = null;
		_inbox = new ConcurrentQueue<BinaryReader>();
		_localId = 0;
		_matches = new Match[0];
		State = NetworkState.Offline_Disconnected;
	}

	/// <summary>
	/// Instantiates prefab here, owned by the local player from before its Awake, and a copy owned by
	/// this player on every other member's client.
	/// </summary>
	public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		_prefabs[prefab.name] = prefab;
		int id = ++_nextObjectId;
		GameObject go = Spawn(LocalPlayer, id, prefab, position, rotation);
		Send(Msg.Spawn, w => { w.Write(id); w.Write(prefab.name); w.Write(position); w.Write(rotation); });
		foreach (var spawn in _waitingSpawns.Where(s => s.prefab == prefab.name).ToList())
		{
			_waitingSpawns.Remove(spawn);
			Spawn(Member(spawn.owner), spawn.id, prefab, spawn.position, spawn.rotation);
		}
		return go;
	}

	static GameObject Spawn(PlayerID owner, int id, GameObject prefab, Vector3 position, Quaternion rotation)
	{
		var networkObject = new NetworkObject();
		networkObject.GameObject = (GameObject)Host.Clone(prefab, position, rotation, null, copy =>
		{
			networkObject.Behaviours = copy.GetComponentsInChildren<NetworkBehaviour>();
			foreach (NetworkBehaviour behaviour in networkObject.Behaviours) behaviour.owner = owner;
		});
		_objects[(owner.ID, id)] = networkObject;
		return networkObject.GameObject;
	}

	static PlayerID Member(int id) => Players.FirstOrDefault(p => p.ID == id);

	static void LeaveLocally()
	{
		foreach (NetworkObject networkObject in _objects.Values) Object.Destroy(networkObject.GameObject);
		_objects.Clear();
		_waitingSpawns.Clear();
		Players = new PlayerID[0];
		MatchName = null;
		MaxPlayers = 0;
	}

	static void Open(string address)
	{
		try
		{
			string[] parts = address.Split(':');
			var client = new TcpClient { NoDelay = true };
			client.Connect(parts[0], int.Parse(parts[1]));
			_stream = client.GetStream();
			_localName = Environment.UserName;
			Send(Msg.Hello, w => w.Write(_localName));
			// Online_Connected only once the match list has come, so the first look at it sees the matches.
			Handle(Wire.Receive(_stream));
			Handle(Wire.Receive(_stream));
		}
		catch (Exception e) when (e is SocketException || e is IOException || e is NullReferenceException)
		{
			Debug.LogError($"Could not connect to the matchmaking server at {address}: {e.Message}");
			Disconnect();
			return;
		}

		Stream stream = _stream;
		ConcurrentQueue<BinaryReader> inbox = _inbox;
		new Thread(() =>
		{
			try { while (Wire.Receive(stream) is BinaryReader r) inbox.Enqueue(r); }
			catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
			inbox.Enqueue(null);
		}) { IsBackground = true }.Start();
	}

	static void Send(Msg type, Action<BinaryWriter> write)
	{
		if (_stream == null) return;
		try { Wire.Send(_stream, type, write); }
		catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
	}

	static void Tick()
	{
		ConcurrentQueue<BinaryReader> inbox = _inbox;
		while (inbox == _inbox && inbox.TryDequeue(out BinaryReader r))
		{
			if (r != null) { Handle(r); continue; }
			Debug.LogError("Lost the connection to the matchmaking server");
			Disconnect();
		}

		if (State == NetworkState.Offline_Connected && Now - _lastDiscovery > 1 && (_discovery == null || _discovery.IsCompleted))
		{
			_lastDiscovery = Now;
			_discovery = Task.Run(() => _discovered = Discover());
		}
		if (State == NetworkState.Online_Connected && Now - _lastList > 1)
		{
			_lastList = Now;
			Send(Msg.List, null);
		}
		if (_stream != null && Now - _lastPing > 1)
		{
			_lastPing = Now;
			Send(Msg.Ping, w => w.Write(Now));
		}
		if (IsInMatch && Now - _lastSend >= 0.05)
		{
			_lastSend = Now;
			SendStates();
		}
	}

	static LocalMatchmakingServer[] Discover()
	{
		var found = new List<LocalMatchmakingServer>();
		for (int port = LocalPortMin; port <= LocalPortMax; port++)
		{
			try
			{
				using var probe = new TcpClient();
				probe.Connect("127.0.0.1", port);
				found.Add(new LocalMatchmakingServer { Address = "127.0.0.1:" + port });
			}
			catch (SocketException) { }
		}
		return found.ToArray();
	}

	static void SendStates()
	{
		foreach (var pair in _objects.Where(o => o.Key.owner == _localId && o.Value.GameObject != null))
			for (int i = 0; i < pair.Value.Behaviours.Length; i++)
			{
				var stream = new DataStream();
				pair.Value.Behaviours[i].Send(stream);
				byte[] state = stream.ToArray();
				if (state.Length == 0) continue;
				int id = pair.Key.id, index = i;
				Send(Msg.State, w => { w.Write(id); w.Write(index); w.Write(SynchronizedTime); w.Write(state.Length); w.Write(state); });
			}
	}

	static void Handle(BinaryReader r)
	{
		switch ((Msg)r.ReadByte())
		{
			case Msg.Welcome:
				_localId = r.ReadInt32();
				_clockOffset = r.ReadDouble() - Now;
				break;
			case Msg.Matches:
				_matches = new Match[r.ReadInt32()];
				for (int i = 0; i < _matches.Length; i++)
					_matches[i] = new Match { Name = r.ReadString(), NumPlayers = r.ReadInt32(), MaxPlayers = r.ReadInt32() };
				if (State != NetworkState.InMatch) State = NetworkState.Online_Connected;
				break;
			case Msg.Pong:
			{
				double sent = r.ReadDouble(), roundTrip = Now - sent;
				_latency = (int)Math.Round(roundTrip * 1000);
				_clockOffset = r.ReadDouble() + roundTrip / 2 - Now;
				break;
			}
			case Msg.Error:
				Debug.LogError(r.ReadString());
				break;
			case Msg.Joined:
				MatchName = r.ReadString();
				MaxPlayers = r.ReadInt32();
				Players = ReadMembers(r);
				State = NetworkState.InMatch;
				OnJoinedMatch?.Invoke(new Match { Name = MatchName, NumPlayers = NumPlayers, MaxPlayers = MaxPlayers });
				break;
			case Msg.Members when IsInMatch:
				Players = ReadMembers(r);
				foreach (var key in _objects.Keys.Where(k => k.owner != _localId && Member(k.owner).IsNone).ToList())
				{
					Object.Destroy(_objects[key].GameObject);
					_objects.Remove(key);
				}
				_waitingSpawns.RemoveAll(s => Member(s.owner).IsNone);
				break;
			case Msg.Spawn when IsInMatch:
			{
				int owner = r.ReadInt32(), id = r.ReadInt32();
				string prefab = r.ReadString();
				Vector3 position = r.ReadVector3();
				Quaternion rotation = r.ReadQuaternion();
				if (_prefabs.TryGetValue(prefab, out GameObject known)) Spawn(Member(owner), id, known, position, rotation);
				else _waitingSpawns.Add((owner, id, prefab, position, rotation));
				break;
			}
			case Msg.State when IsInMatch:
			{
				int owner = r.ReadInt32(), id = r.ReadInt32(), index = r.ReadInt32();
				double timestamp = r.ReadDouble();
				var state = new DataStream(r.ReadBytes(r.ReadInt32()));
				if (_objects.TryGetValue((owner, id), out NetworkObject networkObject) && networkObject.GameObject != null)
					networkObject.Behaviours[index].Receive(state, timestamp);
				break;
			}
		}
	}

	static PlayerID[] ReadMembers(BinaryReader r)
	{
		var members = new PlayerID[r.ReadInt32()];
		for (int i = 0; i < members.Length; i++) members[i] = new PlayerID(r.ReadInt32(), r.ReadString());
		return members;
	}
}
