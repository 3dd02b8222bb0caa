// Plain stand-in for the matchmaking server (a game's server, which is not rebuilt here). It listens
// on 127.0.0.1 only, keeps matches and their members, gives player IDs, relays spawns, states and
// departures between the members of one match, and answers pings. No persistence, no accounts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public sealed class MatchmakingServer : IDisposable
{
	sealed class Peer { public Stream Stream; public int Id; public string Name; public Room Room; }
	sealed class Room { public string Name; public int Max; public readonly List<Peer> Members = new List<Peer>(); public readonly List<(Peer owner, byte[] spawn)> Spawns = new List<(Peer, byte[])>(); }

	readonly TcpListener _listener;
	readonly Dictionary<string, Room> _matches = new Dictionary<string, Room>();
	readonly Stopwatch _clock = Stopwatch.StartNew();
	int _nextId;

	public int Port { get; }

	/// <summary>Port 0 takes any free port.</summary>
	public MatchmakingServer(int port)
	{
		_listener = new TcpListener(IPAddress.Loopback, port);
		_listener.Start();
		Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
		new Thread(Accept) { IsBackground = true }.Start();
	}

	public void Dispose() => _listener.Stop();

	void Accept()
	{
		try
		{
			while (true)
			{
				TcpClient client = _listener.AcceptTcpClient();
				new Thread(() => Serve(client)) { IsBackground = true }.Start();
			}
		}
		catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { }
	}

	void Serve(TcpClient client)
	{
		client.NoDelay = true;
		var peer = new Peer();
		try
		{
			peer.Stream = client.GetStream();
			while (Wire.Receive(peer.Stream) is BinaryReader r)
				lock (_matches) Handle(peer, r);
		}
		catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException) { }
		lock (_matches) Leave(peer);
		client.Close();
	}

	void Handle(Peer peer, BinaryReader r)
	{
		switch ((Msg)r.ReadByte())
		{
			case Msg.Hello:
				peer.Id = ++_nextId;
				peer.Name = r.ReadString();
				Send(peer, Msg.Welcome, w => { w.Write(peer.Id); w.Write(_clock.Elapsed.TotalSeconds); });
				SendMatches(peer);
				break;
			case Msg.List:
				SendMatches(peer);
				break;
			case Msg.Create:
			{
				string name = r.ReadString();
				int max = r.ReadInt32();
				if (_matches.ContainsKey(name)) Send(peer, Msg.Error, w => w.Write($"A match named {name} exists already"));
				else Enter(peer, _matches[name] = new Room { Name = name, Max = max });
				break;
			}
			case Msg.Join:
			{
				string name = r.ReadString();
				if (!_matches.TryGetValue(name, out Room room)) Send(peer, Msg.Error, w => w.Write($"There is no match named {name}"));
				else if (room.Members.Count >= room.Max) Send(peer, Msg.Error, w => w.Write($"The match {name} is full"));
				else Enter(peer, room);
				break;
			}
			case Msg.Leave:
				Leave(peer);
				break;
			case Msg.Spawn when peer.Room != null:
			{
				byte[] rest = r.Rest();
				Action<BinaryWriter> spawn = w => { w.Write(peer.Id); w.Write(rest); };
				peer.Room.Spawns.Add((peer, Frame(spawn)));
				foreach (Peer other in peer.Room.Members.Where(m => m != peer)) Send(other, Msg.Spawn, spawn);
				break;
			}
			case Msg.State when peer.Room != null:
			{
				byte[] rest = r.Rest();
				foreach (Peer other in peer.Room.Members.Where(m => m != peer)) Send(other, Msg.State, w => { w.Write(peer.Id); w.Write(rest); });
				break;
			}
			case Msg.Ping:
			{
				double sent = r.ReadDouble();
				Send(peer, Msg.Pong, w => { w.Write(sent); w.Write(_clock.Elapsed.TotalSeconds); });
				break;
			}
		}
	}

	static byte[] Frame(Action<BinaryWriter> write)
	{
		var buffer = new MemoryStream();
		write(new BinaryWriter(buffer));
		return buffer.ToArray();
	}

	void Enter(Peer peer, Room room)
	{
		Leave(peer);
		room.Members.Add(peer);
		peer.Room = room;
		Send(peer, Msg.Joined, w => { w.Write(room.Name); w.Write(room.Max); WriteMembers(w, room); });
		SendMembers(room, peer);
		foreach (var spawn in room.Spawns) Send(peer, Msg.Spawn, w => w.Write(spawn.spawn));
	}

	void Leave(Peer peer)
	{
		Room room = peer.Room;
		if (room == null) return;
		peer.Room = null;
		room.Members.Remove(peer);
		room.Spawns.RemoveAll(s => s.owner == peer);
		if (room.Members.Count == 0) _matches.Remove(room.Name);
		else SendMembers(room, null);
	}

	void SendMembers(Room room, Peer except)
	{
		foreach (Peer member in room.Members.Where(m => m != except)) Send(member, Msg.Members, w => WriteMembers(w, room));
	}

	static void WriteMembers(BinaryWriter w, Room room)
	{
		w.Write(room.Members.Count);
		foreach (Peer member in room.Members) { w.Write(member.Id); w.Write(member.Name); }
	}

	void SendMatches(Peer peer) => Send(peer, Msg.Matches, w =>
	{
		w.Write(_matches.Count);
		foreach (Room room in _matches.Values) { w.Write(room.Name); w.Write(room.Members.Count); w.Write(room.Max); }
	});

	static void Send(Peer peer, Msg type, Action<BinaryWriter> write)
	{
		try { Wire.Send(peer.Stream, type, write); }
		catch (Exception e) when (e is IOException || e is ObjectDisposedException) { }
	}
}
