// Stand-in for uLink's BitStream: a byte stream of tagged values (numbers, strings, arrays, vectors,
// view IDs, players, nested streams, enums and plain objects by their public fields) used for RPC
// arguments, initial instantiate data and the project's own packed state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace uLink
{
	public class BitStream
	{
		MemoryStream m_Buffer;
		BinaryWriter m_Writer;
		BinaryReader m_Reader;
		byte[] m_Read;

		public bool isWriting { get; private set; }
		public bool isReading { get { return !isWriting; } }
		public bool isTypeSafe { get; private set; }

		/// <summary>
		/// Every value goes out as a tag byte and a fixed-width field whatever isTypeSafe says,
		/// unlike uLink's bit-packed stream. bitCount is rounded up to whole bytes.
		/// </summary>
		public BitStream(byte[] data, int offset, int bitCount, bool isWriting, bool isTypeSafe = true)
		{
			this.isWriting = isWriting;
			this.isTypeSafe = isTypeSafe;
			if (isWriting)
			{
				m_Buffer = new MemoryStream();
				m_Writer = new BinaryWriter(m_Buffer);
			}
			else
			{
				int len = Math.Min(data == null ? 0 : data.Length - offset, (bitCount + 7) / 8);
				m_Read = new byte[Math.Max(0, len)];
				if (len > 0) Array.Copy(data, offset, m_Read, 0, len);
				m_Reader = new BinaryReader(new MemoryStream(m_Read));
			}
		}

		public BitStream(bool isTypeSafe) : this(null, 0, 0, true, isTypeSafe) { }

		/// <summary>The stream's bytes: what was written (null while nothing was), or what is read.</summary>
		public byte[] _data
		{
			get
			{
				if (!isWriting) return m_Read;
				return m_Buffer.Length == 0 ? null : m_Buffer.ToArray();
			}
		}


		public bool isEOF { get { return isWriting || m_Reader.BaseStream.Position >= m_Read.Length; } }

		public void Serialize<T>(ref T value, params object[] codecOptions)
		{
			if (isWriting) Write(value);
			else value = Read<T>();
		}

		/// <summary>
		/// codecOptions are ignored here; uLink hands them to the type's codec.
		/// </summary>
		public void Write<T>(T value, params object[] codecOptions) { WriteValue(m_Writer, value); }
		public void WriteObject(object value, params object[] codecOptions) { WriteValue(m_Writer, value); }
		public void WriteString(string value) { WriteValue(m_Writer, value); }

		public T Read<T>(params object[] codecOptions)
		{
			if (isWriting || isEOF) throw new EndOfStreamException("uLink.BitStream: nothing left to read");
			return (T)ConvertTo(ReadValue(m_Reader), typeof(T));
		}


		public bool TryRead<T>(out T value)
		{
			value = default(T);
			if (isEOF) return false;
			long at = m_Reader.BaseStream.Position;
			try { value = Read<T>(); return true; }
			catch (Exception) { m_Reader.BaseStream.Position = at; return false; }
		}

		#region wire format

		enum Tag : byte { Null, Bool, Byte, SByte, Short, UShort, Int, UInt, Long, ULong, Float, Double, String, Char,
			Bytes, Array, Vector2, Vector3, Quaternion, Color, ViewID, Player, Stream, Peer, Enum, Fields, DateTime }

		internal static void WriteValue(BinaryWriter w, object v)
		{
			switch (v)
			{
				case null: w.Write((byte)Tag.Null); return;
				case Enum e: w.Write((byte)Tag.Enum); w.Write(v.GetType().FullName); w.Write(Convert.ToInt64(e)); return;
				case bool b: w.Write((byte)Tag.Bool); w.Write(b); return;
				case byte b: w.Write((byte)Tag.Byte); w.Write(b); return;
				case sbyte b: w.Write((byte)Tag.SByte); w.Write(b); return;
				case short s: w.Write((byte)Tag.Short); w.Write(s); return;
				case ushort s: w.Write((byte)Tag.UShort); w.Write(s); return;
				case int i: w.Write((byte)Tag.Int); w.Write(i); return;
				case uint i: w.Write((byte)Tag.UInt); w.Write(i); return;
				case long l: w.Write((byte)Tag.Long); w.Write(l); return;
				case ulong l: w.Write((byte)Tag.ULong); w.Write(l); return;
				case float f: w.Write((byte)Tag.Float); w.Write(f); return;
				case double d: w.Write((byte)Tag.Double); w.Write(d); return;
				case string s: w.Write((byte)Tag.String); w.Write(s); return;
				case char c: w.Write((byte)Tag.Char); w.Write(c); return;
				case DateTime dt: w.Write((byte)Tag.DateTime); w.Write(dt.ToBinary()); return;
				case byte[] bytes: w.Write((byte)Tag.Bytes); w.Write(bytes.Length); w.Write(bytes); return;
				case Vector2 v2: w.Write((byte)Tag.Vector2); w.Write(v2.x); w.Write(v2.y); return;
				case Vector3 v3: w.Write((byte)Tag.Vector3); w.Write(v3.x); w.Write(v3.y); w.Write(v3.z); return;
				case Quaternion q: w.Write((byte)Tag.Quaternion); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); return;
				case Color c: w.Write((byte)Tag.Color); w.Write(c.r); w.Write(c.g); w.Write(c.b); w.Write(c.a); return;
				case NetworkViewID id: w.Write((byte)Tag.ViewID); w.Write(id.id); return;
				case NetworkPlayer p: w.Write((byte)Tag.Player); w.Write(p.id); return;
				case NetworkPeer p: w.Write((byte)Tag.Peer); w.Write(p.ipAddress ?? ""); w.Write(p.port); return;
				case BitStream bs: { byte[] d = bs._data ?? new byte[0]; w.Write((byte)Tag.Stream); w.Write(d.Length); w.Write(d); return; }
				case Array a:
					w.Write((byte)Tag.Array); w.Write(a.GetType().GetElementType().FullName); w.Write(a.Length);
					foreach (object o in a) WriteValue(w, o);
					return;
			}
			// Any other class or struct goes by its public instance fields, in declaration order.
			Type t = v.GetType();
			FieldInfo[] fields = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
			w.Write((byte)Tag.Fields); w.Write(t.FullName); w.Write(fields.Length);
			foreach (FieldInfo f in fields) WriteValue(w, f.GetValue(v));
		}

		internal static object ReadValue(BinaryReader r)
		{
			Tag tag = (Tag)r.ReadByte();
			switch (tag)
			{
				case Tag.Null: return null;
				case Tag.Bool: return r.ReadBoolean();
				case Tag.Byte: return r.ReadByte();
				case Tag.SByte: return r.ReadSByte();
				case Tag.Short: return r.ReadInt16();
				case Tag.UShort: return r.ReadUInt16();
				case Tag.Int: return r.ReadInt32();
				case Tag.UInt: return r.ReadUInt32();
				case Tag.Long: return r.ReadInt64();
				case Tag.ULong: return r.ReadUInt64();
				case Tag.Float: return r.ReadSingle();
				case Tag.Double: return r.ReadDouble();
				case Tag.String: return r.ReadString();
				case Tag.Char: return r.ReadChar();
				case Tag.DateTime: return DateTime.FromBinary(r.ReadInt64());
				case Tag.Bytes: return r.ReadBytes(r.ReadInt32());
				case Tag.Vector2: return new Vector2(r.ReadSingle(), r.ReadSingle());
				case Tag.Vector3: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				case Tag.Quaternion: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				case Tag.Color: return new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				case Tag.ViewID: return new NetworkViewID(r.ReadInt32());
				case Tag.Player: return new NetworkPlayer(r.ReadInt32());
				case Tag.Peer: return new NetworkPeer(r.ReadString(), r.ReadInt32());
				case Tag.Stream: { byte[] d = r.ReadBytes(r.ReadInt32()); return new BitStream(d, 0, d.Length * 8, false, false); }
				case Tag.Enum:
				{
					Type et = FindType(r.ReadString());
					long n = r.ReadInt64();
					return et != null ? Enum.ToObject(et, n) : (object)n;
				}
				case Tag.Array:
				{
					Type et = FindType(r.ReadString()) ?? typeof(object);
					Array a = Array.CreateInstance(et, r.ReadInt32());
					for (int i = 0; i < a.Length; i++) a.SetValue(ConvertTo(ReadValue(r), et), i);
					return a;
				}
				case Tag.Fields:
				{
					Type t = FindType(r.ReadString());
					int count = r.ReadInt32();
					if (t == null) throw new InvalidDataException("uLink.BitStream: unknown type in stream");
					object o = Activator.CreateInstance(t);
					FieldInfo[] fields = t.GetFields(BindingFlags.Public | BindingFlags.Instance);
					for (int i = 0; i < count; i++)
					{
						object v = ReadValue(r);
						if (i < fields.Length) fields[i].SetValue(o, ConvertTo(v, fields[i].FieldType));
					}
					return o;
				}
			}
			throw new InvalidDataException("uLink.BitStream: bad tag " + tag);
		}

		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

		static Type FindType(string name)
		{
			lock (s_Types)
			{
				Type t;
				if (s_Types.TryGetValue(name, out t)) return t;
				t = Type.GetType(name);
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					if (t != null) break;
					t = a.GetType(name);
				}
				if (t != null) s_Types[name] = t;
				return t;
			}
		}

		/// <summary>Fits a decoded value to the type a reader or an RPC parameter asks for.</summary>
		internal static object ConvertTo(object v, Type t)
		{
			if (t == typeof(object) || (v != null && t.IsInstanceOfType(v))) return v;
			if (v == null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt64(v));
			if (t.IsArray && v is Array src)
			{
				Type et = t.GetElementType();
				Array a = Array.CreateInstance(et, src.Length);
				for (int i = 0; i < a.Length; i++) a.SetValue(ConvertTo(src.GetValue(i), et), i);
				return a;
			}
			if (v.GetType().IsEnum) v = Convert.ToInt64(v);
			return Convert.ChangeType(v, t);
		}

		#endregion
	}
}
