namespace BelroTo.Common
{
    /// <summary>
    /// Values follow declaration order; append new ones at the end.
    /// </summary>
    public enum FactionPermissions
    {
        Building,
        ContainerInteraction,
        AcceptingNewMembers,
        KickingMembers,
        ChangeMemberRank
    }

    /// <summary>
    /// Ranks are declared lowest to highest.
    /// </summary>
    public enum FactionRank
    {
        Member,
        Officer,
        Leader
    }
}
