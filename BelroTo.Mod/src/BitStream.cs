using System;
using System.Collections.Generic;
using System.IO;

namespace BelroTo.Mod
{
    /// <summary>
    /// Stream of bits behind BitData. Values are written with the given number of bits, lowest
    /// bit first, starting at bit index bitIndex of the value; within a byte the first bit is the
    /// highest. Position and Length count bits.
    /// </summary>
    class BitStream
    {
        private readonly List<byte> _bytes = new List<byte>();
        private long _length;
        private long _position;

        public BitStream()
        {
        }

        /// <summary>
        /// Holds the rest of the stream, from its current position.
        /// </summary>
        public BitStream(Stream stream)
        {
            var buffer = new byte[4096];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (var i = 0; i < read; i++)
                    _bytes.Add(buffer[i]);
            }
            _length = _bytes.Count * 8L;
        }

        public long Position
        {
            get => _position;
            set => _position = value;
        }

        public long Length => _length;

        /// <summary>
        /// Length in whole bytes, the last one counted even when only partly used.
        /// </summary>
        public long Length8 => (_length + 7) / 8;

        public void Write(bool bit)
        {
            var byteIndex = (int) (_position / 8);
            while (_bytes.Count <= byteIndex)
                _bytes.Add(0);
            var mask = (byte) (0x80 >> (int) (_position % 8));
            if (bit)
                _bytes[byteIndex] |= mask;
            else
                _bytes[byteIndex] &= (byte) ~mask;
            _position++;
            if (_position > _length)
                _length = _position;
        }

        public void Write(bool[] bits)
        {
            foreach (var bit in bits)
                Write(bit);
        }

        public void Write(ulong value, int bitIndex, int count)
        {
            for (var i = 0; i < count; i++)
                Write(((value >> (bitIndex + i)) & 1) != 0);
        }

        public void Write(uint value, int bitIndex, int count) => Write((ulong) value, bitIndex, count);

        public void Write(int value, int bitIndex, int count) => Write((ulong) (uint) value, bitIndex, count);

        public void Write(char value, int bitIndex, int count) => Write((ulong) value, bitIndex, count);

        public void Write(float value, int bitIndex, int count) => Write(BitConverter.ToUInt32(BitConverter.GetBytes(value), 0), bitIndex, count);

        public void Read(out bool bit)
        {
            if (_position >= _length)
                throw new EndOfStreamException("No bits left in the bit stream");
            var mask = 0x80 >> (int) (_position % 8);
            bit = (_bytes[(int) (_position / 8)] & mask) != 0;
            _position++;
        }

        /// <summary>
        /// Fills the array with the next bits and returns how many were read.
        /// </summary>
        public int Read(bool[] bits)
        {
            for (var i = 0; i < bits.Length; i++)
                Read(out bits[i]);
            return bits.Length;
        }

        public void Read(out ulong value, int bitIndex, int count)
        {
            value = 0;
            for (var i = 0; i < count; i++)
            {
                Read(out bool bit);
                if (bit)
                    value |= 1UL << (bitIndex + i);
            }
        }

        public void Read(out uint value, int bitIndex, int count)
        {
            Read(out ulong bits, bitIndex, count);
            value = (uint) bits;
        }

        public void Read(out int value, int bitIndex, int count)
        {
            Read(out ulong bits, bitIndex, count);
            value = (int) (uint) bits;
        }

        public void Read(out char value, int bitIndex, int count)
        {
            Read(out ulong bits, bitIndex, count);
            value = (char) bits;
        }

        public void Read(out float value, int bitIndex, int count)
        {
            Read(out uint bits, bitIndex, count);
            value = BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
        }

        /// <summary>
        /// Reads count whole bytes into buffer from offset, like Stream.Read.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            for (var i = 0; i < count; i++)
            {
                Read(out uint bits, 0, 8);
                // The first bit read is the highest bit of the byte.
                buffer[offset + i] = ReverseByte((byte) bits);
            }
            return count;
        }

        public byte[] ToByteArray()
        {
            var bytes = new byte[Length8];
            _bytes.CopyTo(0, bytes, 0, Math.Min(bytes.Length, _bytes.Count));
            return bytes;
        }

        public void WriteTo(Stream stream)
        {
            var bytes = ToByteArray();
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Close()
        {
            _bytes.Clear();
            _length = 0;
            _position = 0;
        }

        private static byte ReverseByte(byte b)
        {
            byte r = 0;
            for (var i = 0; i < 8; i++)
            {
                r = (byte) ((r << 1) | (b & 1));
                b >>= 1;
            }
            return r;
        }
    }
}
