/*
 * Manages the bots for wave-based play. SetNewWave turns a wave table entry into counts of bosses,
 * special classes and peasants scaled by the living players, and each Update then feeds those
 * counts out one bot at a time. Bots from the previous wave are made harmless and moved into
 * previousWaveBots. That leaves only the current wave in WaveBots, which drives both the 30-bot
 * cap and the spawn timing. Update also has a random bot from WaveBots play a random yell, more
 * often when more bots are present.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class WavesAiManager : AbstractAiManager
    {
        private Random _random = new Random();

        private string[] yells = new string[] { "male1_trigger_yell", "male2_trigger_yell"};

        public WeaponType[] SupportedTypes_Waves = new [] {
            WeaponType.Bow, WeaponType.Polearm, WeaponType.OneHand, WeaponType.OneHandShield, WeaponType.TwoHand };
        /// <summary>
        /// Weights paired by index with SupportedTypes_Waves; the five values add up to 1.0.
        /// </summary>
        public float[] SupportedTypeProbabilities_Waves = new [] {
                 0.3f, 0.125f, 0.125f, 0.225f, 0.225f };

        public readonly List<WavesBot> WaveBots = new List<WavesBot>();

        /// <summary>
        /// Bots from earlier waves that were made harmless; kept out of WaveBots so they no longer
        /// count toward the cap or the spawn timing.
        /// </summary>
        private List<WavesBot> previousWaveBots = new List<WavesBot>();
        private const float TIME_BETWEEN_SCREAMS = 10.0f;

        private float timeSinceScream = 0.0f;
        /// <summary>
        /// Zero only before the first roll; UpdateWavesBots replaces it with a random interval on
        /// first use.
        /// </summary>
        private float timeUntilNextScream = 0.0f;

        private const int MAX_WAVES_BOTS = 30;

        /// <summary>
        /// Bots still to spawn in the current wave, set in SetNewWave and counted down by one per
        /// spawn.
        /// </summary>
        private int peasants_remaining = 0;
        private int special_remaining = 0;
        private int bosses_remaining = 0;
        

        private const float MIN_TIME_BETWEEN_SPAWNS = 0.5f;
        private const float MAX_TIME_BETWEEN_SPAWNS = 2.0f;

        /// <summary>
        /// Random delay before the next spawn; it starts at zero, so the first spawn is not held
        /// back.
        /// </summary>
        private float next_spawn_time = 0.0f;
        private float time_since_spawned = 0f;
        /// <summary>
        /// Builds one bot of the given class. Difficulty comes from the class table, and items and
        /// weapon type come from GetWavesBotItems. Its player data joins the waves_bots team with
        /// the class's stats and skills. The bot counts toward the cap as soon as it is added to
        /// WaveBots.
        /// </summary>
        public void SpawnWavesBot(WavesClass w_class)
        {
            Bot.Difficulty botDifficulty = WavesBotsData.BotDifficulty[w_class];
            WeaponType botWeaponType = WeaponType.Unarmed;
            List<AbstractItemBlueprint> blueprints = WavesBotsData.GetWavesBotItems(w_class, out botWeaponType);
            WavesBot wavesBot = new WavesBot(botWeaponType, botDifficulty);
            wavesBot.WavesDuelBlackboard.Class = w_class;
            wavesBot.CreatePlayerData<WavesPlayerData>(My.Gamemode.Teams[(int) WavesGamemode.TeamType.waves_bots], WavesBotsData.GetWavesBotCombatStats(w_class), WavesBotsData.GetWavesBotCombatSkills(w_class), blueprints);
            WaveBots.Add(wavesBot);
        }

        public void SetNewWave(int wave_number, int living_players)
        {
            // The current bots are retired before the counts change, so leftovers do not count
            // against the new wave.
            MakeWaveBotsHarmless();

            // An entry of (4, 1, 0) with 3 living players gives 12 peasants, 3 specials and no
            // bosses.
            Tuple<int, int, int> new_wave_details = WavesBotsData.WaveContents[wave_number];
            peasants_remaining = new_wave_details.Item1 * living_players;
            special_remaining = new_wave_details.Item2 * living_players;
            bosses_remaining = new_wave_details.Item3 * living_players;
        }

        public void MakeWaveBotsHarmless()
        {
            // Only bots with a live agent are made harmless, but every current bot is then moved
            // to previousWaveBots and WaveBots is emptied.
            for (int i = 0; i < WaveBots.Count; i++)
            {
                if(WaveBots[i].Agent != null && WaveBots[i].Agent.Id != -1 && WaveBots[i].Agent.IsAlive)
                    WaveBots[i].MakeHarmless();
            } ;   
            for (int i = 0; i < previousWaveBots.Count; i++)
            {
                if (previousWaveBots[i].Agent == null || previousWaveBots[i].Agent.Id == -1 || previousWaveBots[i].Agent.IsDead)
                    previousWaveBots.Remove(previousWaveBots[i]);
            }
            previousWaveBots.AddRange(WaveBots);
            WaveBots.Clear();
        }

        private void UpdateWavesBots(float time)
        {
            // Dead bots are collected first and removed afterwards, since removing from a List
            // inside its foreach throws; bots whose agent is still null stay.
            var deadBots = new List<WavesBot>();
            foreach (var waveBot in WaveBots)
            {
                if (waveBot.Agent != null && waveBot.Agent.IsDead)
                {
                    deadBots.Add(waveBot);
                }
            }

            foreach (var removable in deadBots)
            {
                WaveBots.Remove(removable);
            }


            // Spawning needs both a free slot under MAX_WAVES_BOTS and something left to spawn;
            // with 30 bots there is no slot, so nothing spawns even with bosses remaining.
            if (Math.Min(MAX_WAVES_BOTS - WaveBots.Count, (peasants_remaining + special_remaining + bosses_remaining)) > 0)
            {
                // With no bots present the next one spawns at once; otherwise it waits for the
                // random 0.5 to 2 delay. At most one bot spawns per call, bosses first, then a
                // random special class, then peasants.
                if (WaveBots.Count == 0 || time_since_spawned >= next_spawn_time)
                {
                    if (bosses_remaining > 0)
                    {
                        SpawnWavesBot(WavesClass.Boss);
                        bosses_remaining--;
                    }
                    else if (special_remaining > 0)
                    {
                        SpawnWavesBot(WavesBotsData.SpecialClasses[_random.Next(WavesBotsData.SpecialClasses.Count)]);
                        special_remaining--;
                    }
                    else if (peasants_remaining > 0)
                    {
                        SpawnWavesBot(WavesClass.Peasant);
                        peasants_remaining--;
                    }
                    else
                    {
                        Sdk.Internals.Game.Message("Uhhh? No classes remaining but we're still trying to spawn?");
                    }

                    next_spawn_time = _random.NextFloat(MIN_TIME_BETWEEN_SPAWNS, MAX_TIME_BETWEEN_SPAWNS);
                    time_since_spawned = 0;
                }
            }
            
            // Counts time since the last spawn; it is reset only when a bot is spawned.
            time_since_spawned += time;

            if (timeUntilNextScream == 0.0f)
            {
                // Yell intervals of 5 to 15 are divided by the square root of the bot count; 9
                // bots divide by 3, giving 1.67 to 5.
                var frac = (WaveBots.Count > 0 ? (float)Math.Sqrt(WaveBots.Count) : 1f);

                timeUntilNextScream = _random.NextFloat(5.0f, 15.0f) / frac;
            }

            // The yell timer only advances while the current wave has bots.
            if (WaveBots.Count > 0)
            {
                timeSinceScream += time;
                if (timeSinceScream > timeUntilNextScream)
                {
                    var frac = (WaveBots.Count > 0 ? (float)Math.Sqrt(WaveBots.Count) : 1f);
                    var waveBot = Helper.GetRandom(WaveBots, _random);
                    string yell = yells[_random.Next(0, yells.Length)];
                    // The yell name is resolved to a sound and then to its event; a null sound or
                    // event, or a bot without an agent, skips playback but the timer is still
                    // reset.
                    var sound = SoundSystem._soundsDictionary[yell];
                    
                    if (sound != null && waveBot.Agent != null)
                    {
                        var soundEvent = SoundSystem._soundEvents[sound.Id];
                        if (soundEvent != null)
                        {
                            SoundTrigger.PlayAgentSoundSynced(new List<SoundEvent>() { soundEvent }, waveBot.Agent, true);
                        }
                    }
                    
                    timeSinceScream = 0.0f;
                    timeUntilNextScream = _random.NextFloat(5.0f, 15.0f) / frac;
                }
            }
        }

        protected override void Update(float time)
        {
            // The base manager updates before the wave bots are handled.
            base.Update(time);
            UpdateWavesBots(time);
        }
    }
}
