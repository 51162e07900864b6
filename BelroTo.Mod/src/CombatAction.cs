namespace BelroTo.Mod
{
    /// <summary>
    /// Phase of an agent's combat. Sent as an int by EnumNetworkElement, so the members keep
    /// the default int values 0..n in this order; None is the same value as Null.
    /// </summary>
    public enum CombatAction
    {
        Null,
        Idle,
        AttackReady,
        AttackHold,
        AttackRelease,
        AttackImpact,
        AttackReturn,
        Special,
        DefendRaise,
        DefendKeep,
        DefendLower,
        DefendStagger,
        Block,
        Parry,
        Parried,
        StanceSwitch,
        StanceHold,
        Kick,
        Bash,
        KickedStagger,
        BashedStagger,
        KickStaggerRecover,
        BashStaggerRecover,
        Hurt,
        Dead,
        DamageDealt,
        RangedNocking,
        RangedNocked,
        RangedUnNocking,
        RangedPulling,
        ShieldBlockRaise,
        ShieldBlockHold,
        ShieldBlockImpact,
        Unsheathing,
        None = Null
    }
}
