/*
 * Keeps the server's pool of arena bots at the count the arena server controller asks for. Each
 * Update runs the base manager first and then UpdateArenaBots. UpdateArenaBots drops bots whose
 * agent has died. While the pool is short, it spawns at most one bot per call, once a randomized
 * timer has passed. Each new bot gets a weapon type from a weighted draw and joins the arena
 * participants team.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class ArenaAiManager : AbstractAiManager
    {
        /// <summary>
        /// Bots whose Agent is still null stay in this list, so they count toward the desired total
        /// until they die.
        /// </summary>
        public readonly List<ArenaBot> ArenaBots = new List<ArenaBot>();

        public WeaponType[] SupportedTypes_Sub_Modes =
        {
            WeaponType.Polearm,
            WeaponType.OneHand,
            WeaponType.OneHandShield,
            WeaponType.TwoHand
        };

        /// <summary>
        /// Weights pair by index with SupportedTypes_Sub_Modes, so both arrays need the same
        /// length; these weights sum to 1.
        /// </summary>
        public float[] SupportedTypeProbabilities_Sub_Modes =
        {
            .2f,
            .2f,
            .3f,
            .3f,
        };

        private Random _random = new Random();

        public void SpawnArenaBot( Bot.Difficulty difficulty )
        {
            ArenaBot bot = new ArenaBot( GetSubModeType(), difficulty );
            // Indexes Teams by the TeamType value, which relies on ArenaGamemode building its
            // Teams array in enum order.
            bot.CreatePlayerData<ArenaPlayerData>( My.Gamemode.Teams[(int)ArenaGamemode.TeamType.arena_participants] );
            ArenaBots.Add( bot );
        }

        public float VARIANCE = 4;

        private double nextArenaRespawn;
        private const float ARENA_AVERAGE_RESPAWN = 12;

        /// <summary>
        /// Walks the running sum of the weights. For x = 0.5 the sums 0.2 and 0.4 are passed and
        /// 0.7 is the first one above x, giving OneHandShield. If x is not below any running sum,
        /// Default is returned.
        /// </summary>
        WeaponType GetSubModeType()
        {
            float x = _random.NextFloat();
            float probabilitySum = 0;
            WeaponType type = WeaponType.Default;
            for(int j = 0; j < SupportedTypes_Sub_Modes.Length; j++)
            {
                probabilitySum += SupportedTypeProbabilities_Sub_Modes[j];
                if(x < probabilitySum)
                {
                    type = SupportedTypes_Sub_Modes[j];
                    break;
                }
            }

            return type;
        }

        void UpdateArenaBots( float time )
        {
            List<ArenaBot> deletedBots = new List<ArenaBot>();
            var arenaWaveController = BelroTo.Arena.ArenaServerController;

            // Handling leaving bots (clean-up)
            for(int i = 0; i < ArenaBots.Count; i++)
            {
                ArenaBot bot = ArenaBots[i];
                if(bot.Agent != null)
                {
                    if(bot.Agent.IsDead)
                    {
                        deletedBots.Add( bot );
                    }
                }
            }

            // We remove bots in a separate loop for clarity
            foreach(var bot in deletedBots)
            {
                ArenaBots.Remove( bot );
            }

            // We take the different between our actual bot count and desired bot count, since an agent can be removed at any time
            int respawnCount = Mathf.Max( arenaWaveController.DesiredBotCount - ArenaBots.Count, 0 );

            if(respawnCount > 0)
            {
                if(World.Time > nextArenaRespawn)
                {
                    SpawnArenaBot( (Bot.Difficulty)Bot.Random.Next( 3, 6 ) );
                    // The wait shrinks with the shortfall: with 2 bots missing and a random offset
                    // of +1, the next spawn comes (12 + 1) / 2 = 6.5 seconds later.
                    nextArenaRespawn = World.Time + (ARENA_AVERAGE_RESPAWN + _random.NextFloat( -VARIANCE, VARIANCE )) / respawnCount;
                }
            }
            else
            {
                // While the pool is full, the timer keeps being pushed a full interval of 12 plus
                // or minus VARIANCE seconds ahead. So the first replacement after a death waits
                // that whole interval.
                nextArenaRespawn = World.Time + ARENA_AVERAGE_RESPAWN + _random.NextFloat( -VARIANCE, VARIANCE );
            }
        }

        protected override void Update( float time )
        {
            base.Update( time );

            UpdateArenaBots( time );
        }
    }
}
