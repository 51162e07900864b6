using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;

namespace BelroTo.Mod
{
    /// <summary>
    /// Player data of the battlegrounds modes: the character the master server sent for the
    /// player (Initialize), spawning it with its gear and stats, and XP/CP rewards.
    /// </summary>
    public class BattlegroundsPlayerData : PlayerData
    {
        public long CharacterId;
        public long SteamId;
        public int Level;
        public long Squad;
        public string ClanTag;
        public string ClanEmblem;
        public Color ClanEmblemColour;
        public bool IsEventInitiator;
        public List<QuestDto> Quests = new List<QuestDto>();

        /// <summary>
        /// UTC time of the character's last first win of a day; a daily win is available when its
        /// date is before today.
        /// </summary>
        public DateTime MostRecentFirstWin;

        /// <summary>
        /// The team the master server put the player in (1 or 2), 0 when it chose none.
        /// </summary>
        public int TeamAssignedByMasterServer;

        public bool WasActive;
        public bool SentPlayerCountNotification;
        public int XpGained;
        public int XpGainedCurrentRound;

        public AgentBodyMorph PlayerBodyMorph;
        public Dictionary<string, string> VisualFeatures;
        internal List<AbstractItemBlueprint> SelectedItems = new List<AbstractItemBlueprint>();
        // Every stat starts at 15 and every skill at 3, as an agent's (HumanAgentData.AssignAgent); bots adjust them.
        public Dictionary<CombatStats, int> CombatStats = Enum.GetValues(typeof(CombatStats)).Cast<CombatStats>().Distinct().ToDictionary(s => s, s => 15);
        public Dictionary<CombatSkills, int> CombatSkills = Enum.GetValues(typeof(CombatSkills)).Cast<CombatSkills>().Distinct().ToDictionary(s => s, s => 3);

        public BattlegroundsPlayerData(Player player) : base(player)
        {
        }

        public BattlegroundsPlayerData()
        {
        }

        internal void Initialize(BattlegroundsPlayerDto dto, Player player)
        {
            Player = player;
            CharacterId = dto.CharacterId;
            SteamId = dto.SteamId;
            Name = dto.Name;
            Level = dto.Level;
            TeamAssignedByMasterServer = dto.AssignedTeam;
            MutedUntil = dto.MutedUntil;
            Squad = dto.Squad;
            Title = dto.Title;
            ClanTag = dto.ClanTag;
            ClanEmblem = dto.ClanEmblem;
            ClanEmblemColour = new Color(dto.ClanEmblemColour);
            IsEventInitiator = dto.IsEventInitiator;
            Quests = dto.Quests;
            MostRecentFirstWin = dto.MostRecentFirstWin;
            PlayerBodyMorph = new AgentBodyMorph(dto.CharMorphData);
            VisualFeatures = GetDataSourceFeatures(dto.VisualFeatures);

            SelectedItems = new List<AbstractItemBlueprint>();
            foreach (var item in dto.Inventory)
            {
                var blueprint = ItemsHelper.CreateBlueprint(item.Type);
                foreach (var partId in item.PartIds)
                {
                    var partDto = dto.Parts.FirstOrDefault(p => p.Id == partId);
                    var part = partDto == null ? null : Items.PartByKey(partDto.ItemKey);
                    if (part != null)
                        blueprint.Parts[part.Part] = Tuple.Create(part, 0);
                }
                blueprint.CalculateItemStats();
                SelectedItems.Add(blueprint);
            }

            if (dto.Stats != null)
            {
                CombatStats[global::BelroTo.Common.CombatStats.Damage] = dto.Stats.Damage;
                CombatStats[global::BelroTo.Common.CombatStats.Hp] = dto.Stats.Health;
                CombatStats[global::BelroTo.Common.CombatStats.MovementSpeed] = dto.Stats.MovementSpeed;
                CombatStats[global::BelroTo.Common.CombatStats.AttackSpeed] = dto.Stats.AttackSpeed;
            }
            if (dto.Skills != null)
            {
                CombatSkills[global::BelroTo.Common.Common.CombatSkills.Melee] = dto.Skills.Melee;
                CombatSkills[global::BelroTo.Common.Common.CombatSkills.Ranged] = dto.Skills.Ranged;
                CombatSkills[global::BelroTo.Common.Common.CombatSkills.Armor] = dto.Skills.Armor;
            }
        }

        /// <summary>
        /// Spawns the character with its gear, stats and skills, the way EpicBattlePlayerData
        /// spawns a company member.
        /// </summary>
        public override Agent SpawnAgent(Transform pos)
        {
            var agent = SuperKludge.SpawnFighter(pos);
            agent.Player = Player;
            var data = new HumanAgentData();
            data.AssignAgent(agent);
            agent.UserData = data;
            data.PlayerData = this;

            foreach (var item in SelectedItems)
            {
                data.Inventory.AddItem(item.CreateInstance(), true);
            }

            // Bows and crossbows get a medium quiver when the gear did not include a projectile
            // pack.
            if (data.Inventory.WeaponEquipped?.WeaponType == WeaponType.Crossbow || data.Inventory.WeaponEquipped?.WeaponType == WeaponType.Bow)
            {
                if (data.Inventory.ProjectilePackEquipped == null)
                    data.Inventory.AddItem(Items.BlueprintByKey("medium_quiver").CreateInstance(), true);
            }

            foreach (var stat in CombatStats)
            {
                data.SetStat(stat.Key, stat.Value);
            }
            foreach (var skill in CombatSkills)
            {
                data.SetSkill(skill.Key, skill.Value);
            }

            data.Spawn();
            // A bot's agent reaches its Bot (and starts its state machine) through Agent.
            if (IsBot)
                Agent = agent;
            return agent;
        }

        /// <summary>
        /// The stats of the mode, sent to the master server; null in modes without any.
        /// </summary>
        public virtual AbstractBattleStatsDto GetStats()
        {
            return null;
        }

        public bool IsStatsEmpty()
        {
            var stats = GetStats();
            return stats == null || stats.IsEmpty();
        }

        public void ClearStats()
        {
            GetStats()?.Clear();
        }

        public void EarnXp(int xp, XpRewards reason)
        {
            EarnXpAndCp(xp, reason, 0, CpRewards.BattlePlayed);
        }

        public void EarnCp(int cp, CpRewards reason)
        {
            if (IsBot)
                return;
            BelroTo.Game.BattlegroundsServerController.AddXp(this, 0, cp);
            if (Player != null && Player.Valid)
                BattlegroundsNetworkMessages.CpReceived.SendToClient(Player, cp, reason);
        }

        /// <summary>
        /// Books the XP (and CP, when cp is not 0) with the server controller, which sends it to
        /// the master server, and tells the player's client. Bots earn nothing.
        /// </summary>
        public void EarnXpAndCp(int xp, XpRewards xpReason, int cp, CpRewards cpReason)
        {
            if (IsBot)
                return;
            BelroTo.Game.BattlegroundsServerController.AddXp(this, xp, cp);
            if (Player == null || !Player.Valid)
                return;
            BattlegroundsNetworkMessages.XpReceived.SendToClient(Player, xp, xpReason);
            if (cp != 0)
                BattlegroundsNetworkMessages.CpReceived.SendToClient(Player, cp, cpReason);
        }

        /// <summary>
        /// Maps the character's chosen feature options to the model reference of each face
        /// feature; a feature with no chosen option gets its first option.
        /// </summary>
        public static Dictionary<string, string> GetDataSourceFeatures(List<string> features)
        {
            var references = new Dictionary<string, string>();
            foreach (var feature in BodyMorphData.FaceFeatures)
            {
                if (feature.Value.Count == 0)
                    continue;
                var chosen = feature.Value.FirstOrDefault(option => features != null && features.Contains(option.Key));
                references[feature.Key] = chosen.Key != null ? chosen.Value : feature.Value.First().Value;
            }
            return references;
        }
    }
}
