using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Profiling mode
	/// </summary>
	public enum ProfilingMode
	{
		Exclude,
		Inherit,
	}

	/// <summary>
	/// Profiling attribute
	/// </summary>
	[Profiling( ProfilingMode.Exclude )]
	[AttributeUsage( AttributeTargets.All, Inherited = false, AllowMultiple = false )]
	public class ProfilingAttribute : Attribute
	{
		/// <summary>
		/// Profiling mode (exludes profiling from affected object when set to <see cref="ProfilingMode.Exclude"/>)
		/// </summary>
		public ProfilingMode Mode { get; private set; }

		public ProfilingAttribute( ProfilingMode mode )
		{
			this.Mode = mode;
		}
	}

	/// <summary>
	/// Glocal profiling interface
	/// </summary>
	[Profiling( ProfilingMode.Exclude )]
	public static class Profiling
	{
		/// <summary>
		/// The rule is that a missing attribute or Inherit allows a change, and only Exclude blocks
		/// it. An unknown mode value falls through and is allowed.
		/// </summary>
		private static bool CheckAttribute( ProfilingAttribute attribute )
		{
			if( attribute == null )
				return true;

			switch( attribute.Mode )
			{
				case ProfilingMode.Inherit: return true;
				case ProfilingMode.Exclude: return false;
			}

			return true;
		}

		#region Native access

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetMethod( object method, bool value );

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern bool INTL_GetIsEnabled();

		[MethodImpl(MethodImplOptions.InternalCall)]
		private static extern void INTL_SetIsEnabled( bool value );

		#endregion

		/// <summary>
		/// Sets methods' profiling status in assembly (only members marked with <see cref="ProfilingAttribute"/> can be affected)
		/// </summary>
		/// <param name="assembly">Assembly to set members in</param>
		/// <param name="value">Boolean value apply to affected methods</param>
		public static void SetEnabled( Assembly assembly, bool value )
		{
			// If the assembly itself is marked Exclude, every type in it is skipped.
			if( !CheckAttribute( assembly.GetCustomAttribute<ProfilingAttribute>() ) )
				return;

			foreach( var type in assembly.GetTypes() )
			{
				// If one type fails, it is skipped and the remaining types are still processed.
				try
				{
					SetEnabled( type, value );
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Sets methods' profiling status in type (only members marked with <see cref="ProfilingAttribute"/> can be affected)
		/// </summary>
		/// <param name="type">Type to set members in</param>
		/// <param name="value">Boolean value apply to affected methods</param>
		public static void SetEnabled( Type type, bool value )
		{
			if( !CheckAttribute( type.GetCustomAttribute<ProfilingAttribute>() ) )
				return;

			// Static constructors are included, along with public and non-public instance
			// constructors.
			var constructors = type.GetConstructors(BindingFlags.Static | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
			foreach(var constructor in constructors)
			{
				try
				{
					SetEnabled( constructor, value );
				}
				catch
				{
				}
			}

			// GetMethods also returns inherited public and protected methods, so base class
			// members can be affected as well.
			var methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
			foreach(var method in methods)
			{
				try
				{
					SetEnabled( method, value );
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Sets constructor's status (only constructors marked with <see cref="ProfilingAttribute"/> can be affected)
		/// </summary>
		/// <param name="constructor">Constructor to set status on</param>
		/// <param name="value">Boolean value to apply to affected constructor</param>
		public static void SetEnabled( ConstructorInfo constructor, bool value )
		{
			if( !CheckAttribute( constructor.GetCustomAttribute<ProfilingAttribute>() ) )
				return;

			// The reflection object itself is passed to native code to identify the method.
			INTL_SetMethod( constructor, value );
		}

		/// <summary>
		/// Sets method's status (only methods marked with <see cref="ProfilingAttribute"/> can be affected)
		/// </summary>
		/// <param name="method">Method to set status on</param>
		/// <param name="value">Boolean value to apply to affected method</param>
		public static void SetEnabled( MethodInfo method, bool value )
		{
			if( !CheckAttribute( method.GetCustomAttribute<ProfilingAttribute>() ) )
				return;

			INTL_SetMethod( method, value );
		}

		/// <summary>
		/// Is profiling enabled in the engine
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c></value>
		public static bool Enabled
		{
			get { return INTL_GetIsEnabled(); }
			set { INTL_SetIsEnabled( value ); }
		}
	}
}
