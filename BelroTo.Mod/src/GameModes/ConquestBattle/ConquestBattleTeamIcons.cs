/*
 * Each frame it builds the list of the local squad's other members, then for each living one
 * reuses or creates a widget keyed by player id, tints it and places it at the screen projection
 * of a point above the agent. A second pass over a copy of the dictionary removes the widget of
 * every id that failed that test. The _icons dictionary is the only state carried from one frame
 * to the next.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Mathf = BelroTo.Sdk.Internals.Mathf;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    /// <summary>
    /// Draws a widget above each living member of the local player's squad, yellow for the squad
    /// leader and blue for the others, the way TeamIcons marks teammates.
    /// </summary>
    internal class ConquestBattleTeamIcons
    {
        /// <summary>
        /// One widget per player id, kept across frames so a member's icon is moved and resized
        /// rather than recreated.
        /// </summary>
        private readonly Dictionary<int, TextWidget> _icons = new Dictionary<int, TextWidget>();
        private Vector2 _defaultSize = new Vector2(0.03f, 0.03f);

        public ConquestBattleTeamIcons()
        {
            BattleEvent.BattleFrameStarted(Update, true);
        }

        private void Update(float time)
        {
            var squad = global::BelroTo.Mod.BelroTo.ConquestBattle.Client.PlayerSquad;
            // With no squad the list is empty, so the cleanup pass below removes every icon.
            var members = squad?.Members.Select(member => member.PlayerId).Where(id => id != Network.MyPlayer.Id).ToList()
                          ?? new List<int>();

            foreach (var playerId in members)
            {
                var agent = Network.GetPlayerById(playerId)?.Agent;
                if (agent == null || !agent.IsAlive)
                    continue;

                if (!_icons.TryGetValue(playerId, out var widget))
                {
                    widget = new TextWidget { Size = _defaultSize };
                    BelroTo.Game.GuiManager.AddWidget(widget);
                    _icons.Add(playerId, widget);
                }
                widget.BackgroundTint = squad.SquadLeader?.PlayerId == playerId ? GuiColor.Yellow.Value : GuiColor.Blue.Value;

                var projection = World.View.Project(agent.Position.Translation + new Vector3(0, 0, 2.3f)).XY;
                var distance = GeomHelper.GetDistance(agent.Position.Translation, Camera.ViewerPosition.Translation, false);
                // Icons shrink with the square root of distance: at 4 units scale is 1 and the
                // icon stays 0.03 wide, at 16 units scale is 0.5 and it is 0.015.
                var scale = 2 / Mathf.Sqrt(distance);
                widget.Size = new Vector2(_defaultSize.X * scale, _defaultSize.Y * scale);
                widget.Position = projection;
            }

            // Members that left the squad, died or lost their agent lose their icon.
            foreach (var pair in _icons.ToList())
            {
                var agent = Network.GetPlayerById(pair.Key)?.Agent;
                // Iterating a copy lets entries be removed from _icons inside the loop.
                if (!members.Contains(pair.Key) || agent == null || !agent.IsAlive)
                {
                    BelroTo.Game.GuiManager.RemoveWidget(pair.Value);
                    _icons.Remove(pair.Key);
                }
            }
        }
    }
}
