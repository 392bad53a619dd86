// Stand-in for Mirror's NetworkWriter and NetworkReader (Mirror is not on this machine): a byte
// buffer written and read in order.
using System;
using System.IO;
using UnityEngine;

namespace Mirror
{
	public class NetworkWriter
	{
		readonly MemoryStream m_Stream = new MemoryStream();
		readonly BinaryWriter m_Writer;

		public NetworkWriter () { m_Writer = new BinaryWriter(m_Stream); }

		public void WriteString (string value)
		{
			// Mirror itself writes a ushort length prefix, 0 for null, rather than this flag and
			// 7-bit length.
			m_Writer.Write(value != null);
			if (value != null) m_Writer.Write(value);
		}

		public void WriteVector4 (Vector4 value)
		{
			m_Writer.Write(value.x);
			m_Writer.Write(value.y);
			m_Writer.Write(value.z);
			m_Writer.Write(value.w);
		}

		public byte[] ToArray ()
		{
			m_Writer.Flush();
			return m_Stream.ToArray();
		}

		// What the weaver would generate for a sync collection's key or value type.
		internal void Write<T> (T value)
		{
			object boxed = value;
			if (typeof(T) == typeof(string)) WriteString((string)boxed);
			else if (boxed is int i) m_Writer.Write(i);
			else if (boxed is uint u) m_Writer.Write(u);
			else if (boxed is Vector4 v) WriteVector4(v);
			else throw new NotSupportedException("No writer for " + typeof(T));
		}
	}

	public class NetworkReader
	{
		readonly BinaryReader m_Reader;

		public NetworkReader (byte[] bytes) { m_Reader = new BinaryReader(new MemoryStream(bytes)); }

		public string ReadString () { return m_Reader.ReadBoolean() ? m_Reader.ReadString() : null; }

		public Vector4 ReadVector4 ()
		{
			return new Vector4(m_Reader.ReadSingle(), m_Reader.ReadSingle(), m_Reader.ReadSingle(), m_Reader.ReadSingle());
		}

		internal T Read<T> ()
		{
			if (typeof(T) == typeof(string)) return (T)(object)ReadString();
			if (typeof(T) == typeof(int)) return (T)(object)m_Reader.ReadInt32();
			if (typeof(T) == typeof(uint)) return (T)(object)m_Reader.ReadUInt32();
			if (typeof(T) == typeof(Vector4)) return (T)(object)ReadVector4();
			throw new NotSupportedException("No reader for " + typeof(T));
		}
	}
}
