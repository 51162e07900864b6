using System;
using System.Collections.Generic;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    /// <summary>
    /// Shared pieces of the conquest battle GUI: the names of the panels that belong to the
    /// strategic map (closed together), and the countdown labels whose text is read again on
    /// every refresh.
    /// </summary>
    internal static class ConquestBattleGui
    {
        public static readonly List<string> StrategicMapPanels = new List<string>
        {
            "strategicMapPanel", "CreateSquadPanel", "JoinSquadPanel", "SquadManagementPanel",
            "AllChatPanel", "SquadChatPanel", "TeamChatPanel"
        };

        /// <summary>
        /// A centred label showing what text() returns at each refresh.
        /// </summary>
        public static GuiLabel CreateCountdownLabel(Func<string> text)
        {
            return new GuiLabel(text())
            {
                TextFunction = text,
                TextSize = 2,
                TextColor = GuiColor.White,
                BackColor = GuiColor.Transparent,
                HorizontalAlignment = GuiHorizontalAlignment.Center,
                VerticalAlignment = GuiVerticalAlignment.Center
            };
        }
    }
}
