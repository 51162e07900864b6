/*
 * Keeps the bot population of three minigames going from a single per-tick Update. Duel bots are
 * held at a fixed roster. Arena bots are topped up toward a desired count on a randomized timer.
 * Wave bots are released one at a time until the count set by SetNewWave is used up. Arena and
 * wave weapon types come from weighted tables held as parallel type and probability arrays. Bots
 * that outlive their wave are moved to a second list and made harmless rather than dropped. Wave
 * bots yell more often as more of them are alive.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod {

    internal class DuelAIManager : AbstractAiManager
    {
        /// <summary>
        /// Sound names; one is picked at random for each wave-bot yell and looked up by name in the
        /// sound dictionary.
        /// </summary>
        private String[] yells = { "male1_trigger_yell", "male2_trigger_yell", "male3_trigger_yell" };
        /// <summary>
        /// Seconds accumulated since the last yell; reset to zero when a yell is due.
        /// </summary>
        private float timeSinceScream = 0f;
        /// <summary>
        /// Current yell interval; its starting value of zero makes UpdateWavesBots draw the first
        /// interval.
        /// </summary>
        private float timeUntilNextScream = 0f;
        private const float TIME_BETWEEN_SCREAMS = 10f;

        /// <summary>
        /// Parallel to SupportedTypeProbabilities_Arena: entry i of one weights entry i of the
        /// other, so both arrays must keep the same length and order.
        /// </summary>
        public WeaponType[] SupportedTypes_Arena = new WeaponType[4]
        {
            WeaponType.Polearm,
            WeaponType.OneHand,
            WeaponType.OneHandShield,
            WeaponType.TwoHand
        };

        /// <summary>
        /// Weights summing to 1.0, walked as a cumulative distribution by GetArenaType: Polearm and
        /// OneHand get 20% each, OneHandShield and TwoHand 30% each.
        /// </summary>
        public float[] SupportedTypeProbabilities_Arena = new float[4]
        {
            0.2f,
            0.2f,
            0.3f,
            0.3f
        };

        public WeaponType[] SupportedTypes_Waves = new WeaponType[5]
        {
            WeaponType.Bow,
            WeaponType.Polearm,
            WeaponType.OneHand,
            WeaponType.OneHandShield,
            WeaponType.TwoHand
        };

        /// <summary>
        /// Wave weights, also summing to 1.0: Bow 30%, Polearm and OneHand 12.5% each,
        /// OneHandShield and TwoHand 22.5% each.
        /// </summary>
        public float[] SupportedTypeProbabilities_Waves = new float[5]
        {
            0.3f,
            0.125f,
            0.125f,
            0.225f,
            0.225f
        };

        /// <summary>
        /// Duel types have no weight table; UpdateDuelBots spawns an equal number of each.
        /// </summary>
        public WeaponType[] SupportedTypes_Duel = new WeaponType[5]
        {
            WeaponType.Bow,
            WeaponType.Polearm,
            WeaponType.OneHand,
            WeaponType.OneHandShield,
            WeaponType.TwoHand
        };

        /// <summary>
        /// Every duel bot ever spawned and not yet replaced; dead ones are swapped for a fresh bot
        /// of the same type and difficulty.
        /// </summary>
        public readonly List<DuelistBot> DuelBots = new List<DuelistBot>();
        /// <summary>
        /// Bots of the current wave only; MakeWaveBotsHarmless moves them all into
        /// previousWaveBots.
        /// </summary>
        public readonly List<WavesBot> WaveBots = new List<WavesBot>();
        /// <summary>
        /// Bots from earlier waves; each is dropped once its agent is null, has id -1 or is dead.
        /// </summary>
        private List<WavesBot> previousWaveBots = new List<WavesBot>();
        public readonly List<ArenaBot> ArenaBots = new List<ArenaBot>();
        private System.Random _random = new System.Random();
        /// <summary>
        /// Cap on wave bots alive at once; spawning pauses at this count even if the wave has more
        /// left.
        /// </summary>
        private const int MAX_WAVES_BOTS = 30;
        public const int BOTS_PER_TYPE = 3;
        /// <summary>
        /// Fraction of duel spawn points added as extra duel bots per weapon type.
        /// </summary>
        public const float SPAWN_POINT_RATIO = 0.05f;
        /// <summary>
        /// Set by SetNewWave and decremented by each SpawnWavesBot call.
        /// </summary>
        private int remaining_bots_this_wave = 0;
        private Bot.Difficulty current_difficulty;
        /// <summary>
        /// Plus-or-minus spread in seconds applied to the arena respawn interval.
        /// </summary>
        public float VARIANCE = 4;
        /// <summary>
        /// World time after which the next arena bot may spawn.
        /// </summary>
        private double nextArenaRespawn;
        private const float ARENA_AVERAGE_RESPAWN = 12f;
        private const float MIN_TIME_BETWEEN_SPAWNS = 0.5f;
        private const float MAX_TIME_BETWEEN_SPAWNS = 2f;
        /// <summary>
        /// Delay drawn at the last wave spawn, compared against time_since_spawned.
        /// </summary>
        private float next_spawn_time = 0;
        private float time_since_spawned = 0;

        /// <summary>
        /// Puts the bot on team index 1 and registers it; UpdateDuelBots also calls this to replace
        /// a dead bot with the same type and difficulty.
        /// </summary>
        public void SpawnDuelBot(WeaponType type, Bot.Difficulty difficulty)
        {
            DuelistBot bot = new DuelistBot(type, difficulty);
            bot.CreatePlayerData<DuelPlayerData>(My.Gamemode.Teams[1], null, null, null);
            DuelBots.Add(bot);
        }

        /// <summary>
        /// Draws a weighted weapon type, puts the bot on team index 3 and uses up one of the wave's
        /// remaining bots.
        /// </summary>
        public void SpawnWavesBot(Bot.Difficulty difficulty)
        {
            WavesBot bot = new WavesBot(GetWavesType(), difficulty);
            bot.CreatePlayerData<DuelPlayerData>(My.Gamemode.Teams[3], null, null, null);
            WaveBots.Add(bot);
            remaining_bots_this_wave--;
        }

        /// <summary>
        /// Same team index as wave bots, but leaves the wave counter untouched.
        /// </summary>
        public void SpawnArenaBot(Bot.Difficulty difficulty)
        {
            ArenaBot bot = new ArenaBot(GetArenaType(), difficulty);
            bot.CreatePlayerData<DuelPlayerData>(My.Gamemode.Teams[3], null, null, null);
            ArenaBots.Add(bot);
        }

        /// <summary>
        /// Samples by cumulative sum: a draw of 0.45 sees running totals 0.2, 0.4, 0.7 and stops at
        /// index 2, OneHandShield. A draw not below the final total leaves WeaponType.Default.
        /// </summary>
        private WeaponType GetArenaType()
        {
            float randomProb = _random.NextFloat();
            float runningProb = 0f;
            WeaponType result = WeaponType.Default;
            for (int i = 0; i < SupportedTypes_Arena.Length; i++)
            {
                runningProb += SupportedTypeProbabilities_Arena[i];
                if (randomProb < runningProb)
                {
                    result = SupportedTypes_Arena[i];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same cumulative sampling over the wave table: a draw of 0.5 sees 0.3, 0.425, 0.55 and
        /// returns OneHand.
        /// </summary>
        private WeaponType GetWavesType()
        {
            float randomProb = _random.NextFloat();
            float runningProb = 0f;
            WeaponType result = WeaponType.Default;
            for (int i = 0; i < SupportedTypes_Waves.Length; i++)
            {
                runningProb += SupportedTypeProbabilities_Waves[i];
                if (randomProb < runningProb)
                {
                    result = SupportedTypes_Waves[i];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Bots still alive from the last wave are made harmless and archived first. Then the
        /// counter and difficulty read by UpdateWavesBots are reset; any count left over from the
        /// old wave is overwritten.
        /// </summary>
        public void SetNewWave(int enemy_count, Bot.Difficulty difficulty)
        {
            MakeWaveBotsHarmless();
            remaining_bots_this_wave = enemy_count;
            current_difficulty = difficulty;
        }

        public void MakeWaveBotsHarmless()
        {
            // Only bots with a live, registered agent are made harmless; the rest are still moved
            // to the archive below.
            for (int i = 0; i < WaveBots.Count; i++)
            {
                if (WaveBots[i].Agent != null && WaveBots[i].Agent.Id != -1 && WaveBots[i].Agent.IsAlive)
                {
                    WaveBots[i].MakeHarmless();
                }
            }

            // clear all previous bots if they don't exist anymore
            for (int i = 0; i < previousWaveBots.Count; i++)
            {
                if (previousWaveBots[i].Agent == null || previousWaveBots[i].Agent.Id == -1 || previousWaveBots[i].Agent.IsDead)
                {
                    previousWaveBots.Remove(previousWaveBots[i]);
                    // Stepping back keeps i on the element that shifted into this slot after the
                    // removal.
                    i--;
                }
            }

            // add all new ones to previous and clear the list to make space for the new ones
            previousWaveBots.AddRange(WaveBots);
            WaveBots.Clear();
        }

        private void UpdateDuelBots(float time)
        {
            // Truncated toward zero: 60 spawn points times 0.05 gives 3 extras, so each of the
            // five duel types gets 6 bots, 30 in all.
            int extraBots = (int) (BelroTo.Duel.DuelServerController.SpawnPointCount * SPAWN_POINT_RATIO);
            // The roster is built only when the list is empty; after that it keeps its size
            // through one-for-one replacement below.
            if (DuelBots.Count == 0)
            {
                for (int i = 0; i < SupportedTypes_Duel.Length; i++)
                {
                    for (int j = 0; j < BOTS_PER_TYPE + extraBots; j++)
                    {
                        SpawnDuelBot(SupportedTypes_Duel[i], (Bot.Difficulty) Bot.Random.Next(3, 6));
                    }
                }
            }
            // The index advances only when nothing was removed, because RemoveAt shifts the next
            // bot into slot l. The replacement is appended at the end and is checked later in the
            // same pass; a null agent means it is skipped.
            for (int l = 0; l < DuelBots.Count;)
            {
                DuelistBot dbot = DuelBots[l];
                if (dbot.Agent != null && dbot.Agent.IsDead)
                {
                    WeaponType type = dbot.WeaponType;
                    Bot.Difficulty difficulty = dbot.SelectedDifficulty;
                    DuelBots.RemoveAt(l);
                    SpawnDuelBot(type, difficulty);
                }
                else
                {
                    l++;
                }
            }
        }

        private void UpdateArenaBots(float time)
        {
            // check if bot can be removed
            List<ArenaBot> removeList = new List<ArenaBot>();
            for (int k = 0; k < ArenaBots.Count; k++)
            {
                ArenaBot abot = ArenaBots[k];
                // A null agent keeps the bot; only a dead agent marks it for removal in the second
                // pass.
                if (abot.Agent != null && abot.Agent.IsDead)
                {
                    removeList.Add(abot);
                }
            }
            foreach (ArenaBot remove in removeList)
            {
                ArenaBots.Remove(remove);
            }

            // if we need to, respawn any bots
            int missingBots = Mathf.Max(BelroTo.Duel.DuelArenaServerController.DesiredBotCount - ArenaBots.Count, 0);
            if (missingBots > 0)
            {
                // At most one arena bot spawns per update.
                if (World.Time > nextArenaRespawn)
                {
                    SpawnArenaBot((Bot.Difficulty) Bot.Random.Next(3, 6));
                    // The interval shrinks with the shortfall: with 4 bots missing and a zero
                    // offset, (12 + 0) / 4 gives 3 seconds, so a large gap refills faster.
                    nextArenaRespawn = World.Time + (ARENA_AVERAGE_RESPAWN + _random.NextFloat(-VARIANCE, VARIANCE)) / missingBots;
                }
            }
            else
            {
                // While the arena is full the deadline keeps moving a full interval ahead, so the
                // first bot lost afterwards waits about one interval before being replaced.
                nextArenaRespawn = World.Time + ARENA_AVERAGE_RESPAWN + _random.NextFloat(-VARIANCE, VARIANCE);
            }
        }

        private void UpdateWavesBots(float time)
        {
            // check if bot can be removed
            List<WavesBot> removeList = new List<WavesBot>();
            for (int k = 0; k < WaveBots.Count; k++)
            {
                WavesBot abot = WaveBots[k];
                if (abot.Agent != null && abot.Agent.IsDead)
                {
                    removeList.Add(abot);
                }
            }
            foreach (WavesBot remove in removeList)
            {
                WaveBots.Remove(remove);
            }

            // if we need to, respawn any bots
            int botsToSpawn = Math.Min(MAX_WAVES_BOTS - WaveBots.Count, remaining_bots_this_wave);
            if (botsToSpawn > 0)
            {
                // An empty field spawns at once without waiting for the timer.
                if (WaveBots.Count == 0 || time_since_spawned >= next_spawn_time)
                {
                    SpawnWavesBot(current_difficulty);
                    next_spawn_time = _random.NextFloat(MIN_TIME_BETWEEN_SPAWNS, MAX_TIME_BETWEEN_SPAWNS);
                    time_since_spawned = 0;
                }
            }
            // Added after the check, so the frame of a spawn still counts toward the next delay.
            time_since_spawned += time;

            // The starting zero triggers the first interval draw here; later draws happen when a
            // yell fires.
            if (timeUntilNextScream == 0)
            {
                // Dividing by the square root of the bot count shortens the interval as the wave
                // grows: a draw of 12 with 9 bots gives 4 seconds.
                float yellDivisor = WaveBots.Count > 0 ? (float) Math.Sqrt(WaveBots.Count) : 1f;
                timeUntilNextScream = _random.NextFloat(5f, 15f) / yellDivisor;
            }
            // The timer runs only while wave bots exist. An empty field never yells, and the
            // accumulated time carries over to the next wave.
            if (WaveBots.Count > 0)
            {
                timeSinceScream += time;
                if (timeSinceScream > timeUntilNextScream)
                {
                    float yellDivisor = WaveBots.Count > 0 ? (float) Math.Sqrt(WaveBots.Count) : 1f;
                    // A random bot is chosen. The sound is found by name, resolved again by id in
                    // the event table, and played only if both lookups give a sound and the bot
                    // has an agent.
                    WavesBot abot = Helper.GetRandom<WavesBot>(WaveBots, _random);
                    string yell = yells[_random.Next(0, yells.Length)];
                    SoundEvent tempSound = SoundSystem._soundsDictionary[yell];
                    if (tempSound != null)
                    {
                        SoundEvent sound = SoundSystem._soundEvents[tempSound.Id];
                        if (sound != null && abot.Agent != null)
                        {
                            SoundTrigger.PlayAgentSoundSynced(new List<SoundEvent> { sound }, abot.Agent, true);
                        }
                    }
                    // The reset and redraw happen even when nothing was played, so a failed lookup
                    // still waits a full interval.
                    timeSinceScream = 0f;
                    timeUntilNextScream = _random.NextFloat(5f, 15f) / yellDivisor;
                }
            }
        }

        /// <summary>
        /// The base manager runs first, then duel, arena and waves in that order. The time argument
        /// feeds the wave spawn and yell timers, while arena respawns use World.Time.
        /// </summary>
        protected override void Update(float time)
        {
            base.Update(time);
            UpdateDuelBots(time);
            UpdateArenaBots(time);
            UpdateWavesBots(time);
        }

    }
}
