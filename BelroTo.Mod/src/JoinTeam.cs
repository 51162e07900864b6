/*
 * Handles joining a team on the client and spreads each team choice to the other peers. On
 * clients, CheckJoinTeam runs every battle frame. While the local player's team Id is 0, it queues
 * the "joinTeam" control to be shown. A button in the menu from CreateJoinTeamMenu calls
 * SelectTeamAction, which sends the chosen team index to the server and hides that control. The
 * server assigns the team to the sender and relays the index with the sender's id to initialized
 * clients, which then assign it to that player. The message object sits in a static field, so
 * every JoinTeam instance shares the last one registered.
 */
namespace BelroTo.Mod
{
    using global::BelroTo.Sdk.Internals.Network;
    using global::BelroTo.Sdk.Internals;

    internal class JoinTeam
    {
        private GuiObject _askPlayerToJoinTeam;
        private bool _joinTeamShowQueued;
        private static AbstractNetmsgAction _joinTeamNetmsg;

        /// <summary>
        /// The network action is created on every side, dedicated server included, because the
        /// server must answer join requests. Only non-dedicated instances poll for the menu.
        /// </summary>
        public JoinTeam()
        {
            RegisterNetmessageActions();
            if (!Game.IsDedicatedServer)
            {
                BattleEvent.BattleFrameStarted(CheckJoinTeam);
            }
        }

        public void SendJoinTeamMsgToServer(int team)
        {
            // The 0 only fills the player slot. The server ignores it and relays sender.Id in that
            // slot instead.
            _joinTeamNetmsg.SendToServer(team, 0);
        }

        private void RegisterNetmessageActions()
        {
            _joinTeamNetmsg = new JoinTeamNetworkAction();
        }

        private void CheckJoinTeam(float time)
        {
            if (Game.IsDedicatedServer)
            {
                return;
            }
            if (BelroTo.HiddenWindow)
            {
                return;
            }
            var player = global::BelroTo.Sdk.Internals.Network.Network.MyPlayer;
            if (player == null)
            {
                return;
            }
            // A team Id of 0 means the player has no team yet. The queued flag stops a new delayed
            // task from being added on every frame; it stays set until the player gets a team.
            if (player.Get<PlayerData>().Team.Id == 0)
            {
                if (!_joinTeamShowQueued)
                {
                    _joinTeamShowQueued = true;
                    DelayedActionController.Self.AddTask(()=>BelroTo.Game.GuiManager.ShowControl("joinTeam", true), 0.1f);
                }
            }
            else
            {
                // Clearing the flag lets the menu be queued again if the player later returns to
                // team Id 0.
                _joinTeamShowQueued = false;
                if (_askPlayerToJoinTeam != null)
                {
                    BelroTo.Game.ClientEntity.Gui.Remove(_askPlayerToJoinTeam);
                    _askPlayerToJoinTeam = null;
                }
            }
        }

        public static GuiPanel CreateJoinTeamMenu()
        {
            var menuBuilder = new MenuBuilder(new MenuStyle
            {
                ButtonWidth = 20f,
                PanelColor = new GuiColor(GuiNamedColor.LightGray),
                ButtonColor = new GuiColor(GuiNamedColor.Gray),
                TitleTextSize = 4f,
                ButtonTextSize = 3f,
                TitleWidth = 40f,
                TitleHeight = 15f,
                HorizontalAlignment = GuiHorizontalAlignment.Center,
                VerticalAlignment = GuiVerticalAlignment.Center
            });
            menuBuilder.SetTitle("Welcome to BelroTo " + BelroTo.Game.Name + "\nPlease select a team:");
            // Each button's position sets its hotkey in MenuBuilder: the first gets Alpha1, the
            // second Alpha1 plus one, and so on.
            menuBuilder.AddButton("1. " + BelroTo.Game.Teams[1], () => SelectTeamAction(1));
            menuBuilder.AddButton("2. " + BelroTo.Game.Teams[2], () => SelectTeamAction(2));
            menuBuilder.AddButton("3. Automatically", () => SelectTeamAction(1));

            return menuBuilder.BuildMenu();
        }

        public static void SelectTeamAction(int team)
        {
            BelroTo.Game.LogicJoinTeam.SendJoinTeamMsgToServer(team);
            BelroTo.Game.GuiManager.HideControl("joinTeam");
        }

        private class JoinTeamNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _team;
            private readonly IntNetworkElementBits _player;

            public JoinTeamNetworkAction()
            {
                _team = new IntNetworkElementBits(this, 2);
                _player = new IntNetworkElementBits(this, 16);
            }

            public override string Name => "JoinTeam";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.ClientToServer)
                {
                    var player = sender.Get<PlayerData>();
                    // Returning early when the team is unchanged keeps a repeated request from
                    // being relayed to every client again.
                    if (player.Team == BelroTo.Game.Teams[_team.Value])
                    {
                        return;
                    }

                    player.Team = BelroTo.Game.Teams[_team.Value];

                    // The relay puts sender.Id in the player slot so each client can tell whose
                    // team changed.
                    _joinTeamNetmsg.SendToInitializedClientsExcludeServer(_team.Value, sender.Id);
                }
                else
                {
                    // On clients, the relayed id picks the player whose PlayerData.Team is
                    // overwritten with the team at the relayed index.
                    global::BelroTo.Sdk.Internals.Network.Network.GetPlayerById(_player.Value).Get<PlayerData>().Team = BelroTo.Game.Teams[_team.Value];
                }
            }
        }
    }
}
