/*
 * Packs typed values into a bit stream and unpacks them again, using only as many bits as each
 * caller asks for. A BitData instance is either in write mode, where every Write method appends
 * bits and the output is taken with ToBytes, WriteTo or Flush, or in read mode over bytes, a
 * stream or a file. Readers must call the Read methods in exactly the order and with the same bit
 * counts and ranges that the writer used, because nothing in the stream marks where one value
 * ends.
 */
using System;
using System.IO;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;

namespace BelroTo.Mod
{
    /// <summary>
    /// Write-mode instances buffer everything in _bitStream. Read-mode instances wrap _data, and
    /// ToBytes or WriteTo switch a writer into the read state.
    /// </summary>
    class BitData
    {
        /// <summary>
        /// Backing stream: the source in read mode, or the Flush target for the stream writer; null
        /// after the parameterless constructor.
        /// </summary>
        private Stream _data;
        private BitStream _bitStream;
        /// <summary>
        /// Public and mutable. Every Write method checks it first, so once ToBytes or WriteTo clear
        /// it, further writes throw.
        /// </summary>
        public bool Write;

        public BitData()
        {
            _bitStream = new BitStream();
            Write = true;
        }

        public BitData( byte[] byteArray )
        {
            _data = new MemoryStream( byteArray );
            _bitStream = new BitStream( _data );
            _bitStream.Position = 0;
            Write = false;
        }

        /// <summary>
        /// With write true the given stream is not wrapped; bits go into a fresh buffer and only
        /// reach the stream through Flush.
        /// </summary>
        public BitData( Stream stream, bool write = false )
        {
            if ( write == false )
            {
                _data = stream;
                _bitStream = new BitStream( _data );
                _bitStream.Position = 0;
                Write = false;
            }
            else
            {
                _data = stream;
                _bitStream = new BitStream();
                Write = true;
            }
        }

        public BitData( string filename )
        {
            _data = new FileStream( filename, FileMode.Open );
            _bitStream = new BitStream( _data );
            _bitStream.Position = 0;
            Write = false;
        }

        public void WriteBool( bool value )
        {
            if ( Write == false )
                throw new Exception( "container is readonly!" );

            _bitStream.Write( value );
        }

        public bool ReadBool()
        {
            bool value;
            _bitStream.Read( out value );
            return value;
        }

        public void WriteInt( int value, int bits = 32 )
        {
            if ( Write == false )
                throw new Exception( "container is readonly!" );
            // The top bit holds the sign, so the magnitude must fit in bits - 1. Math.Abs throws
            // OverflowException for int.MinValue, so that value cannot be written.
            if ( Math.Abs( value ) > MaxNumber( bits - 1 ) )
                throw new Exception( "value " + value + " too large for " + bits + " bits!" );

            // Sign bit false means negative and true means zero or positive. For example, -5 with
            // 8 bits becomes a 0 bit followed by 5 in 7 bits.
            if ( value < 0 )
            {
                _bitStream.Write( false );
                value *= -1;
            }
            else
                _bitStream.Write( true );
            _bitStream.Write( value, 0, bits - 1 );
        }

        /// <summary>
        /// Writes all 32 bits of the value as they are, with no sign bit and no range check,
        /// matching ReadRawInt.
        /// </summary>
        public void WriteRawInt( int value )
        {
            if ( Write == false )
                throw new Exception( "container is readonly!" );

            _bitStream.Write( value, 0, 32 );
        }

        public int ReadRawInt()
        {
            int value;
            _bitStream.Read( out value, 0, 32 );
            return value;
        }

        /// <summary>
        /// Reverses WriteInt: reads the sign bit, then the bits - 1 magnitude bits, and negates the
        /// result when the sign bit is false.
        /// </summary>
        public int ReadInt( int bits = 32 )
        {
            bool positive;
            int value;

            _bitStream.Read( out positive );
            _bitStream.Read( out value, 0, bits - 1 );

            if ( !positive )
                value *= -1;

            return value;
        }

        public void WriteUInt( uint value, int bits = 32 )
        {
            if ( Write == false )
                throw new Exception( "container is readonly!" );

            // The bit limit comes from MathHelper.MaxByteValue, the same helper WriteInt and
            // WriteString use.
            if ( value > MaxNumber( bits ) )
                throw new Exception( "value " + value + " too large for " + bits + " bits (" + MaxNumber(bits) + ")!" );

            _bitStream.Write( value, 0, bits );
        }

        public void WriteUInt( int value, int bits = 32 )
        {
            if ( Write == false )
                throw new Exception( "container is readonly!" );
            if ( value > MaxNumber( bits ) )
                throw new Exception( "value " + value + " too large for " + bits + " bits (" + MaxNumber( bits ) + ")!" );
            _bitStream.Write( (uint)value, 0, bits );
        }

        public uint ReadUInt( int bits = 32 )
        {
            uint value;
            _bitStream.Read( out value, 0, bits );
            return value;
        }

        /// <summary>
        /// Writes the float at its full 32 bits; read it back with the parameterless ReadFloat.
        /// </summary>
        public void WriteFloat( float value )
        {
            if ( Write == false )
                throw new Exception( "container is readonly!" );
            _bitStream.Write( value, 0, 32 );
        }

        public float ReadFloat()
        {
            float value;
            _bitStream.Read( out value, 0, 32 );
            return value;
        }

        /// <summary>
        /// Lossy: the value is mapped into [min, max] and stored as a bits-wide integer by
        /// MathHelper. More bits give finer steps, and values outside the range throw rather than
        /// clamp.
        /// </summary>
        public void WriteFloat( float value, int bits, float min, float max )
        {
            if ( Write == false )
                throw new Exception( "container is readonly!" );

            if ( value > max || value < min )
                throw new Exception( "value does not fit! " + value + " vs " + min + "/" + max );

            var compressed = MathHelper.FloatToBitsPercentage( value, bits, min, max );
            _bitStream.Write( compressed, 0, bits );
        }

        /// <summary>
        /// The defaults of -1 and 1 are only correct when the writer used that range; any other
        /// range must be passed explicitly.
        /// </summary>
        public float ReadFloat( int bits, float min = -1, float max = 1 )
        {
            uint compressed;
            _bitStream.Read( out compressed, 0, bits );

            return MathHelper.FloatFromBitsPercentage( compressed, bits, min, max );
        }

        /// <summary>
        /// Layout is the length in prefixBits followed by each char in charBits. For example, "ab"
        /// with the defaults takes 8 + 8 + 8 = 24 bits. A null string throws on s.Length.
        /// </summary>
        public void WriteString( string s, int prefixBits = 8, int charBits = 8 )
        {
            if ( Write == false )
                throw new Exception( "container is readonly!" );

            var length = s.Length;
            if ( length > MaxNumber( prefixBits ) )
                throw new Exception( "string " + s + " too large for " + prefixBits + " bits!" );

            _bitStream.Write( length, 0, prefixBits );

            foreach ( var c in s.ToCharArray() )
                _bitStream.Write( c, 0, charBits );
        }

        /// <summary>
        /// Uses the same prefixBits and charBits as the writer, then reads exactly length chars.
        /// </summary>
        public string ReadString( int prefixBits = 8, int charBits = 8 )
        {
            int length;
            _bitStream.Read( out length, 0, prefixBits );
            var chars = new char[length];
            for ( var i = 0; i < length; i++ )
            {
                _bitStream.Read( out chars[i], 0, charBits );
            }
            return new string( chars );
        }

        /// <summary>
        /// Components go out in W, X, Y, Z order, each compressed into [-1, 1], which suits unit
        /// quaternions.
        /// </summary>
        public void WriteQuaternion( Quaternion q, int bits = 10 )
        {
            if ( Write == false )
                throw new Exception( "container is readonly!" );

            WriteFloat( q.W, bits, -1, 1 );
            WriteFloat( q.X, bits, -1, 1 );
            WriteFloat( q.Y, bits, -1, 1 );
            WriteFloat( q.Z, bits, -1, 1 );
        }

        /// <summary>
        /// Same layout as the Quaternion overload, reading the rotation from the transform.
        /// </summary>
        public void WriteQuaternion( Transform t, int bits = 10 )
        {
            var q = t.Rotation;

            if ( Write == false )
                throw new Exception( "container is readonly!" );

            WriteFloat( q.W, bits, -1, 1 );
            WriteFloat( q.X, bits, -1, 1 );
            WriteFloat( q.Y, bits, -1, 1 );
            WriteFloat( q.Z, bits, -1, 1 );
        }

        /// <summary>
        /// W is read first into a local. The remaining three calls depend on C# evaluating
        /// arguments left to right, so they yield X, Y, Z for the constructor's (x, y, z, w) order.
        /// </summary>
        public Quaternion ReadQuaternion( int bits = 10 )
        {
            var w = ReadFloat( bits, -1, 1 );
            return new Quaternion( ReadFloat( bits, -1, 1 ), ReadFloat( bits, -1, 1 ), ReadFloat( bits, -1, 1 ), w );
        }

        public void WriteVector3( Vector3 v )
        {
            WriteFloat( v.X );
            WriteFloat( v.Y );
            WriteFloat( v.Z );
        }

        public void WriteVector3( Vector3 v, int bits, float min, float max )
        {
            WriteFloat( v.X, bits, min, max );
            WriteFloat( v.Y, bits, min, max );
            WriteFloat( v.Z, bits, min, max );
        }

        public void WriteVector3( Vector3 v, int bits, Vector3 min, Vector3 max )
        {
            WriteFloat( v.X, bits, min.X, max.X );
            WriteFloat( v.Y, bits, min.Y, max.Y );
            WriteFloat( v.Z, bits, min.Z, max.Z );
        }

        /// <summary>
        /// Depends on left-to-right argument evaluation to read X, Y, Z in the order WriteVector3
        /// wrote them.
        /// </summary>
        public Vector3 ReadVector3()
        {
            return new Vector3( ReadFloat(), ReadFloat(), ReadFloat() );
        }

        public Vector3 ReadVector3( int bits, float min, float max )
        {
            return new Vector3( ReadFloat( bits, min, max ), ReadFloat( bits, min, max ), ReadFloat( bits, min, max ) );
        }

        public Vector3 ReadVector3( int bits, Vector3 min, Vector3 max )
        {
            return new Vector3( ReadFloat( bits, min.X, max.X ), ReadFloat( bits, min.Y, max.Y ), ReadFloat( bits, min.Z, max.Z ) );
        }

        /// <summary>
        /// Position is written before rotation; ReadTransform reads in that same order.
        /// </summary>
        public void WriteTransform( Transform t, int positionBits, float positionMin, float positionMax, int rotationBits )
        {
            WriteVector3( t.Translation, positionBits, positionMin, positionMax );
            WriteQuaternion( t, rotationBits );
        }

        public void WriteTransform( Transform t, int positionBits, Vector3 positionMin, Vector3 positionMax, int rotationBits )
        {
            WriteVector3( t.Translation, positionBits, positionMin, positionMax );
            WriteQuaternion( t, rotationBits );
        }

        /// <summary>
        /// Layout is GridId as an 8-bit signed int (sign plus 7 bits), TileId as a 16-bit signed
        /// int, then the local origin. The origin is clamped to a fixed box of ±50 on X and Y and
        /// ±100 on Z, with the grid's own bit counts. Rotation is omitted when the grid gives it
        /// zero bits.
        /// </summary>
        public void WriteGridTransformFull( GridTransform t )
        {
            var grid = t.Grid;
            WriteInt( t.GridId, 8 );
            WriteInt( t.TileId, 16 );
            WriteVector3( t.LocalOrigin, grid.BitsTransformPosition, new Vector3( -50f, -50f, -100f), new Vector3( 50f, 50f, 100f ) );
            if ( grid.BitsTransformRotation > 0 )
                WriteQuaternion( t.Rotation, grid.BitsTransformRotation );
        }

        /// <summary>
        /// Writes the grid transform without its grid and tile ids, so the reader must already know
        /// the tile, as ReadGridTransform requires.
        /// </summary>
        public void WriteGridTransform( GridTransform t )
        {
            var grid = t.Grid;
            WriteVector3( t.LocalOrigin, grid.BitsTransformPosition, new Vector3( -50f, -50f, -100f ), new Vector3( 50f, 50f, 100f ) );
            if ( grid.BitsTransformRotation > 0 )
                WriteQuaternion( t.Rotation, grid.BitsTransformRotation );
        }

        /// <summary>
        /// The Transform constructor takes rotation first, but the position is read first into a
        /// local to match the write order.
        /// </summary>
        public Transform ReadTransform( int positionBits, float positionMin, float positionMax, int rotationBits )
        {
            var position = ReadVector3( positionBits, positionMin, positionMax );
            return new Transform( ReadQuaternion( rotationBits ), position );
        }

        public Transform ReadTransform( int positionBits, Vector3 positionMin, Vector3 positionMax, int rotationBits )
        {
            var position = ReadVector3( positionBits, positionMin, positionMax );
            return new Transform( ReadQuaternion( rotationBits ), position );
        }

        public GridTransform ReadGridTransformFull()
        {
            var gridId = ReadInt( 8 );
            var tileId = ReadInt( 16 );

            // The grid is looked up from the id just read, because its bit counts decide how many
            // bits the origin and rotation use.
            var grid = GridHelper.PropGrids[gridId];
            var position = ReadVector3( grid.BitsTransformPosition, new Vector3( -50f, -50f, -100f ), new Vector3( 50f, 50f, 100f ) );
            Quaternion rotation;
            // A grid with no rotation bits wrote no rotation, so the identity quaternion (0, 0, 0,
            // 1) is used instead of reading.
            if (grid.BitsTransformRotation != 0 )
                rotation = ReadQuaternion( grid.BitsTransformRotation );
            else
                rotation = new Quaternion( 0, 0, 0, 1 );

            // The world origin is Vector3.Zero, and only LocalOrigin carries the decoded position.
            return new GridTransform( Vector3.Zero, rotation, (sbyte)gridId, (short)tileId )
            {
                LocalOrigin = position
            };
        }


        /// <summary>
        /// Counterpart of WriteGridTransform: the caller supplies the tile, and only origin and
        /// rotation are read from the stream.
        /// </summary>
        public GridTransform ReadGridTransform( PropGridTile tile )
        {
            var gt = new GridTransform( tile );
            var grid = gt.Grid;
            gt.LocalOrigin = ReadVector3( grid.BitsTransformPosition, new Vector3( -50f, -50f, -100f ), new Vector3( 50f, 50f, 100f ) );
            if ( grid.BitsTransformRotation != 0 )
                gt.Rotation = ReadQuaternion( grid.BitsTransformRotation );
            else
                gt.Rotation = new Quaternion( 0, 0, 0, 1 );

            return gt;
        }

        long MaxNumber( int bits )
        {
            return MathHelper.MaxByteValue( bits );
        }

        /// <summary>
        /// Pads the writer to a whole byte once and then clears Write, so a second call does not
        /// pad again and later writes throw.
        /// </summary>
        public byte[] ToBytes()
        {
            if ( Write )
            {
                FillBytes();
                Write = !Write;
            }

            return _bitStream.ToByteArray();
        }

        /// <summary>
        /// Aligns to the next byte boundary. For example, at position 13 there are 5 bits in the
        /// last byte, so 3 bits are written as zeros in write mode or skipped in read mode.
        /// </summary>
        public void FillBytes()
        {
            var bitsInLastByte = _bitStream.Position % 8;

            if ( bitsInLastByte > 0 )
            {
                if ( Write )
                    _bitStream.Write( new bool[8 - bitsInLastByte] );
                else
                {
                    _bitStream.Read( new bool[8 - bitsInLastByte] );
                }
            }
        }

        /// <summary>
        /// Returns the number of bits that have not yet been read.
        /// </summary>
        public long SizeToEnd()
        {
            return _bitStream.Length - _bitStream.Position;
        }

        /// <summary>
        /// Rewinds to position 0 and reads every bit, so any read position is lost afterwards.
        /// </summary>
        public void Debug()
        {
            _bitStream.Position = 0;
            string bitText = "";

            bool bit;
            for ( int i = 0; i < _bitStream.Length; i++ )
            {
                _bitStream.Read( out bit );
                bitText += bit ? "1" : "0";
            }

            Profile.Message(bitText);
        }

        /// <summary>
        /// Pads, seals the writer, copies the buffered bytes to the file and closes that file
        /// stream.
        /// </summary>
        internal void WriteTo( FileStream fileStream )
        {
            if ( Write )
            {
                FillBytes();
                Write = !Write;
            }

            _bitStream.WriteTo( fileStream );
            fileStream.Close();
        }

        /// <summary>
        /// Any existing file is deleted first, so the output fully replaces it.
        /// </summary>
        internal void WriteTo( string filename )
        {
            if ( File.Exists( filename ) )
                File.Delete( filename );

            WriteTo( new FileStream( filename, FileMode.Create ) );
        }

        /// <summary>
        /// With warning on, it checks that the reader consumed everything. More than 7 leftover
        /// bits throws. Up to 7 leftover bits are accepted only if all are zero, as FillBytes
        /// padding would be. The check reads from the stream, so it runs before anything is closed.
        /// </summary>
        internal void Close( bool warning = true )
        {
            if ( warning )
            {
                var remaining = _bitStream.Length - _bitStream.Position;
                if ( remaining > 0 )
                {
                    if ( remaining > 7 )
                        throw new Exception( "warning, not all values were used in bitData" );
                    else
                    {
                        for ( int i = 0; i < remaining; i++ )
                        {
                            bool bit;
                            _bitStream.Read( out bit );
                            if ( bit )
                                throw new Exception( "warning, not all values were used in bitData" );
                        }
                    }

                }
            }

            if ( _bitStream != null )
                _bitStream.Close();
            if ( _data != null )
                _data.Close();
        }

        /// <summary>
        /// Intended for the stream writer: pads to a byte, moves the buffered bytes to _data, and
        /// starts a new empty buffer, so repeated calls append to the stream in chunks. It returns
        /// 0 without writing when nothing was buffered. Otherwise it returns the total byte length
        /// of _data. It needs a non-null _data.
        /// </summary>
        public long Flush()
        {
            FillBytes();
            if ( _bitStream.Position == 0 )
            {
                return 0;
            }

            _bitStream.Position = 0;
            // Length8 is used as the byte count of the padded buffer, which FillBytes has just
            // made a whole number of bytes.
            var bytes = new byte[_bitStream.Length8];
            _bitStream.Read( bytes, 0, (int)_bitStream.Length8 );
            _bitStream = new BitStream();
            _data.Write( bytes, 0, bytes.Length );
            return _data.Length;
        }

        /// <summary>
        /// Byte length of the backing stream, not of the bit buffer.
        /// </summary>
        internal long Length()
        {
            return _data.Length;
        }

        /// <summary>
        /// Current position in the bit buffer, counted in bits as FillBytes assumes.
        /// </summary>
        internal long Position()
        {
            return _bitStream.Position;
        }
    }
}
