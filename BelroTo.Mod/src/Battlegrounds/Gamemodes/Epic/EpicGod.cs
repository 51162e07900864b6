/*
 * Placement helpers for a new family. One returns a random ground-aligned spawn transform near the
 * origin. The other spawns a PropTent prop at a character's position when the player's family is
 * still small.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
    static class EpicGod
    {
        public static Transform GetFamilySpawnPoint()
        {
            // Random point in a 1000 by 1000 square centred on the origin, dropped to ground and
            // aligned to its slope (sampled 1 m forward/aside).
            return
                new Transform(new Vector3(MathHelper.GetRandomNumber(-500f, 500f),
                        MathHelper.GetRandomNumber(-500f, 500f), 0)
                    .ToGround(true))
                    .GetTransformGroundAlignment(1f, 1f);
        }

        public static void AddDefaultHome(EpicPlayer player, EpicCharacter character)
        {
            // A tent is spawned only while the family has at most one member. With two or more
            // members the call returns without spawning.
            if(player.Family.Count > 1)
                return;
            // The prop type is looked up by the name PropTent, placed at the character's position
            // and given the character as its last argument.
            EpicServerController.Self.WorldController.SpawnProp(
                EpicTypesClasses.TypeByName<PropType>("PropTent"), 1, character.Position, character);
        }
    }
}
