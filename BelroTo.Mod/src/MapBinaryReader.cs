/*
 * Every typed read goes through ReadBytes, which returns exactly the requested count or throws
 * EndOfStreamException, so a short stream never yields a partial value. Numbers are converted with
 * BitConverter in the machine's byte order. A string is an Int32 byte count followed by that many
 * UTF-8 bytes. Vectors and transforms are read one component after another. The stream is disposed
 * only when the constructor was told that the reader owns it.
 */
using System;
using System.Text;
using System.IO;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	/// <summary>
	/// Reads back what <see cref="MapBinaryWriter"/> writes. It reads straight from the stream
	/// without buffering, so the stream stands right after the last value read.
	/// </summary>
	public class MapBinaryReader : IDisposable
	{
		private Stream _stream;
		private bool _own;

		public MapBinaryReader(Stream stream, bool ownsStream = false)
		{
			_stream = stream;
			_own = ownsStream;
		}

		public void Dispose()
		{
			if (_own && _stream != null)
			{
				_stream.Dispose();
			}
		}

		public byte[] ReadBytes(int count)
		{
			var bytes = new byte[count];
			int read = 0;
			while (read < count)
			{
				// Read may deliver fewer bytes than requested, so the loop continues at the offset
				// already reached; a result of 0 means the stream has ended.
				int n = _stream.Read(bytes, read, count - read);
				if (n <= 0)
				{
					throw new EndOfStreamException();
				}
				read += n;
			}
			return bytes;
		}

		public SByte ReadInt8() { return (SByte)ReadBytes(1)[0]; }
		public Int32 ReadInt32() { return BitConverter.ToInt32(ReadBytes(4), 0); }

		public Byte ReadUInt8() { return ReadBytes(1)[0]; }
		public UInt32 ReadUInt32() { return BitConverter.ToUInt32(ReadBytes(4), 0); }

		public Boolean ReadBool() { return ReadBytes(1)[0] != 0; }

		public float ReadFloat() { return BitConverter.ToSingle(ReadBytes(4), 0); }

		public String ReadString()
		{
			// The prefix counts bytes, not characters; a length of 0 gives an empty string.
			int length = ReadInt32();
			return Encoding.UTF8.GetString(ReadBytes(length));
		}

		public Vector2 ReadFloat2()
		{
			float x = ReadFloat();
			return new Vector2(x, ReadFloat());
		}

		public Vector3 ReadFloat3()
		{
			float x = ReadFloat();
			float y = ReadFloat();
			return new Vector3(x, y, ReadFloat());
		}

		public Vector2Int ReadInt2()
		{
			int x = ReadInt32();
			return new Vector2Int(x, ReadInt32());
		}

		public Transform ReadTransform()
		{
			// The writer stores each axis multiplied by its scale: the lengths give the scaling.
			Vector3 right = ReadFloat3();
			Vector3 forward = ReadFloat3();
			Vector3 up = ReadFloat3();
			Vector3 translation = ReadFloat3();
			Vector3 scaling = new Vector3(right.Length(), forward.Length(), up.Length());
			// Example: a right axis of (2,0,0) gives an X scale of 2, and dividing by it leaves
			// the unit axis (1,0,0) for FromVectors.
			Quaternion rotation = Quaternion.FromVectors(right / scaling.X, forward / scaling.Y, up / scaling.Z);
			return new Transform(rotation, translation, scaling);
		}

		public Guid ReadGuid() { return new Guid(ReadBytes(16)); }
	}
}
