/*
 * Serializes map values to a binary stream. Every typed writer goes through WriteBytes, with no
 * padding or type tags between values. Numbers use BitConverter byte order, which follows the
 * machine. The path constructor owns the file it opens. The stream constructor owns the stream
 * only when asked, and Dispose closes a stream only if it is owned.
 */
using System;
using System.Text;
using System.IO;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	public class MapBinaryWriter : IDisposable
	{
		private Stream _stream;
		/// <summary>
		/// Decides whether Dispose closes _stream.
		/// </summary>
		private bool _own;

		public MapBinaryWriter(String path)
		{
			// FileMode.Create truncates an existing file, so no older bytes remain past the written
			// end.
			_stream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
			_own = true;
		}

		public MapBinaryWriter(Stream stream, bool ownsStream = false)
		{
			_stream = stream;
			// With the default of false, the caller's stream stays open after Dispose.
			_own = ownsStream;
		}

		public Stream BaseStream => _stream;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing && _own && _stream != null)
			{
				_stream.Dispose();
			}
		}

		public void WriteBytes(byte[] bytes, int count)
		{
			_stream.Write(bytes, 0, count);
		}

		/// <summary>
		/// The value is widened to two bytes and only the first is written, which is the low byte
		/// on a little-endian machine, so -5 writes 0xFB.
		/// </summary>
		public void WriteInt8(SByte value) { WriteBytes(BitConverter.GetBytes((Int16)value), 1); }
		public void WriteInt16(Int16 value) { WriteBytes(BitConverter.GetBytes(value), 2); }
		public void WriteInt32(Int32 value) { WriteBytes(BitConverter.GetBytes(value), 4); }
		public void WriteInt64(Int64 value) { WriteBytes(BitConverter.GetBytes(value), 8); }

		public void WriteUInt8(Byte value) { WriteBytes(BitConverter.GetBytes((Int16)value), 1); }
		public void WriteUInt16(UInt16 value) { WriteBytes(BitConverter.GetBytes(value), 2); }
		public void WriteUInt32(UInt32 value) { WriteBytes(BitConverter.GetBytes(value), 4); }
		public void WriteUInt64(UInt64 value) { WriteBytes(BitConverter.GetBytes(value), 8); }

		/// <summary>
		/// Writes one byte, 1 for true or 0 for false.
		/// </summary>
		public void WriteBool(Boolean value) { WriteBytes(BitConverter.GetBytes(value), 1); }

		public void WriteFloat(float value) { WriteBytes(BitConverter.GetBytes(value), 4); }
		public void WriteDouble(double value) { WriteBytes(BitConverter.GetBytes(value), 8); }

		public void WriteString(String value) { WriteString(value, Encoding.UTF8); }

		/// <summary>
		/// The Int32 prefix counts encoded bytes, not characters: "é" in UTF-8 writes prefix 2,
		/// then two bytes.
		/// </summary>
		public void WriteString(String value, Encoding encoding)
		{
			var bytes = encoding.GetBytes(value);
			WriteInt32(bytes.Length);
			WriteBytes(bytes, bytes.Length);
		}

		public void WriteFloat2(Vector2 value)
		{
			WriteFloat(value.X);
			WriteFloat(value.Y);
		}

		public void WriteFloat3(Vector3 value)
		{
			WriteFloat(value.X);
			WriteFloat(value.Y);
			WriteFloat(value.Z);
		}

		public void WriteFloat4(Vector4 value)
		{
			WriteFloat(value.X);
			WriteFloat(value.Y);
			WriteFloat(value.Z);
			WriteFloat(value.W);
		}

		public void WriteInt2(Vector2Int value)
		{
			WriteInt32(value.X);
			WriteInt32(value.Y);
		}

		public void WriteQuaternion(Quaternion value)
		{
			WriteFloat(value.X);
			WriteFloat(value.Y);
			WriteFloat(value.Z);
			WriteFloat(value.W);
		}

		/// <summary>
		/// Writes 48 bytes: the Right, Forward and Up axes scaled by Scaling X, Y and Z in turn,
		/// then Translation.
		/// </summary>
		public void WriteTransform(Transform value)
		{
			WriteFloat3(value.Right * value.Scaling.X);
			WriteFloat3(value.Forward * value.Scaling.Y);
			WriteFloat3(value.Up * value.Scaling.Z);
			WriteFloat3(value.Translation);
		}

		/// <summary>
		/// Writes the 16 bytes in the order ToByteArray returns them.
		/// </summary>
		public void WriteGuid(Guid value)
		{
			var bytes = value.ToByteArray();
			WriteBytes(bytes, bytes.Length);
		}
	}
}
