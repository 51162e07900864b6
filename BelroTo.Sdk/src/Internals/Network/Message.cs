/*
 * Wraps a native message object reached through PointerObject's Ptr; every public member forwards
 * to an InternalCall entry point with Ptr as the first argument. Values go in through Put methods
 * and come out through Take methods, and each Put has a matching Take with the same extra
 * arguments: a size and offset, a min and max range, or, for float and double, those plus a step.
 * Those arguments are all the wrapper passes to describe a value, so a reader must repeat the
 * writer's arguments to decode it. Only PutBits and TakeBits check their input in managed code.
 */
using System;

namespace BelroTo.Sdk.Internals.Network
{
	public class Message : PointerObject
	{
		public const uint INVALID_ID = uint.MaxValue;
		/// <summary>
		/// Exposed for callers; none of the Put methods in this class compare Size against this
		/// limit.
		/// </summary>
		public const uint MAX_SIZE_IN_BYTES = 511;

		#region Internal Functions
		/// <summary>
		/// InternalCall means the host runtime supplies the body instead of managed IL, so each
		/// name and signature here must match what the host registers, or the binding breaks on the
		/// first call.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern IntPtr INTL_Create();

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_Delete(IntPtr ptr);

		// bool
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutBool(IntPtr ptr, bool value);

		/// <summary>
		/// Bool has no size or range arguments, so its encoding is fixed entirely by the native
		/// side.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern bool INTL_TakeBool(IntPtr ptr);

		// byte
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutByte(IntPtr ptr, byte value, byte size, byte offset);

		/// <summary>
		/// Range variants take min and max in place of size and offset; the value is forwarded
		/// unchanged, with no managed check that it lies between them.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutByteInRange(IntPtr ptr, byte value, byte min, byte max);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern byte INTL_TakeByte(IntPtr ptr, byte size, byte offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern byte INTL_TakeByteInRange(IntPtr ptr, byte min, byte max);

		// sbyte
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutSByte(IntPtr ptr, sbyte value, byte size, sbyte offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutSByteInRange(IntPtr ptr, sbyte value, sbyte min, sbyte max);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern sbyte INTL_TakeSByte(IntPtr ptr, byte size, sbyte offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern sbyte INTL_TakeSByteInRange(IntPtr ptr, sbyte min, sbyte max);

		// ushort
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutUShort(IntPtr ptr, ushort value, byte size, ushort offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutUShortInRange(IntPtr ptr, ushort value, ushort min, ushort max);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern ushort INTL_TakeUShort(IntPtr ptr, byte size, ushort offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern ushort INTL_TakeUShortInRange(IntPtr ptr, ushort min, ushort max);

		// short
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutShort(IntPtr ptr, short value, byte size, short offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutShortInRange(IntPtr ptr, short value, short min, short max);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern short INTL_TakeShort(IntPtr ptr, byte size, short offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern short INTL_TakeShortInRange(IntPtr ptr, short min, short max);

		// uint
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutUInt(IntPtr ptr, uint value, byte size, uint offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutUIntInRange(IntPtr ptr, uint value, uint min, uint max);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern uint INTL_TakeUInt(IntPtr ptr, byte size, uint offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern uint INTL_TakeUIntInRange(IntPtr ptr, uint min, uint max);

		// int
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutInt(IntPtr ptr, int value, byte size, int offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutIntInRange(IntPtr ptr, int value, int min, int max);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern int INTL_TakeInt(IntPtr ptr, byte size, int offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern int INTL_TakeIntInRange(IntPtr ptr, int min, int max);

		// ulong
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutULong(IntPtr ptr, ulong value, byte size, ulong offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutULongInRange(IntPtr ptr, ulong value, ulong min, ulong max);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern ulong INTL_TakeULong(IntPtr ptr, byte size, ulong offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern ulong INTL_TakeULongInRange(IntPtr ptr, ulong min, ulong max);

		// long
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutLong(IntPtr ptr, long value, byte size, long offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutLongInRange(IntPtr ptr, long value, long min, long max);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern long INTL_TakeLong(IntPtr ptr, byte size, long offset);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern long INTL_TakeLongInRange(IntPtr ptr, long min, long max);

		// float
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutFloat(IntPtr ptr, float value, byte size, float offset, float step);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutFloatInRange(IntPtr ptr, float value, float min, float max, float step);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern float INTL_TakeFloat(IntPtr ptr, byte size, float offset, float step);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern float INTL_TakeFloatInRange(IntPtr ptr, float min, float max, float step);

		// double
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutDouble(IntPtr ptr, double value, byte size, double offset, double step);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutDoubleInRange(IntPtr ptr, double value, double min, double max, double step);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern double INTL_TakeDouble(IntPtr ptr, byte size, double offset, double step);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern double INTL_TakeDoubleInRange(IntPtr ptr, double min, double max, double step);

		// Quaternion
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutQuaternion(IntPtr ptr, ref Quaternion value, byte size);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern Quaternion INTL_TakeQuaternion(IntPtr ptr, byte size);

		// string
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutString(IntPtr ptr, string value);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern string INTL_TakeString(IntPtr ptr);

		// bits
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_PutBits(IntPtr ptr, byte[] value, int count);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_TakeBits(IntPtr ptr, byte[] value, int count);

		// stats
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern uint INTL_GetReadPos(IntPtr ptr);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_SetReadPos(IntPtr ptr, uint pos);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern uint INTL_GetWritePos(IntPtr ptr);

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern void INTL_SetWritePos(IntPtr ptr, uint pos);

		/// <summary>
		/// No setter counterpart exists, so the size can only be read.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		private static extern uint INTL_GetSize(IntPtr ptr);
		#endregion

		/// <summary>
		/// Empty body; all setup comes from PointerObject's parameterless constructor.
		/// </summary>
		public Message() { }

		/// <summary>
		/// Lets internal code wrap an already-created native message by handing its pointer
		/// straight to the base.
		/// </summary>
		internal Message(IntPtr ptr) : base(ptr) { }

		/// <summary>
		/// Override through which PointerObject obtains a new native message; it only forwards to
		/// INTL_Create.
		/// </summary>
		internal override IntPtr Create()
		{
			return INTL_Create();
		}

		/// <summary>
		/// Takes the pointer as a parameter rather than reading Ptr, so it releases whichever
		/// pointer the base passes in.
		/// </summary>
		internal override void Delete(IntPtr ptr)
		{
			INTL_Delete(ptr);
		}

		#region Methods
		/// <summary>
		/// Must be read back with TakeBool at the matching point in the message.
		/// </summary>
		public void PutBool(bool value)
		{
			INTL_PutBool(Ptr, value);
		}

		public bool TakeBool()
		{
			return INTL_TakeBool(Ptr);
		}

		/// <summary>
		/// The default size of 8 equals a byte's bit width and the offset defaults to 0; a writer
		/// that passes, say, size 4 and offset 10 needs a reader calling TakeByte(4, 10).
		/// </summary>
		public void PutByte(byte value, byte size = 8, byte offset = 0)
		{
			INTL_PutByte(Ptr, value, size, offset);
		}

		/// <summary>
		/// With the defaults, min 0 and max 255 span every byte value.
		/// </summary>
		public void PutByteInRange(byte value, byte min = byte.MinValue, byte max = byte.MaxValue)
		{
			INTL_PutByteInRange(Ptr, value, min, max);
		}

		/// <summary>
		/// The defaults match PutByte's, so PutByte(v) pairs with TakeByte().
		/// </summary>
		public byte TakeByte(byte size = 8, byte offset = 0)
		{
			return INTL_TakeByte(Ptr, size, offset);
		}

		public byte TakeByteInRange(byte min = byte.MinValue, byte max = byte.MaxValue)
		{
			return INTL_TakeByteInRange(Ptr, min, max);
		}

		/// <summary>
		/// The size stays a byte while the offset takes the value's own type, sbyte here; the other
		/// integer types follow this pattern.
		/// </summary>
		public void PutSByte(sbyte value, byte size = 8, sbyte offset = 0)
		{
			INTL_PutSByte(Ptr, value, size, offset);
		}

		/// <summary>
		/// The defaults span -128 to 127, the full sbyte range.
		/// </summary>
		public void PutSByteInRange(sbyte value, sbyte min = sbyte.MinValue, sbyte max = sbyte.MaxValue)
		{
			INTL_PutSByteInRange(Ptr, value, min, max);
		}

		public sbyte TakeSByte(byte size = 8, sbyte offset = 0)
		{
			return INTL_TakeSByte(Ptr, size, offset);
		}

		public sbyte TakeSByteInRange(sbyte min = sbyte.MinValue, sbyte max = sbyte.MaxValue)
		{
			return INTL_TakeSByteInRange(Ptr, min, max);
		}

		/// <summary>
		/// The default size of 16 matches a ushort's bit width.
		/// </summary>
		public void PutUShort(ushort value, byte size = 16, ushort offset = 0)
		{
			INTL_PutUShort(Ptr, value, size, offset);
		}

		public void PutUShortInRange(ushort value, ushort min = ushort.MinValue, ushort max = ushort.MaxValue)
		{
			INTL_PutUShortInRange(Ptr, value, min, max);
		}

		public ushort TakeUShort(byte size = 16, ushort offset = 0)
		{
			return INTL_TakeUShort(Ptr, size, offset);
		}

		public ushort TakeUShortInRange(ushort min = ushort.MinValue, ushort max = ushort.MaxValue)
		{
			return INTL_TakeUShortInRange(Ptr, min, max);
		}

		public void PutShort(short value, byte size = 16, short offset = 0)
		{
			INTL_PutShort(Ptr, value, size, offset);
		}

		/// <summary>
		/// The defaults short.MinValue and short.MaxValue cover every short, so only narrower
		/// bounds change what the caller asks for.
		/// </summary>
		public void PutShortInRange(short value, short min = short.MinValue, short max = short.MaxValue)
		{
			INTL_PutShortInRange(Ptr, value, min, max);
		}

		public short TakeShort(byte size = 16, short offset = 0)
		{
			return INTL_TakeShort(Ptr, size, offset);
		}

		public short TakeShortInRange(short min = short.MinValue, short max = short.MaxValue)
		{
			return INTL_TakeShortInRange(Ptr, min, max);
		}

		/// <summary>
		/// The default size is 32, equal to a uint's bit width.
		/// </summary>
		public void PutUInt(uint value, byte size = 32, uint offset = 0)
		{
			INTL_PutUInt(Ptr, value, size, offset);
		}

		public void PutUIntInRange(uint value, uint min = uint.MinValue, uint max = uint.MaxValue)
		{
			INTL_PutUIntInRange(Ptr, value, min, max);
		}

		public uint TakeUInt(byte size = 32, uint offset = 0)
		{
			return INTL_TakeUInt(Ptr, size, offset);
		}

		public uint TakeUIntInRange(uint min = uint.MinValue, uint max = uint.MaxValue)
		{
			return INTL_TakeUIntInRange(Ptr, min, max);
		}

		/// <summary>
		/// The int variants mirror the uint ones, with a signed offset.
		/// </summary>
		public void PutInt(int value, byte size = 32, int offset = 0)
		{
			INTL_PutInt(Ptr, value, size, offset);
		}

		public void PutIntInRange(int value, int min = int.MinValue, int max = int.MaxValue)
		{
			INTL_PutIntInRange(Ptr, value, min, max);
		}

		public int TakeInt(byte size = 32, int offset = 0)
		{
			return INTL_TakeInt(Ptr, size, offset);
		}

		public int TakeIntInRange(int min = int.MinValue, int max = int.MaxValue)
		{
			return INTL_TakeIntInRange(Ptr, min, max);
		}

		/// <summary>
		/// The default size of 64 matches a ulong's width; the offset is itself a ulong.
		/// </summary>
		public void PutULong(ulong value, byte size = 64, ulong offset = 0)
		{
			INTL_PutULong(Ptr, value, size, offset);
		}

		public void PutULongInRange(ulong value, ulong min = ulong.MinValue, ulong max = ulong.MaxValue)
		{
			INTL_PutULongInRange(Ptr, value, min, max);
		}

		public ulong TakeULong(byte size = 64, ulong offset = 0)
		{
			return INTL_TakeULong(Ptr, size, offset);
		}

		/// <summary>
		/// A min default of 0 equals ulong.MinValue, so the defaults line up with PutULongInRange.
		/// </summary>
		public ulong TakeULongInRange(ulong min = 0, ulong max = ulong.MaxValue)
		{
			return INTL_TakeULongInRange(Ptr, min, max);
		}

		public void PutLong(long value, byte size = 64, long offset = 0)
		{
			INTL_PutLong(Ptr, value, size, offset);
		}

		public void PutLongInRange(long value, long min = long.MinValue, long max = long.MaxValue)
		{
			INTL_PutLongInRange(Ptr, value, min, max);
		}

		public long TakeLong(byte size = 64, long offset = 0)
		{
			return INTL_TakeLong(Ptr, size, offset);
		}

		public long TakeLongInRange(long min = long.MinValue, long max = long.MaxValue)
		{
			return INTL_TakeLongInRange(Ptr, min, max);
		}

		/// <summary>
		/// With the defaults, PutFloat(v) sends size 32, offset 0 and step 0.01f; a reader has to
		/// pass the same three to TakeFloat.
		/// </summary>
		public void PutFloat(float value, byte size = 32, float offset = 0, float step = 0.01f)
		{
			INTL_PutFloat(Ptr, value, size, offset, step);
		}

		/// <summary>
		/// The defaults cover float.MinValue to float.MaxValue with step 0.01f; narrower bounds are
		/// passed through unchanged.
		/// </summary>
		public void PutFloatInRange(float value, float min = float.MinValue, float max = float.MaxValue, float step = 0.01f)
		{
			INTL_PutFloatInRange(Ptr, value, min, max, step);
		}

		/// <summary>
		/// The defaults match PutFloat's, so PutFloat(v) pairs with TakeFloat().
		/// </summary>
		public float TakeFloat(byte size = 32, float offset = 0, float step = 0.01f)
		{
			return INTL_TakeFloat(Ptr, size, offset, step);
		}

		public float TakeFloatInRange(float min = float.MinValue, float max = float.MaxValue, float step = 0.01f)
		{
			return INTL_TakeFloatInRange(Ptr, min, max, step);
		}

		/// <summary>
		/// The step default is the double 0.01, mirroring the float variant with a 64 default size.
		/// </summary>
		public void PutDouble(double value, byte size = 64, double offset = 0, double step = 0.01)
		{
			INTL_PutDouble(Ptr, value, size, offset, step);
		}

		public void PutDoubleInRange(double value, double min = double.MinValue, double max = double.MaxValue, double step = 0.01)
		{
			INTL_PutDoubleInRange(Ptr, value, min, max, step);
		}

		/// <summary>
		/// Reads what PutDouble wrote; the defaults (64, 0, 0.01) match PutDouble's.
		/// </summary>
		public double TakeDoubble(byte size = 64, double offset = 0, double step = 0.01)
		{
			return INTL_TakeDouble(Ptr, size, offset, step);
		}

		public double TakeDoubleInRange(double min = double.MinValue, double max = double.MaxValue, double step = 0.01)
		{
			return INTL_TakeDoubleInRange(Ptr, min, max, step);
		}

		/// <summary>
		/// value is this method's own copy, so passing it by ref cannot change the caller's
		/// variable.
		/// </summary>
		public void PutQuaternion(Quaternion value, byte size = 32)
		{
			INTL_PutQuaternion(Ptr, ref value, size);
		}

		/// <summary>
		/// The size default of 32 matches PutQuaternion, so a writer that changes it needs the same
		/// size here.
		/// </summary>
		public Quaternion TakeQuaternion(byte size = 32)
		{
			return INTL_TakeQuaternion(Ptr, size);
		}

		/// <summary>
		/// No managed null check here, unlike PutBits; the string goes straight to the host as
		/// given.
		/// </summary>
		public void PutString(string value)
		{
			INTL_PutString(Ptr, value);
		}

		public string TakeString()
		{
			return INTL_TakeString(Ptr);
		}

		/// <summary>
		/// count is a number of bits, capped by the array's capacity of eight bits per byte.
		/// </summary>
		public void PutBits(byte[] value, int count)
		{
			// Checked first, since the range test below reads value.Length.
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			// For a 3-byte array, count may be 0 through 24; 25 or -1 throws before anything is
			// written.
			if (count < 0 || count > value.Length * 8)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			INTL_PutBits(Ptr, value, count);
		}

		/// <summary>
		/// Fills the caller's array rather than returning a new one, so the caller must allocate at
		/// least (count + 7) / 8 bytes.
		/// </summary>
		public void TakeBits(byte[] value, int count)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			// The same bounds as PutBits: a 2-byte array allows counts 0 through 16.
			if (count < 0 || count > value.Length * 8)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			INTL_TakeBits(Ptr, value, count);
		}

		/// <summary>
		/// The setter forwards any uint with no managed check against Size or WritePosition.
		/// </summary>
		public uint ReadPosition
		{
			get { return INTL_GetReadPos(Ptr); }
			set { INTL_SetReadPos(Ptr, value); }
		}

		/// <summary>
		/// Both get and set go straight to the native message; nothing is cached here.
		/// </summary>
		public uint WritePosition
		{
			get { return INTL_GetWritePos(Ptr); }
			set { INTL_SetWritePos(Ptr, value); }
		}

		/// <summary>
		/// Read-only; each access asks the host again, so it reflects writes made since the last
		/// read.
		/// </summary>
		public uint Size
		{
			get { return INTL_GetSize(Ptr); }
		}
		#endregion
	}
}
