/*
 * Keeps per-player state for humans and bots: score, kills, deaths, streaks, combat times and team
 * membership. Its setters raise quest events and keep team player lists in step. Players and bots
 * are told apart by whether Player is null, and PlayerExtension attaches instances to
 * Player.UserData and reads them back by type. State crosses the network through MessagePut and
 * MessageGet, which must write and read the same fields in the same order. GetTitlesPlayerName
 * builds a colour-marked display name from the base name, a title, and either a bracketed part of
 * the name or a clan tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class PlayerData
    {
        public Player Player;
        private AbstractBot _bot;
        private Team _team;
        private Agent _ClientAgent;
        private string baseName;

        public TitleDto Title;

        public int Score;
        /// <summary>
        /// Window, in World.Time units, after LastForGloryAndHonourMessage during which kills also
        /// count toward ForHonorAndGloryKills.
        /// </summary>
        private const float FOR_HONOR_AND_GLORY_TIME = 60f;
        private int _kills;
        private int _deaths;

        public int TeamKillPoints;
        public double LastTeamhitDataUpdate;
        public double LastReceivedHitTime;
        public double LastGaveHitTime;
        public double LastGotBlockedTime;
        public double LastDidBlockTime;
        private int _damageStreak;
        public int ForHonorAndGloryKills;

        /// <summary>
        /// Player-backed data returns Player.Agent while the player is valid, else null. Without a
        /// player, a non-client returns the bot's agent when a bot is set and otherwise the stored
        /// agent; a client always returns the stored agent.
        /// </summary>
        public Agent Agent
        {
            get
            {
                if (!Network.IsClient)
                {
                    if (Player != null)
                    {
                        if (!Player.Valid) return null;
                        return Player.Agent;
                    }

                    return this.Bot != null ? this.Bot.Agent : _ClientAgent;
                }

                if (Player != null)
                {
                    if (!Player.Valid) return null;
                    return Player.Agent;
                }

                return _ClientAgent;
            }
            set
            {
                // The stored agent is also handed to the bot, if there is one.
                _ClientAgent = value;
                if (this.Bot != null) this.Bot.SetAgent(value);
            }
        }

        public string Name
        {
            get { return baseName; }
            set { baseName = value; }
        }

        public int Kills
        {
            get { return _kills; }
            set
            {
                // Only an increase counts: the difference is added to KillStreak, so going from 3
                // to 5 kills adds 2. A decrease or an equal value is just stored.
                if (value > _kills)
                {
                    KillStreak += value - _kills;

                    if (Game.IsDedicatedServer)
                    {
                        BelroTo.QuestEvents?.OnKillStreakIncremented(Player, KillStreak);
                    }

                    // Counts a glory kill only if a glory message has happened (value above 0) and
                    // lies within FOR_HONOR_AND_GLORY_TIME of now.
                    if (LastForGloryAndHonourMessage > 0 && World.Time - LastForGloryAndHonourMessage < FOR_HONOR_AND_GLORY_TIME)
                    {
                        ForHonorAndGloryKills++;
                        BelroTo.QuestEvents?.ForHonorAndGloryIncremented(Player, ForHonorAndGloryKills);
                    }
                }

                _kills = value;
            }
        }

        public int Deaths
        {
            get { return _deaths; }
            set
            {
                // Any rise in deaths resets both the kill streak and the damage streak.
                if (value > _deaths)
                {
                    ResetStreaks();
                }

                _deaths = value;
            }
        }

        public int DamageStreak
        {
            get { return _damageStreak; }
            set
            {
                // The quest event gets the new streak value, and only on an increase, so a reset
                // to 0 raises nothing.
                if (value > _damageStreak)
                {
                    BelroTo.QuestEvents?.OnDamageStreakIncremented(Player, value);
                }

                _damageStreak = value;
            }
        }

        public int KillStreak { get; set; }

        public double LastActive { get; set; }
        public double TimeJoined { get; set; }
        /// <summary>
        /// Stays -1 until the first glory message, which keeps the window check in Kills from
        /// passing.
        /// </summary>
        public double LastForGloryAndHonourMessage = -1;

        public AbstractBot Bot
        {
            get { return _bot; }
            set { _bot = value; }
        }
        public bool IsBot
        {
            // Data without a Player is a bot; bots show a Ping of -1, as do invalid players.
            get { return Player == null; }
        }

        public int Ping
        {
            get
            {
                return IsBot ? -1 : Player.Valid ? Player.Ping : -1;
            }
        }
        public int Id { get; set; }
        public bool Initialized { get; set; }
        public bool InSpawnQueue { get; set; }
        public DateTime MutedUntil { get; set; }
        public bool ShowStats { get; set; }

        /// <summary>
        /// The clan tag comes only from BattlegroundsPlayerData; other data passes an empty tag, so
        /// GetTitlesPlayerName keeps any bracketed part of the name instead.
        /// </summary>
        public string GetName(Color name_color, bool handle_colour = false)
        {
            string title = "";
            if (this is BattlegroundsPlayerData && !string.IsNullOrEmpty(((BattlegroundsPlayerData)this).ClanTag))
                title = ((BattlegroundsPlayerData)this).ClanTag;
            return GetTitlesPlayerName(Title, baseName, name_color, title, handle_colour);
        }

        public virtual void ResetStreaks()
        {
            KillStreak = 0;
            DamageStreak = 0;
        }

        //returns base_name with prefix and suffix title if present
        public static string GetTitlesPlayerName(TitleDto title, string base_name, Color name_color, string clan_tag, bool handle_colour = false)
        {
            // Sets the prefix or the suffix from the title, depending on its type; an empty title
            // text adds neither.
            string prefix = "", suffix = "";
            if (title != null && !string.IsNullOrEmpty(title.Text))
            {
                if (title.Type == CharacterTitleType.Prefix)
                    prefix = title.Text;
                else if (title.Type == CharacterTitleType.Suffix)
                    suffix = title.Text;
            }
            string color_ribbon_clan = "";
            string name = base_name;
            string original_color = $"\uE0000{name_color.Value:X}\uE000";
            // Cuts the first bracketed span out of the name. Scanning stops at a second '[', and
            // pos_last_0 ends just past the last ']' seen. Example: 'Bob [ABC] x' gives
            // pos_first_0 4, pos_last_0 9, span '[ABC]', and name 'Bobx' from the trimmed pieces
            // 'Bob' and 'x'.
            if (base_name.Contains("[") && base_name.Contains("]"))
            {
                int pos_first_0 = Int32.MaxValue;
                int pos_last_0 = 0;
                for(int i = 0;i < base_name.Length; i++)
                {
                    if (base_name[i] == '[')
                    {
                        if (pos_first_0 < int.MaxValue) break;//if we have two opening but no closing brackets
                        if (i < pos_first_0)
                            pos_first_0 = i;
                    }
                    if (base_name[i] == ']' && i > pos_last_0)
                        pos_last_0 = i + 1;
                }
                // With no ']' after the first '[', the span is empty. Example: ']a[' has ']' at 0
                // and '[' at 2, so the span is empty and the name stays ']a['.
                if (pos_last_0 < pos_first_0) pos_last_0 = pos_first_0;
                color_ribbon_clan = base_name.Substring(pos_first_0, pos_last_0 - pos_first_0);

                string pre_cleaned = GetCleanedEnds(base_name.Substring(0, pos_first_0));
                string suff_cleaned = base_name.Substring(pos_last_0, base_name.Length - pos_last_0);
                suff_cleaned = GetCleanedEnds(suff_cleaned);

                name = pre_cleaned + suff_cleaned;
            }
            // A name made only of the bracketed span keeps that span as the name, in the name
            // colour, and drops the separate ribbon.
            if (name == "")
            {
                name = $"{original_color}{color_ribbon_clan}";
                color_ribbon_clan = "";
            }
            else
            {
                // Without a clan tag, the bracketed span leads in the name colour followed by a
                // space; with a tag, the span is replaced by the tag in brackets in a fixed
                // colour.
                if (clan_tag == "")
                    color_ribbon_clan = $"\uE0000{name_color.Value:X}\uE000" + (color_ribbon_clan.Length > 0 ? color_ribbon_clan + " " : "");
                else
                {
                    color_ribbon_clan = "\uE0000FFB8B8B8\uE000" + "[" + clan_tag + "] ";
                }
                name = $"\uE0000{name_color.Value:X}\uE000" + name;
            }
            // Prefix and suffix always carry a fixed colour marker, even when empty; a space
            // separates them from the name only when they are present.
            prefix = "\uE0000FFEAC648\uE000" + (prefix.Length > 0 ? prefix + " " : "");
            suffix = "\uE0000FFEAC648\uE000" + (suffix.Length > 0 ? " " + suffix : "");
            // handle_colour appends the name colour marker at the end.
            return color_ribbon_clan + prefix + name + suffix + (handle_colour ? original_color : "");
        }

        /// <summary>
        /// Trims only space characters from both ends; an empty or all-space string returns empty.
        /// Example: '  ab ' gives 'ab'.
        /// </summary>
        private static string GetCleanedEnds(string s)
        {
            int end_index = -1;
            for (int i = s.Length - 1; i >= 0; i--)
            {
                if (s[i] != ' ')
                {
                    end_index = i;
                    break;
                }
            }

            int start_index = s.Length - 1;
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != ' ')
                {
                    start_index = i;
                    break;
                }
            }

            if (end_index != -1)
            {
                return s.Substring(start_index, end_index + 1 - start_index);
            }
            return "";
        }

        /// <summary>
        /// Id of the team to move to, or -1 when no swap is scheduled.
        /// </summary>
        public int TeamSwapScheduled { get; set; }

        public const double TimeSinceEngagedInCombatToForceTeamSwap = 5;

        public Team Team
        {
            get { return _team; }
            set
            {
                // Moves this data between team player lists; assigning the current team does
                // nothing and raises no event.
                if (_team == value) return;
                if (_team != null)
                {
                    _team.Players.Remove(this);
                }

                _team = value;

                if (_team != null)
                {
                    Color teamColor = _team.Color;
                    _team.Players.Add(this);
                    // Clients retint an agent that has a real id; the event below fires even when
                    // the new team is null.
                    if (!Game.IsDedicatedServer && Agent != null && Agent.Id != -1)
                        Agent?.Get<HumanAgentData>()?.TintWithTeamColors();
                }

                if (BelroTo.Game.PlayersEventsManager != null)
                {
                    BelroTo.Game.PlayersEventsManager.OnTeamSwitch(this, _team);
                }
            }
        }

        /// <summary>
        /// Runs the parameterless constructor first, so team placement happens before Player and
        /// Name are set.
        /// </summary>
        public PlayerData(Player player) : this()
        {
            if (player != null)
            {
                Player = player;
                Name = player.Name;
            }
        }

        /// <summary>
        /// Setting Kills and Deaths from 0 to 0 raises no streak events. The first team is joined
        /// directly, bypassing the Team setter, so no team-switch event fires.
        /// </summary>
        public PlayerData()
        {
            Score = 0;
            Kills = 0;
            Deaths = 0;
            TeamSwapScheduled = -1;

            if (BelroTo.Game.Teams != null)
            {
                this._team = BelroTo.Game.Teams[0];
                this._team?.Players.Add(this);
            }
        }

        /// <summary>
        /// Humans are valid through their Player, bots through their Bot.
        /// </summary>
        public virtual bool Valid => !IsBot && Player.Valid ||
                                     IsBot && Bot.Valid;

        /// <summary>
        /// Spawns a fighter, links it to this player and attaches a new HumanAgentData as its
        /// UserData.
        /// </summary>
        public virtual Agent SpawnAgent(Transform pos)
        {
            Agent agent = SuperKludge.SpawnFighter(pos);
            agent.Player = this.Player;

            HumanAgentData data = new HumanAgentData();
            Game.Message("Created HumanAgentData in PlayerData.SpawnAgent");
            data.AssignAgent(agent);
            agent.UserData = data;
            return agent;
        }

        public void Suicide()
        {
            Agent.Get<HumanAgentData>().Die(HitAnimations.Instance.GetFallDeathAnimation(Agent, 100), true);
        }

        public virtual bool IsAlive()
        {
            var agent = Agent;
            // A missing agent, an id of -1 or an invalid agent counts as dead.
            if (agent == null || agent.Id == -1 || !agent.Valid) return false;
            return agent.IsAlive;
        }

        /// <summary>
        /// Wire layout: id 32 bits, team index 3 bits, then kills, deaths and score 16 bits each
        /// (kills and score with offsets -100 and -1000, passed on both sides), then a 16-bit check
        /// value. MessageGet must read in this exact order, and overrides need to keep it.
        /// </summary>
        public virtual void MessagePut(Message message)
        {
            message.PutInt(Id, 32);
            message.PutInt(Team.Id, 3);
            message.PutInt(Kills, 16, -100);
            message.PutInt(Deaths, 16);
            message.PutInt(Score, 16, -1000);
            message.PutInt(magic, 16);
        }
        public virtual void MessageGet(Message message)
        {
            // Assigning through the Team, Kills and Deaths setters moves team lists and updates
            // streaks and events, just as a local change would.
            Initialized = true;
            Id = message.TakeInt(32);
            Team = BelroTo.Game.Teams[message.TakeInt(3)];
            Kills = message.TakeInt(16, -100);
            Deaths = message.TakeInt(16);
            Score = message.TakeInt(16, -1000);
            // A mismatched check value only logs a message; the values already read are kept.
            if (message.TakeInt(16) != magic)
            {
                Game.Message("PlayerData magic network number does not match");
            }
        }

        private const int magic = 25725;

        public bool ShouldSwapTeamsNow()
        {
            // A swap happens only once all hit and block times are older than 5 before now.
            // Example: Engine.Time 100 gives 95, so a hit received at 96 delays the swap.
            var timeSincePlayerHitCheck = Engine.Time - TimeSinceEngagedInCombatToForceTeamSwap;
            return Initialized && Team != null &&
                   TeamSwapScheduled != -1 && TeamSwapScheduled != Team.Id &&
                   LastReceivedHitTime < timeSincePlayerHitCheck &&
                   LastGaveHitTime < timeSincePlayerHitCheck &&
                   LastGotBlockedTime < timeSincePlayerHitCheck &&
                   LastDidBlockTime < timeSincePlayerHitCheck;
        }
    }

    static class PlayerExtension
    {
        public static T Get<T>(this Player player) where T : PlayerData
        {
            // Null when UserData is missing or of another type.
            return player.UserData as T;
        }
        public static T GetPlayerData<T>(this Agent agent) where T : PlayerData
        {
            return agent.Get<HumanAgentData>()?.PlayerData as T;
        }
    

        /// <summary>
        /// Returns the attached data of type T, or creates one, links it to the player and stores
        /// it in UserData; data of another type already there is replaced.
        /// </summary>
        public static T GetOrCreate<T>(this Player player) where T : PlayerData, new()
        {
            T playerData = player.UserData as T;
            if (playerData == null)
            {
                playerData = new T();
                playerData.Player = player;
                playerData.Name = player.Name;
                player.UserData = playerData;
            }
            return playerData;
        }
    }
}
