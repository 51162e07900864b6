/*
 * Holds each player's battle state: team, company membership, combat skills and the respawn
 * request flag. The Company setter keeps the companies' player lists consistent and, on the
 * server, tells initialized clients about the move. Initialize places a player from a DTO onto a
 * team and company. SpawnAgent then builds a fighter from that company's gear and the stored
 * skills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.EpicBattle;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;
using Transform = BelroTo.Sdk.Internals.Transform;

namespace BelroTo.Mod
{
    class EpicBattlePlayerData : PlayerData
    {
        public Dictionary<CombatStats, int> CombatSkills;
        
        public EpicBattleTeam EpicBattleTeam => Team as EpicBattleTeam;

        public bool AwaitingSpawn { get; set; }

        private EpicBattleCompany _company;
        public EpicBattleCompany Company
        {
            get => _company;
            set
            {
                if (_company == value) return;

                // The player leaves the old company before joining the new one, so through this
                // setter it sits in at most one company's list.
                _company?.RemovePlayer(this);
                _company = value;
                _company?.AddPlayer(this);

                // Clients are sent the player's id and the new company id, or -1 when the player
                // has no company; only once the player has its id, as clients know it.
                if(Network.IsServer && Initialized)
                    EpicBattleStateSyncNetworkMessages.PlayerChangedCompany.SendToInitializedClientsExcludeServer(Id, _company == null ? -1 : _company.Id);
            }
        }
        
        public EpicBattlePlayerData()
        { }

        public EpicBattlePlayerData(Sdk.Internals.Network.Player player) : base(player)
        {
        }
        
        public override Agent SpawnAgent(Transform pos)
        {
            var agent = SuperKludge.SpawnFighter(pos);
            var data = new HumanAgentData();
            data.AssignAgent(agent);
            agent.UserData = data;
            agent.Get<HumanAgentData>().BodyMorph = new AgentBodyMorph();
            
            // Company must be set before spawning, since its gear is read here. Each blueprint
            // yields a new item instance.
            foreach (var item in Company.Gear)
            {
                agent.Get<HumanAgentData>().Inventory.AddItem(item.CreateInstance(), true);
            }

            // A bow or crossbow with no projectile pack equipped gets a medium quiver added, so
            // the spawned archer has ammunition.
            if (data.Inventory.WeaponEquipped?.WeaponType == WeaponType.Crossbow || data.Inventory.WeaponEquipped?.WeaponType == WeaponType.Bow)
            {
                if(data.Inventory.ProjectilePackEquipped == null)
                    data.Inventory.AddItem(Items.BlueprintByKey("medium_quiver").CreateInstance(), true);
            }
            
            // CombatSkills comes from Initialize and must be non-null here.
            foreach (var skill in CombatSkills)
            {
                agent.Get<HumanAgentData>().SetStat(skill.Key ,skill.Value);
            }

            
            agent.Player = Player;
            agent.Get<HumanAgentData>().Spawn();
            agent.Get<HumanAgentData>().PlayerData = this;

            return agent;
        }

        public void Initialize(EpicBattlePlayerDto dto, Player player)
        {
            CombatSkills = dto.CombatSkills;
            // First throws if neither EpicBattleTeam has the DTO's kingdom id.
            Team = BelroTo.EpicBattle.EpicBattleTeams.First(team => team.KingdomId == dto.KingdomId);
            // A blank or whitespace join code never matches, so such players fall through to
            // automatic placement.
            Company = EpicBattleTeam.Companies.FirstOrDefault(company => !string.IsNullOrWhiteSpace(dto.JoinCode) && company.JoinCode == dto.JoinCode);

            if (Company == null)
            {
                // During warmup, only companies without a join code are filled automatically;
                // later, any company with room qualifies. The company with the most free slots
                // wins. Example: A with MaxPlayers 10 and 4 players has 6 free, B with 8 and 1
                // player has 7 free, so B is chosen.
                if (BelroTo.EpicBattle.State == EpicBattleState.Warmup)
                {
                    Company = EpicBattleTeam.Companies.Where(company => (company.MaxPlayers - company.PlayersCount) > 0 && string.IsNullOrWhiteSpace(company.JoinCode)).OrderByDescending(company => company.MaxPlayers - company.PlayersCount).FirstOrDefault();
                }
                else
                {
                    Company = EpicBattleTeam.Companies.Where(company => (company.MaxPlayers - company.PlayersCount) > 0).OrderByDescending(company => company.MaxPlayers - company.PlayersCount).FirstOrDefault();
                }
            }

            if (Company == null)
            {
                throw new Exception($"Company of player {player.Name} is null, his kingdom id is {dto.KingdomId}");
            }
            
            // The team is finally taken from the company's spawn position, replacing the
            // kingdom-based team chosen above.
            Team = Company.SpawnPosition.Team;
        }
    }
}
