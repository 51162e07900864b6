/*
 * Draws a green marker over each living teammate. Every battle frame, Update adds widgets for
 * newly seen team agents in the world. It then removes markers for players who lost their agent,
 * died or changed team, and moves and scales the rest. The dictionary keyed by player data is the
 * only state, and it links each teammate to its widget.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Mathf = BelroTo.Sdk.Internals.Mathf;

namespace BelroTo.Mod
{
    internal class TeamIcons
    {
        private readonly Dictionary<PlayerData, TextWidget> _icons = new Dictionary<PlayerData, TextWidget>();
        private Vector2 _defaultSize = new Vector2(0.04f, 0.01f);

        public TeamIcons()
        {
            // Registers Update as a per-frame callback, so markers update without any further
            // calls.
            BattleEvent.BattleFrameStarted(Update, true);
        }

        private void Update(float time)
        {
            // While the local player has no active team nothing runs, so existing markers stay
            // where they were last placed.
            if (Network.MyPlayer.Get<PlayerData>()?.Team == null || !Network.MyPlayer.Get<PlayerData>().Team.Active)
            {
                return;
            }

            foreach (var agent in World.Agents.Where(agent => agent.GetPlayerData<PlayerData>()?.Team ==
                                                   Network.MyPlayer.Get<PlayerData>().Team))
            {
                var player = agent.GetPlayerData<PlayerData>();
                // The local player's own agent, dead agents and players who already have a marker
                // are skipped, so each teammate gets at most one widget.
                if (agent != Network.MyPlayer.Agent && agent.IsAlive && !_icons.ContainsKey(player))
                {
                    var widget = new TextWidget()
                    {
                        Size = _defaultSize
                    };
                    BelroTo.Game.GuiManager.AddWidget(widget);
                    widget.BackgroundTint = GuiColor.Green.Value;
                    _icons.Add(player, widget);
                }
            }

            // The loop runs over a copy so entries can be removed from _icons without invalidating
            // the enumeration.
            foreach (var data in new Dictionary<PlayerData, TextWidget>(_icons))
            {
                var player = data.Key;
                if (player.Agent == null || !player.IsAlive() || player.Team != Network.MyPlayer.Get<PlayerData>().Team)
                {
                    BelroTo.Game.GuiManager.RemoveWidget(data.Value);
                    _icons.Remove(player);
                }
                else
                {
                    // Anchors the marker at a point 2 units above the agent along Z, projected
                    // into screen coordinates.
                    var projection = World.View.Project(player.Agent.Position.Translation + new Vector3(0, 0, 2)).XY;
                    var distance = GeomHelper.GetDistance(player.Agent.Position.Translation, Camera.ViewerPosition.Translation, false);
                    // The scale falls with the square root of distance. At distance 4 it is 1,
                    // giving 0.04 by 0.01; at distance 16 it is 0.5, giving 0.02 by 0.005.
                    var value = 2 / Mathf.Sqrt(distance);
                    data.Value.Size = new Vector2(_defaultSize.X * value, _defaultSize.Y * value);
                    data.Value.Position = projection;
                }
            }
        }
    }
}
