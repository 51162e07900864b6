namespace BelroTo.Mod
{
    /// <summary>
    /// Comparison read from a rule file ("==", "&gt;", "&gt;=", "&lt;", "&lt;=").
    /// </summary>
    public enum CompareOperator
    {
        Equal,
        Lower,
        LowerOrEqual,
        Higher,
        HigherOrEqual
    }
}
