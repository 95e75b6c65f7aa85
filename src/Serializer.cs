using System;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// Binary save stream. Every save routine makes the same calls to read and to write: each call
/// writes the current value, or overwrites it with the next value read. The stream starts with the
/// format version as one byte, so Version is known before Game.Serialize runs.
/// </summary>
public class Serializer
{
	private readonly Stream stream;
	private readonly BinaryReader reader;
	private readonly BinaryWriter writer;

	/// <summary>
	/// Writing writes the version header (Game.SerialVersion); reading reads it back.
	/// </summary>
	public Serializer(Stream stream, bool writing)
	{
		this.stream = stream;
		if (writing)
		{
			writer = new BinaryWriter(stream, Encoding.UTF8, true);
			Version = Game.SerialVersion;
			writer.Write((byte)Version);
		}
		else
		{
			reader = new BinaryReader(stream, Encoding.UTF8, true);
			Version = reader.ReadByte();
		}
	}

	public bool IsReading { get { return reader != null; } }
	public bool IsWriting { get { return writer != null; } }

	/// <summary>
	/// Writing: Game.SerialVersion. Reading: the version the stream was written with.
	/// </summary>
	public int Version { get; private set; }

	public long Position { get { return stream.Position; } }

	//////////////////////////////////////////////////////////////////////////
	// Serialize(ref x) returns true only when x was read.

	public bool Serialize(ref byte v)
	{
		if (IsWriting) { writer.Write(v); return false; }
		v = reader.ReadByte();
		return true;
	}

	private bool Serialize(ref sbyte v)
	{
		if (IsWriting) { writer.Write(v); return false; }
		v = reader.ReadSByte();
		return true;
	}

	/// <summary>
	/// Two bytes, the same width both ways.
	/// </summary>
	private bool Serialize(ref char v)
	{
		if (IsWriting) { writer.Write((ushort)v); return false; }
		v = (char)reader.ReadUInt16();
		return true;
	}

	public bool Serialize(ref short v)
	{
		if (IsWriting) { writer.Write(v); return false; }
		v = reader.ReadInt16();
		return true;
	}

	public bool Serialize(ref ushort v)
	{
		if (IsWriting) { writer.Write(v); return false; }
		v = reader.ReadUInt16();
		return true;
	}

	public bool Serialize(ref int v)
	{
		if (IsWriting) { writer.Write(v); return false; }
		v = reader.ReadInt32();
		return true;
	}

	public bool Serialize(ref uint v)
	{
		if (IsWriting) { writer.Write(v); return false; }
		v = reader.ReadUInt32();
		return true;
	}

	public bool Serialize(ref float v)
	{
		if (IsWriting) { writer.Write(v); return false; }
		v = reader.ReadSingle();
		return true;
	}

	/// <summary>
	/// A length of UTF-8 bytes plus one, 0 for null, then the bytes.
	/// </summary>
	public bool Serialize(ref string v)
	{
		if (IsWriting)
		{
			if (v == null)
			{
				writer.Write7BitEncodedInt(0);
			}
			else
			{
				byte[] bytes = Encoding.UTF8.GetBytes(v);
				writer.Write7BitEncodedInt(bytes.Length + 1);
				writer.Write(bytes);
			}
			return false;
		}
		int length = reader.Read7BitEncodedInt() - 1;
		v = length < 0 ? null : Encoding.UTF8.GetString(reader.ReadBytes(length));
		return true;
	}

	/// <summary>
	/// The length (-1 for null), then the elements. Reading replaces the array with one of the
	/// saved length.
	/// </summary>
	public bool Serialize(ref int[] v)
	{
		if (IsWriting)
		{
			writer.Write(v == null ? -1 : v.Length);
			if (v != null)
				for (int i = 0; i < v.Length; i++)
					writer.Write(v[i]);
			return false;
		}
		int length = reader.ReadInt32();
		v = length < 0 ? null : new int[length];
		for (int i = 0; i < length; i++)
			v[i] = reader.ReadInt32();
		return true;
	}

	//////////////////////////////////////////////////////////////////////////
	// SerializeInline(v): writing writes v and returns it; reading returns the value read.

	public byte SerializeInline(byte v) { Serialize(ref v); return v; }
	public sbyte SerializeInline(sbyte v) { Serialize(ref v); return v; }
	public char SerializeInline(char v) { Serialize(ref v); return v; }
	public short SerializeInline(short v) { Serialize(ref v); return v; }
	public ushort SerializeInline(ushort v) { Serialize(ref v); return v; }
	public int SerializeInline(int v) { Serialize(ref v); return v; }
	public uint SerializeInline(uint v) { Serialize(ref v); return v; }
	public float SerializeInline(float v) { Serialize(ref v); return v; }

	//////////////////////////////////////////////////////////////////////////
	// Low and medium quality encodings.

	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Whole seconds after 1970-01-01 UTC in four bytes (up to the year 2106). 0 stands for
	/// DateTime.MinValue, "no time", and so does any time not after 1970. Read back as Utc.
	/// </summary>
	public bool SerializeLQ(ref DateTime v)
	{
		uint seconds = 0;
		if (IsWriting && v > Epoch)
			seconds = (uint)Math.Min((v - Epoch).Ticks / TimeSpan.TicksPerSecond, uint.MaxValue);
		if (!Serialize(ref seconds))
			return false;
		v = seconds == 0 ? DateTime.MinValue : Epoch.AddSeconds(seconds);
		return true;
	}

	/// <summary>
	/// Whole seconds in four bytes; negative spans are 0. uint.MaxValue stands for
	/// TimeSpan.MaxValue ("never"), and so does any span of that length or more.
	/// </summary>
	public bool SerializeLQ(ref TimeSpan v)
	{
		uint seconds = 0;
		if (IsWriting && v > TimeSpan.Zero)
			seconds = (uint)Math.Min(v.Ticks / TimeSpan.TicksPerSecond, uint.MaxValue);
		if (!Serialize(ref seconds))
			return false;
		v = seconds == uint.MaxValue ? TimeSpan.MaxValue : TimeSpan.FromSeconds(seconds);
		return true;
	}

	private const float VectorLQScale = 1024f;

	/// <summary>
	/// Each axis in two bytes at 1/1024 steps, so [0, 64) survives; values outside are clamped.
	/// </summary>
	public bool SerializeLQ(ref Vector3 v)
	{
		ushort x = ToFixed(v.x, VectorLQScale), y = ToFixed(v.y, VectorLQScale), z = ToFixed(v.z, VectorLQScale);
		Serialize(ref x);
		Serialize(ref y);
		if (!Serialize(ref z))
			return false;
		v = new Vector3(x / VectorLQScale, y / VectorLQScale, z / VectorLQScale);
		return true;
	}

	private const float FloatMQScale = 1000f;

	/// <summary>
	/// Two bytes in thousandths, so [0, 65.535] survives to 0.001; values outside are clamped.
	/// </summary>
	public bool SerializeMQ(ref float v)
	{
		ushort value = ToFixed(v, FloatMQScale);
		if (!Serialize(ref value))
			return false;
		v = value / FloatMQScale;
		return true;
	}

	private static ushort ToFixed(float v, float scale)
	{
		return (ushort)Mathf.Clamp(Mathf.RoundToInt(v * scale), 0, ushort.MaxValue);
	}
}
