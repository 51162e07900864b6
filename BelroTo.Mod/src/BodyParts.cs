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
        Feet,
        // The troop designer's name for the clothed torso.
        Cloth = Torso
    }
}
