/*
 * Decides whether a faction rank may perform an action by looking it up in a fixed table of
 * permission sets, where each higher rank's set contains all of the lower rank's permissions.
 */
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Common
{
	public static class FactionPermissionResolver
	{
		private static readonly Dictionary<FactionRank, ISet<FactionPermissions>> Permissions =
			new Dictionary<FactionRank, ISet<FactionPermissions>>()
			{
				{FactionRank.Member, new HashSet<FactionPermissions>(){FactionPermissions.Building, FactionPermissions.ContainerInteraction}},
				{FactionRank.Officer, new HashSet<FactionPermissions>(){FactionPermissions.Building, FactionPermissions.ContainerInteraction, FactionPermissions.AcceptingNewMembers}},
				{FactionRank.Leader, new HashSet<FactionPermissions>(){FactionPermissions.Building, FactionPermissions.ContainerInteraction, FactionPermissions.AcceptingNewMembers, FactionPermissions.KickingMembers, FactionPermissions.ChangeMemberRank}},
			};

		/// <summary>
		/// Called as an extension, rank.HasPermission(p). Officer gives true for
		/// AcceptingNewMembers but false for KickingMembers. A rank that is not in the table throws
		/// KeyNotFoundException.
		/// </summary>
		public static bool HasPermission(this FactionRank rank, FactionPermissions permission)
		{
			return Permissions[rank].Contains(permission);
		}
	}
}
