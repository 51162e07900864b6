namespace BelroTo.Mod
{
    /// <summary>
    /// Keys of HumanAgentData.AgentBodyParts.
    /// </summary>
    public enum BodyParts
    {
        Head,
        Torso,
        Hands,
        Legs,
        Feet
    }
}
