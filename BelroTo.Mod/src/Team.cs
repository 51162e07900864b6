/*
 * Holds a team's id, name, active flag and the PlayerData list that PlayerData.Team keeps in step.
 * Colours are stored only off a dedicated server, and setting them retints every valid agent among
 * the team's players. IsFriendly treats only the same team as friendly, and never in Deathmatch or
 * a DuelGamemode.
 */
using BelroTo.Sdk.Internals.Network;
using System.Collections.Generic;
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;

namespace BelroTo.Mod
{
    public class Team
    {
        public string Name;
        private Color _color;
        private Color _ribbonColor;
        public bool Active;
        public int Id;
        public List<PlayerData> Players = new List<PlayerData>();

        private Color _guiColor;
        public Color GuiColor
        {
            get { return _guiColor; }
        }

        public Color Color
        {
            get { return _color; }
        }

        public Color RibbonColor
        {
            get { return _ribbonColor; }
        }

        public void SetTeamColors(Color tintColor, Color ribbonColor, Color guiColor)
        {
            // Dedicated servers keep no colours and tint nothing.
            if (Game.IsDedicatedServer) return;
            _guiColor = guiColor;
            _color = tintColor;
            _ribbonColor = ribbonColor;

            foreach (var player in Players)
            {
                Agent agent = player.Agent;
                if (agent == null) continue;
                if (!agent.Valid) continue;
                agent.Get<HumanAgentData>().TintWithTeamColors();
            }
        }

        public Team(int id, string name, bool active = true)
        {
            Id = id;
            Name = name;
            Active = active;
        }

        public override string ToString()
        {
            return Name;
        }

        public virtual string ScoreboardHeader { get { return Name; } }

        public bool IsFriendly(Team team)
        {
            // Example: two players on the same team in Deathmatch are not friendly, and players on
            // different teams never are.
            if (team != this) return false;
            return BelroTo.Game.Name != "Deathmatch" && !(BelroTo.Game is DuelGamemode);
        }
    }
}
