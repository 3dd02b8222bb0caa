// Small replacement of the Framework's network types, in the global namespace as the game's scripts
// use them: player IDs, matches, network behaviours and singletons, and the state stream.
using System;
using System.IO;
using UnityEngine;

public enum NetworkState { Offline_Disconnected, Offline_Connected, Online_Connected, InMatch }

public enum NetworkMode { Local, Online }

public struct Match
{
	public string Name;
	public int NumPlayers, MaxPlayers;
	public bool HasOpenSlot => NumPlayers < MaxPlayers;
}

/// <summary>A player as the matchmaking server knows it; ID 0 is no player.</summary>
public struct PlayerID
{
	public readonly int ID;
	public readonly string Name;

	public PlayerID(int id, string name) { ID = id; Name = name; }

	public bool IsNone => ID == 0;
	public bool IsPlayer => ID > 0;
	public bool IsLocal => IsPlayer && ID == Network.LocalPlayer.ID;

	public static bool operator ==(PlayerID a, PlayerID b) => a.ID == b.ID;
	public static bool operator !=(PlayerID a, PlayerID b) => a.ID != b.ID;
	public override string ToString() => IsNone ? "None" : $"{ID} ({Name})";
}

public class NetworkBehaviour : MonoBehaviour
{
	internal PlayerID owner;

	/// <summary>The player whose client made this object through Network.Instantiate; None for scene objects.</summary>
	public PlayerID Owner => owner;
	public bool IsLocal => owner.IsLocal;
	/// <summary>This client drives the object: it is owned here, or by nobody.</summary>
	public bool IsMine => owner.IsLocal || owner.IsNone;

	protected virtual void SendNetworkState(DataStream stream) { }
	protected virtual void RecieveNetworkState(DataStream stream, double timestamp) { }

	internal void Send(DataStream stream) => SendNetworkState(stream);
	internal void Receive(DataStream stream, double timestamp) => RecieveNetworkState(stream, timestamp);
}

public class NetworkSingleton<T> : NetworkBehaviour where T : NetworkSingleton<T>
{
	protected static T _instance;

	public static T Instance => _instance != null ? _instance : throw new UnityException($"There is no {typeof(T).Name}");
	public static bool HasInstance => _instance != null;

	void Awake() => _instance = (T)this;
}

/// <summary>A network state in bytes: written by the owner's behaviour, read in the same order by its copies.</summary>
public class DataStream
{
	readonly MemoryStream _buffer;
	long _read;
	readonly BinaryWriter _writer;
	readonly BinaryReader _reader;

	public DataStream() : this(new byte[0]) { }

	public DataStream(byte[] data)
	{
		_buffer = new MemoryStream();
		_buffer.Write(data, 0, data.Length);
		_writer = new BinaryWriter(_buffer);
		_reader = new BinaryReader(_buffer);
	}

	public void Write(byte value) => _writer.Write(value);
	public void Write(Vector3 value) => _writer.Write(value);
	public void Write(Quaternion value) => _writer.Write(value);

	/// <summary>Reads from where the last read ended; writes go on at the end.</summary>
	public T Read<T>()
	{
		long end = _buffer.Position;
		_buffer.Position = _read;
		try
		{
			if (typeof(T) == typeof(byte)) return (T)(object)_reader.ReadByte();
			if (typeof(T) == typeof(Vector3)) return (T)(object)_reader.ReadVector3();
			if (typeof(T) == typeof(Quaternion)) return (T)(object)_reader.ReadQuaternion();
			throw new NotSupportedException(typeof(T).Name);
		}
		finally
		{
			_read = _buffer.Position;
			_buffer.Position = end;
		}
	}

	internal byte[] ToArray() => _buffer.ToArray();
}

/// <summary>The messages between the clients and the matchmaking server, each framed by its length.</summary>
internal enum Msg : byte { Hello, Welcome, List, Matches, Create, Join, Joined, Members, Leave, Spawn, State, Ping, Pong, Error }

internal static class Wire
{
	public static void Write(this BinaryWriter w, Vector3 v) { w.Write(v.x); w.Write(v.y); w.Write(v.z); }
	public static void Write(this BinaryWriter w, Quaternion q) { w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); }
	public static Vector3 ReadVector3(this BinaryReader r) => new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
	public static Quaternion ReadQuaternion(this BinaryReader r) => new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
	public static byte[] Rest(this BinaryReader r) => r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position));

	public static void Send(Stream stream, Msg type, Action<BinaryWriter> write)
	{
		var payload = new MemoryStream();
		var w = new BinaryWriter(payload);
		w.Write((byte)type);
		write?.Invoke(w);
		byte[] bytes = payload.ToArray();
		lock (stream)
		{
			stream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
			stream.Write(bytes, 0, bytes.Length);
		}
	}

	/// <summary>The next message, or null once the other side has closed.</summary>
	public static BinaryReader Receive(Stream stream)
	{
		byte[] length = new byte[4];
		if (!Fill(stream, length)) return null;
		byte[] bytes = new byte[BitConverter.ToInt32(length, 0)];
		return Fill(stream, bytes) ? new BinaryReader(new MemoryStream(bytes)) : null;
	}

	static bool Fill(Stream stream, byte[] buffer)
	{
		for (int read = 0, n; read < buffer.Length; read += n)
			if ((n = stream.Read(buffer, read, buffer.Length - read)) == 0) return false;
		return true;
	}
}
