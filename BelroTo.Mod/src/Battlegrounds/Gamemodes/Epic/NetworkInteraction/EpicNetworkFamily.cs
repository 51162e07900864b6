/*
 * Registers the network messages for the family screen, where a player lists, creates and picks
 * characters. The constructor creates one instance of each action and stores it in a static
 * property, so the properties stay null until an EpicNetworkFamily has been constructed. A client
 * sends StartFamilyManagement, and the server answers with SyncFamily, which carries the player's
 * family. CreateCharacter builds a character on the server, saves it through the master server,
 * and then sends SyncFamily again. SetActiveCharacter hands the chosen character, or none, to the
 * server's ActivateCharacter.
 */
using BelroTo;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Panels;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Linq;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
    internal class EpicNetworkFamily
    {
        /// <summary>
        /// Each call replaces all four static instances, so other code should send through the
        /// properties rather than keep references to older instances.
        /// </summary>
        public EpicNetworkFamily()
        {
            CreateCharacter = new CreateCharacterNetworkAction();
            SetActiveCharacter = new SetActiveCharacterNetworkAction();
            StartFamilyManagement = new StartFamilyManagementNetworkAction();
            SyncFamily = new SyncFamilyNetworkAction();
        }

        /// <summary>
        /// Other code sends and receives these messages through these static properties.
        /// </summary>
        public static AbstractNetmsgAction StartFamilyManagement { get; private set; }
        public static AbstractNetmsgAction SyncFamily { get; private set; }
        public static AbstractNetmsgAction CreateCharacter { get; private set; }
        public static AbstractNetmsgAction SetActiveCharacter { get; private set; }

        private class StartFamilyManagementNetworkAction : AbstractNetmsgAction
        {
            public override string Name { get { return "StartFamilyManagement"; } }

            /// <summary>
            /// Runs on the server. It replies only to the sender, with the family of the EpicPlayer
            /// found for that connection.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                SyncFamily.SendToClient(sender, BelroTo.EpicMode.Server.GetEpicPlayer(sender).Family);
            }
        }

        private class SyncFamilyNetworkAction : AbstractNetmsgAction
        {
            private readonly ListNetworkElement<EpicCharacter> _characters;

            public SyncFamilyNetworkAction()
            {
                // The list payload uses a generic element with no owner for each character, while
                // the list element itself is registered on this action.
                _characters = new ListNetworkElement<EpicCharacter>(this, 3, new GenericTransmissionTypeNetworkElement<EpicCharacter>());
            }

            public override string Name { get { return "SyncFamily"; } }

            /// <summary>
            /// Runs on the client. It replaces the local player's family with the received list and
            /// points each character's Player back at that player.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                var characters = _characters.Value;
                //Sync player
                EpicClientController.Self.MyPlayer.Family = characters;
                characters.ForEach(character => character.Player = EpicClientController.Self.MyPlayer);
                //Sync character
                var receivedMyCharacter = EpicClientController.Self.MyCharacter == null ? null : characters.FirstOrDefault(character => character.Id == EpicClientController.Self.MyCharacter.Id);
                // The received copy is replaced by the existing MyCharacter object, so the family
                // list and MyCharacter refer to the same instance. Because of Remove then Add,
                // that character moves to the end of the list.
                if (receivedMyCharacter != null)
                {
                    characters.Remove(receivedMyCharacter);
                    characters.Add(EpicClientController.Self.MyCharacter);
                }

                //Panel handling
                if (((EpicGuiAuthorizationPanel)BelroTo.Game.GuiManager.GetControl("AuthorizationPanel")).Visible)
                {
                    BelroTo.Game.GuiManager.HideControl("AuthorizationPanel");
                }
                // The family panel is shown if it was hidden, and then refreshed in both cases, so
                // a repeated sync only redraws it.
                var familyPanel = ((EpicFamilyManagementPanel)BelroTo.Game.GuiManager.GetControl("FamilyManagement"));
                if (!familyPanel.Visible)
                {
                    BelroTo.Game.GuiManager.ShowControl("FamilyManagement", true);
                }
                familyPanel.Update();
            }
        }

        private class CreateCharacterNetworkAction : AbstractNetmsgAction
        {
            private readonly StringNetworkElement _name;

            public CreateCharacterNetworkAction()
            {
                _name = new StringNetworkElement(this);
            }

            public override string Name { get { return "CreateCharacter"; } }

            /// <summary>
            /// Runs on the server. The character is set up in full (spawn point, default home,
            /// standard inventory, IsOnThisServer) before it is posted to the master server.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                var name = _name.Value;
                var epicPlayer = BelroTo.EpicMode.Server.GetEpicPlayer(sender);
                var epicCharacter = new EpicCharacter(epicPlayer, name, EpicGod.GetFamilySpawnPoint());
                EpicGod.AddDefaultHome(epicPlayer, epicCharacter);
                epicCharacter.AddStandardInventory();
                epicCharacter.IsOnThisServer = true;
                // The payload pairs the owning player's Id with the mapped character data.
                var postObject = new Tuple<int, CharacterDto>(epicPlayer.Id, CharacterMapper.Map(epicCharacter));
                My.Gamemode.MasterServer.SerializeAndPost("Api/Characters/SaveNewCharacter", postObject, task => {
                    // On a failed status code, no reply goes to the client, and the new character
                    // keeps whatever Id it was constructed with.
                    if (task.Response.IsSuccessStatusCode)
                    {
                        var id = (string)task.Data;
                        // The response body is read as a string and parsed as a long; a
                        // non-numeric body makes long.Parse throw.
                        epicCharacter.Id = long.Parse(id);
                        //Sync
                        SyncFamily.SendToClient(sender, epicPlayer.Family);
                    }
                }, typeof(string));
            }
        }

        private class SetActiveCharacterNetworkAction : AbstractNetmsgAction
        {
            private readonly LongNetworkElement _id;

            public SetActiveCharacterNetworkAction()
            {
                _id = new LongNetworkElement(this, 64, 0L);
            }

            public override string Name { get { return "SetActiveCharacter"; } }

            /// <summary>
            /// Runs on the server. An id of 0 means no character: for example, id 0 gives a null
            /// character with no exception, and ActivateCharacter receives null.
            /// </summary>
            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                var id = _id.Value;
                var player = BelroTo.EpicMode.Server.GetEpicPlayer(sender);
                var character = id == 0 ? null : player.Family.FirstOrDefault(c => c.Id == id);
                // A non-zero id that matches no character in the sender's family throws instead of
                // activating anything.
                if (character == null && id != 0)
                {
                    throw new Exception("No such agent");
                }
                BelroTo.EpicMode.Server.ActivateCharacter(player, character);
            }
        }
    }
}
