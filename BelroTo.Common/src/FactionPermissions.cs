/*
 * Names the actions a faction can permit and the ranks within it, valued Member 0, Officer 1 and
 * Leader 2; the trailing members of each enum are aliases of those values.
 */
namespace BelroTo.Common
{
    public enum FactionPermissions
    {
        Building,
        ContainerInteraction,
        AcceptingNewMembers,
        KickingMembers,
        ChangeMemberRank,
        AcceptNewMembers = AcceptingNewMembers,
        ChangeMemberRanks = ChangeMemberRank,
        KickMembers = KickingMembers,
    }

    public enum FactionRank
    {
        Member,
        Officer,
        Leader,
        FACTION_LEADER = Leader,
        FACTION_MANAGER = Officer,
        FACTION_MEMBER = Member,
    }
}
