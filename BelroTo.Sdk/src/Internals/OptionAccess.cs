/*
 * Exposes native-side options to managed code by index. Count reports how many options exist, and
 * GetDesc returns the shared type, name, description and flags for one index. The List, Int, Float
 * and Bool groups read a descriptor, read a value or write a value for that same index. Every
 * method passes the index unchanged to an internal call and copies the out parameters into a
 * return value or struct fields. Nothing is kept on the managed side, so each call reads the
 * current native values.
 */
using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	#region Structs

	/// <summary>
	/// GetDesc fills this field by field through out parameters, so each field's type must match
	/// the internal call's signature.
	/// </summary>
	public struct OptionDesc
	{
		public OptionType Type;
		public string Name;
		public string Description;
		public bool Enabled;
		public bool HasDependencies;
	}

	public struct ListOptionItemDesc
	{
		public string Name;
		public string Description;
		public bool Enabled;
	}

	/// <summary>
	/// GetListDesc builds Items from three parallel native arrays. Each element is a struct copy,
	/// and nothing here passes Items back, so editing it leaves native state unchanged.
	/// </summary>
	public struct ListOptionDesc
	{
		public ListOptionItemDesc[] Items;
	}

	/// <summary>
	/// These bounds come from native code. SetIntValue and SetFloatValue pass values on without
	/// comparing them with Min or Max.
	/// </summary>
	public struct IntOptionDesc
	{
		public int Min;
		public int Max;
	}

	public struct FloatOptionDesc
	{
		public float Min;
		public float Max;
	}

	#endregion

	public static class Options
	{
		#region Native access

		[MethodImpl( MethodImplOptions.InternalCall )]
		private static extern int INTL_GetCount();

		[MethodImpl( MethodImplOptions.InternalCall )]
		private static extern void INTL_GetDesc( int index, out OptionType type, out string name, out string description, out bool enabled, out bool hasDependencies );

		#region List

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetListDesc( int index, out string[] names, out string[] descriptions, out bool[] states);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetListValue(int index, out int value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetListValue(int index, int value);

		#endregion

		#region Int

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetIntDesc(int index, out int min, out int max );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetIntValue(int index, out int value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetIntValue(int index, int value);

		#endregion

		#region Float

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetFloatDesc(int index, out float min, out float max);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetFloatValue(int index, out float value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetFloatValue(int index, float value);

		#endregion

		#region Bool

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_GetBoolValue(int index, out bool value);

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetBoolValue(int index, bool value);

		#endregion

		#endregion

		#region Common

		/// <summary>
		/// Each read makes a new internal call, and nothing is cached here.
		/// </summary>
		public static int Count
		{
			get { return INTL_GetCount(); }
		}

		public static OptionDesc GetDesc( int index )
		{
			OptionDesc desc = new OptionDesc();
			// The native call fills the struct fields directly through their out parameters.
			INTL_GetDesc( index, out desc.Type, out desc.Name, out desc.Description, out desc.Enabled, out desc.HasDependencies );

			return desc;
		}

		#endregion

		#region List

		public static ListOptionDesc GetListDesc( int index )
		{
			ListOptionDesc desc = new ListOptionDesc();

			string[] itemNames;
			string[] itemDescriptions;
			bool[] itemStates;
			INTL_GetListDesc(index, out itemNames, out itemDescriptions, out itemStates );
			// The names array sets the item count. The descriptions and states arrays are assumed
			// to be at least as long.
			desc.Items = new ListOptionItemDesc[itemNames.Length];
			// Item i takes the i-th entry of each array. For three names, Items gets three
			// entries, and Items[1] combines names[1], descriptions[1] and states[1].
			for (int i = 0; i < desc.Items.Length; i++)
			{
				desc.Items[i].Name = itemNames[i];
				desc.Items[i].Description = itemDescriptions[i];
				desc.Items[i].Enabled = itemStates[i];
			}

			return desc;
		}

		public static int GetListValue( int index )
		{
			int value;
			INTL_GetListValue( index, out value );
			return value;
		}

		/// <summary>
		/// The value goes to native code exactly as given. Nothing here compares it with the item
		/// count from GetListDesc.
		/// </summary>
		public static void SetListValue( int index, int value )
		{
			INTL_SetListValue( index, value );
		}

		#endregion

		#region Int

		public static IntOptionDesc GetIntDesc( int index )
		{
			IntOptionDesc desc = new IntOptionDesc();
			INTL_GetIntDesc( index, out desc.Min, out desc.Max);
			return desc;
		}

		public static int GetIntValue( int index )
		{
			int value;
			INTL_GetIntValue( index, out value );
			return value;
		}

		public static void SetIntValue( int index, int value )
		{
			INTL_SetIntValue( index, value );
		}

		#endregion

		#region Float

		public static FloatOptionDesc GetFloatDesc(int index)
		{
			FloatOptionDesc desc = new FloatOptionDesc();
			INTL_GetFloatDesc(index, out desc.Min, out desc.Max);
			return desc;
		}

		public static float GetFloatValue(int index)
		{
			float value;
			INTL_GetFloatValue(index, out value);
			return value;
		}

		public static void SetFloatValue(int index, float value)
		{
			INTL_SetFloatValue(index, value);
		}

		#endregion

		#region Bool

		/// <summary>
		/// Bool options have no descriptor call. Only getting and setting the value are provided.
		/// </summary>
		public static bool GetBoolValue(int index)
		{
			bool value;
			INTL_GetBoolValue(index, out value);
			return value;
		}

		public static void SetBoolValue(int index, bool value)
		{
			INTL_SetBoolValue(index, value);
		}

		#endregion
	}
}
