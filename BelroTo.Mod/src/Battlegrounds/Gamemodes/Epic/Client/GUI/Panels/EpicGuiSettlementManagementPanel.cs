/*
 * Dialog for switching a settlement between faction property and not. Update loads the current
 * setting and the settlement id, and the user picks true or false in a two-item list. Apply posts
 * a change to the master server only when the choice differs from what Update loaded, then closes
 * the panel and resets the client state to Spawned.
 */
using System.Collections.Generic;
using static BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers.EpicControllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels
{
    internal class EpicGuiSettlementManagementPanel : GuiPanel
    {
        public const           string     Name = "SettlementManagement";
        public PropGridCellObject       SettlementBase      { get; set; }
        private          GuiItemList<bool> _inFaction;
        /// <summary>
        /// Value from the last Update. Apply compares against it to skip a request when nothing
        /// changed.
        /// </summary>
        private          bool              _initialInFactionValue;
        /// <summary>
        /// Set only by Update and placed in the request URL.
        /// </summary>
        private          long              _settlementId;

        public EpicGuiSettlementManagementPanel()
        {
            CreateElement();
        }

        public void InitialFill(PropGridCellObject prop)
        {
            SettlementBase = prop;
        }

        private void CreateElement()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;
            var layout = new GuiVBoxLayout();
            layout.AddChild(new PanelHeader(Close, 40f, 8f, "Settlement management"));
            layout.AddSeparator(0.5f);
            layout.AddChild(new GuiLabel
                            {
                                Text = "Faction property",
                                Size = new GuiSize(15f, 5f),
                                TextSize = 1.5f
                            });
            // The items are displayed through bool.ToString, so they read "True" and "False".
            _inFaction = new GuiItemList<bool>(b => b.ToString(), 20f, 50f, true)
                         {
                             ElementSize = new GuiSize(20f, 5f),
                             TextSize = 2f
                         };
            _inFaction.SetItems(new List<bool>{true, false});
            layout.AddChild(_inFaction);
            layout.AddSeparator(0.5f);
            var hLayout = new GuiHBoxLayout();
            hLayout.AddChild(GuiDefaultStyle.CreateButton("Apply", Apply, 12f, 5f, 1.1f));
            hLayout.AddChild(GuiDefaultStyle.CreateButton("Close", Close, 12f, 5f, 1.1f));
            layout.AddChild(hLayout);
            Layout = layout;
        }

        private void Apply()
        {
            if(_initialInFactionValue != _inFaction.SelectedItem)
            {
                // Values go into the query string as text. A bool formats as "True" or "False", so
                // choosing false for settlement 42 sends settlementId=42&inFaction=False.
                My.MasterServer.Post($"Api/Settlement/ChangeFactionAttachment?playerId={EpicClientController.Self.MyPlayer.Id}&settlementId={_settlementId}&inFaction={_inFaction.SelectedItem}");
            }
            Close();
        }

        public override void Close()
        {
            EpicClientController.Self.CurrentState = EpicClientController.EpicClientState.Spawned;
            BelroTo.Game.GuiManager.HideControl(Name);
        }

        /// <summary>
        /// Must be called before Apply so that the id and the baseline match the settlement shown.
        /// </summary>
        public void Update(bool inFaction, long settlementId)
        {
            _settlementId = settlementId;
            _initialInFactionValue = inFaction;
            _inFaction.SetSelectedItem(inFaction);
        }
    }
}
