using System;
using System.Collections.Generic;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod {
	internal static class NetworkHelper {

		/// <summary>
		/// ID bits for NetmsgNetworkActions
		/// </summary>
		public const int IdBits = 8;

		/// <summary>
		/// One instance per type, created on first request and then shared by every caller. Callers
		/// must not treat it as their own copy.
		/// </summary>
		private static readonly Dictionary<Type, INetmsgTransmissionType> NetmsgTransmissionTypeTemplates =
			new Dictionary<Type, INetmsgTransmissionType>();

		/// <summary>
		/// Gets a cached instance of a network element type
		/// </summary>
		public static INetmsgTransmissionType GetTemplate<T>()
			where T : INetmsgTransmissionType {
			if (!NetmsgTransmissionTypeTemplates.TryGetValue(typeof(T), out INetmsgTransmissionType result)) {
				// T needs a public parameterless constructor; Activator throws otherwise.
				result = Activator.CreateInstance<T>();
				NetmsgTransmissionTypeTemplates.Add(typeof(T), result);
			}
			return result;
		}

		/// <summary>
		/// Gets a cached instance of a network element type
		/// </summary>
		public static INetmsgTransmissionType GetTemplate(Type t) {
			// Shares the cache with the generic overload, so both return the same instance for a
			// type. The cast throws if t is not an INetmsgTransmissionType.
			if (!NetmsgTransmissionTypeTemplates.TryGetValue(t, out INetmsgTransmissionType result)) {
				result = (INetmsgTransmissionType) Activator.CreateInstance(t);
				NetmsgTransmissionTypeTemplates.Add(t, result);
			}
			return result;
		}

		/// <summary>
		/// Returns true if the user is playing in singleplayer.
		/// </summary>
		public static bool IsSingleplayer() => !Sdk.Internals.Network.Network.IsServer &&
		                                       !Sdk.Internals.Network.Network.IsClient;
	}
}
