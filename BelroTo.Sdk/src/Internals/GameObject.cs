using System;
using System.Runtime.CompilerServices;

namespace BelroTo.Sdk.Internals
{
	/// <summary>
	/// Represents an object within the game world, so that it is able to be properly
	/// located and identified both within the game world and when receiving events.
	/// </summary>
	public class GameObject
	{
		static uint __refCookie;
		uint _cookie;
		int _id;
		object _userData;

		static void InitCookie(uint cookie)
		{
			__refCookie = cookie;
		}

		internal GameObject()
		{
			// _cookie still holds its default here, so construction succeeds only while
			// __refCookie holds that same value.
			if (_cookie != __refCookie)
			{
				// This class is not meant to be public or be used by a public API,
				// but even if misused this gives an error message that borks at least
				throw new Exception($"Cannot explicitely instantiate game objects");
			}
		}

		/// <summary>
		/// This private overload skips the cookie check entirely.
		/// </summary>
		GameObject(uint dummy)
		{
			_cookie = 0;
			_id = 0;
		}

		/// <summary>
		/// Gets the ID of the object.
		/// </summary>
		public int Id
		{
			get { return _id; }
		}

		/// <summary>
		/// Gets whether the object is valid.
		/// An invalid object does not have a scene or definition at the time of
		/// the call.
		/// </summary>
		public bool Valid
		{
			// Id -1 marks an object without a scene or definition.
			get { return this.Id != -1; }
		}

		/// <summary>
		/// Gets or sets additional user data associated with this object.
		/// </summary>
		public object UserData
		{
			get { return _userData; }
			set { _userData = value; }
		}
	}
}
