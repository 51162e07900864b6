/*
 * Tracks a player's spawn progress and flag interaction.
 */
namespace BelroTo.Mod.GameModes.SequentialBattle.Client
{
    public enum PlayerState
    {
        NotSpawned,
        SpawnRequested,
        Spawned,
        FlagInteraction
    }
}
