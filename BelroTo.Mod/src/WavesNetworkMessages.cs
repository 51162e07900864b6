/*
 * Defines the messages of the waves game mode as one action object per message, each reachable
 * through a static property that other code uses to send it. The constructor creates every action
 * and stores it in its property, so the properties stay null until a WavesNetworkMessages is
 * built, and each later build replaces them. Each action declares its payload by creating network
 * elements with itself as owner, then reads their Value fields when the message arrives. Handlers
 * first check the connection: most run only on clients and throw on the server, the join request
 * and respawn run on the server, and the left-waves message acts on both sides. Client handlers
 * update WavesClientController state and show chat text, and server handlers call into
 * WavesServerController.
 */
using System;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// The base constructor runs before any property below is assigned, so the base class cannot
    /// see these actions while it is being built.
    /// </summary>
    public class WavesNetworkMessages : LobbyPartNetworkMessages
    {
        #region Members
        /// <summary>
        /// Only this class can set these; other code reads them to send a message, as the join
        /// handler does with RequestJoinFailed.SendToClient.
        /// </summary>
        public static AbstractNetmsgAction InitFinished { get; private set; }
        public static AbstractNetmsgAction WavesRespawn { get; private set; }
        public static AbstractNetmsgAction PlayerJoinedWaves { get; private set; }
        public static AbstractNetmsgAction PlayerRequestJoinWaves { get; private set; }
        public static AbstractNetmsgAction PlayerLeftWaves { get; private set; }
        public static AbstractNetmsgAction RequestJoinFailed { get; private set; }
        public static AbstractNetmsgAction UpdateWavesStatus { get; private set; }
        public static AbstractNetmsgAction WavesPopulation { get; private set; }
        public static AbstractNetmsgAction CastleBreachedMessage { get; private set; }
        public static AbstractNetmsgAction CastleReinforced { get; private set; }
        public static AbstractNetmsgAction WavesProgressMessage { get; private set; }
        public static AbstractNetmsgAction WavesContentsMessage { get; private set; }
        public static AbstractNetmsgAction WavesMVPMessage { get; private set; }
        #endregion

        /// <summary>
        /// Each assignment makes a fresh instance, and no action refers to another while being
        /// built, so the order of these lines does not matter.
        /// </summary>
        public WavesNetworkMessages() : base()
        {
            WavesRespawn = new WavesRespawnNetworkAction();
            InitFinished = new WavesInitFinishedNetworkAction();
            PlayerJoinedWaves = new PlayerJoinedWavesNetworkAction();
            PlayerRequestJoinWaves = new PlayerRequestJoinWavesNetworkMessage();
            PlayerLeftWaves = new PlayerLeftWavesNetworkAction();
            RequestJoinFailed = new PlayerJoinRequestFailed();
            UpdateWavesStatus = new UpdateWavesStatusNetworkMessage();
            WavesProgressMessage = new WaveProgressAlert();
            WavesContentsMessage = new WaveContentsMessage();
            WavesMVPMessage = new WaveMVPMessage();
            WavesPopulation = new SetWavesPopulation();
            CastleBreachedMessage = new BotBreachedCastleMessage();
            CastleReinforced = new CastleReinforcedMessage();
        }

        /// <summary>
        /// Carries no payload; receiving it on a client only tells the client controller that
        /// initialisation has finished.
        /// </summary>
        private class WavesInitFinishedNetworkAction : AbstractNetmsgAction
        {
            public override string Name { get { return "WavesInitFinished"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server) throw new Exception("Client-only method");
                BelroTo.Waves.WavesClientController.InitMessageReceived();
            }
        }

        /// <summary>
        /// Server-side handler for a player asking to enter the mode; the reply is either a state
        /// change on the server or a failure message to that player alone.
        /// </summary>
        private class PlayerRequestJoinWavesNetworkMessage : AbstractNetmsgAction
        {
            public override string Name { get { return "PlayerRequestJoinWaves"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // On a client this message is ignored quietly rather than throwing as the
                // client-only handlers do.
                if (connection == NetmsgConnection.Client) return;
                // A player who is already in the mode is not added again.
                if (BelroTo.Waves.WavesServerController.PlayersInMode.Contains(sender)) return;

                // When there is no room the player is not added and gets RequestJoinFailed, which
                // shows the "full" notice on their client.
                if (BelroTo.Waves.WavesServerController.SpaceForNewPlayer()) {
                    BelroTo.Waves.WavesServerController.AddPlayer(sender);
                    // While the mode is Preparing, a player with a live agent is teleported and
                    // killed, and a player without one is respawned at once; in any other status a
                    // live agent is still teleported and killed, but a dead player is not
                    // respawned here.
                    if (BelroTo.Waves.WavesServerController.WaveStatus == WavesServerController.Status.Preparing) {
                        // The checks short-circuit left to right, so Valid and IsAlive are read
                        // only when an agent exists.
                        if (sender.Agent != null && sender.Agent.Valid && sender.Agent.IsAlive) {
                            BelroTo.Waves.WavesServerController.TeleportAndKill(sender.Agent);
                        } else {
                            // The cast requires that the PlayerData stored for this player is a
                            // WavesPlayerData; any other type makes the cast throw.
                            BelroTo.Waves.WavesServerController.RespawnPlayer((WavesPlayerData)sender.Get<PlayerData>());
                        }
                    } else {
                        if (sender.Agent != null && sender.Agent.Valid && sender.Agent.IsAlive) {
                            BelroTo.Waves.WavesServerController.TeleportAndKill(sender.Agent);
                        }
                    }
                } else {
                    RequestJoinFailed.SendToClient(sender);
                }
            }
        }

        /// <summary>
        /// Tells clients that a player has joined and carries the full wave status, so a newcomer's
        /// client can sync in one message.
        /// </summary>
        private class PlayerJoinedWavesNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _playerId;
            private IntNetworkElementBits _waveNumber;
            private FloatNetworkElement _timeTilNextWave;
            private BoolNetworkElement _started;
            private IntNetworkElementBits _castleIntegrity;

            public PlayerJoinedWavesNetworkAction()
            {
                _playerId = new IntNetworkElementBits(this);
                _waveNumber = new IntNetworkElementBits(this);
                _timeTilNextWave = new FloatNetworkElement(this, -1000000f, 1000000f);
                _started = new BoolNetworkElement(this);
                _castleIntegrity = new IntNetworkElementBits(this);
            }

            public override string Name { get { return "PlayerJoinedWaves"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server) throw new Exception("Client-only method");

                // Every client that gets this message applies the status and castle integrity, but
                // only the client whose own id matches the joining player's id shows the welcome
                // line.
                if (_playerId.Value == Network.MyPlayer.Id) GeneralClientMessages.AddMessage("Welcome to Hold Your Ground.", GuiColor.Orange);
                BelroTo.Waves.WavesClientController.UpdateWavesStatus(_waveNumber.Value, _started.Value, _timeTilNextWave.Value);
                BelroTo.Waves.WavesClientController.CastleHP = _castleIntegrity.Value;
            }
        }

        /// <summary>
        /// Used in both directions: the server removes a player, and clients may show the kick
        /// notice.
        /// </summary>
        private class PlayerLeftWavesNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _playerId;
            private BoolNetworkElement _kicked;

            public PlayerLeftWavesNetworkAction()
            {
                _playerId = new IntNetworkElementBits(this);
                _kicked = new BoolNetworkElement(this);
            }

            public override string Name { get { return "PlayerLeftWaves"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // A client shows text only when the message names its own player and the kicked
                // flag is set; any other client does nothing.
                if (connection == NetmsgConnection.Client) {
                    if (_playerId.Value == Network.MyPlayer.Id && _kicked.Value) {
                        GeneralClientMessages.AddMessage("You were kicked for not spawning before the wave started.", GuiColor.Orange);
                    }
                    return;
                }
                // The server removes the sender of the message, not the id carried in the payload,
                // and passes on the kicked flag.
                BelroTo.Waves.WavesServerController.RemovePlayer(sender, _kicked.Value);
            }
        }

        /// <summary>
        /// Client-only; sets the population count the client controller holds for the current wave.
        /// </summary>
        private class SetWavesPopulation : AbstractNetmsgAction
        {
            private IntNetworkElementBits _population;

            public SetWavesPopulation()
            {
                _population = new IntNetworkElementBits(this);
            }

            public override string Name { get { return "SetWavesPopulation"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server) throw new Exception("Client-only method");

                BelroTo.Waves.WavesClientController.CurrentWavePopulation = _population.Value;
            }
        }

        /// <summary>
        /// Same status fields as PlayerJoinedWaves but without a player id, for updates sent while
        /// play is under way.
        /// </summary>
        private class UpdateWavesStatusNetworkMessage : AbstractNetmsgAction
        {
            private IntNetworkElementBits _waveNumber;
            private FloatNetworkElement _timeTilNextWave;
            private BoolNetworkElement _started;
            private IntNetworkElementBits _castleIntegrity;

            public UpdateWavesStatusNetworkMessage()
            {
                _waveNumber = new IntNetworkElementBits(this);
                _timeTilNextWave = new FloatNetworkElement(this, -1000000f, 1000000f);
                _started = new BoolNetworkElement(this);
                _castleIntegrity = new IntNetworkElementBits(this);
            }

            public override string Name { get { return "UpdateWavesStatus"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server) throw new Exception("Client-only method");
                // The round-won sound plays only between waves after the first one: wave 1 not
                // started gives no sound, while wave 3 not started plays it.
                if (!_started.Value && _waveNumber.Value > 1) {
                    SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_round_won"].GetSound());
                }
                BelroTo.Waves.WavesClientController.UpdateWavesStatus(_waveNumber.Value, _started.Value, _timeTilNextWave.Value);
                BelroTo.Waves.WavesClientController.CastleHP = _castleIntegrity.Value;
            }
        }

        /// <summary>
        /// Client-only notice sent by the join handler when there is no space left.
        /// </summary>
        private class PlayerJoinRequestFailed : AbstractNetmsgAction
        {
            public override string Name { get { return "JoinRequestFailedWaves"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server) throw new Exception("Client-only method");

                GeneralClientMessages.AddMessage("Hold Your Ground is currently full.", GuiColor.Orange);
            }
        }

        private class WaveContentsMessage : AbstractNetmsgAction
        {
            private IntNetworkElementBits _waveNumber;

            public WaveContentsMessage()
            {
                _waveNumber = new IntNetworkElementBits(this);
            }

            public override string Name { get { return "WaveContentsMessage"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server) throw new Exception("Client-only method");

                // Wave numbers are 1-based while the table is read from index 0, so wave 1 reads
                // entry 0 and wave 0 would ask for index -1.
                Tuple<int, int, int> enemies = WavesBotsData.WaveContents[_waveNumber.Value - 1];
                string peasants = "";
                string specialists = "";
                string bosses = "";
                // Each group with a count above zero becomes count, name, and a plural ending
                // unless the count is exactly 1, followed by a comma; zero counts leave the part
                // empty. For counts (4, 1, 0) the parts are "4 Peasants, " and "1 Specialist, ",
                // and bosses stay empty.
                if (enemies.Item1 > 0) peasants = enemies.Item1.ToString() + " Peasant" + ((enemies.Item1 != 1) ? "s, " : ", ");
                if (enemies.Item2 > 0) specialists = enemies.Item2.ToString() + " Specialist" + ((enemies.Item2 != 1) ? "s, " : ", ");
                if (enemies.Item3 > 0) bosses = enemies.Item3.ToString() + " Boss" + ((enemies.Item3 != 1) ? "es, " : ", ");

                GeneralClientMessages.AddMessage("Wave " + _waveNumber.Value.ToString() + ": " + "\uE000" + "0xFFFFA500" + "\uE000" + peasants + specialists + bosses + " per player.", GuiColor.DarkOrange);
            }
        }

        private class WaveMVPMessage : AbstractNetmsgAction
        {
            /// <summary>
            /// The name is sent as text, so the client needs no lookup to show it.
            /// </summary>
            private StringNetworkElement _MVPName;
            private IntNetworkElementBits _pointsNumber;

            public WaveMVPMessage()
            {
                _MVPName = new StringNetworkElement(this);
                _pointsNumber = new IntNetworkElementBits(this);
            }

            public override string Name { get { return "WavesMVPMessage"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server) throw new Exception("Client-only method");

                // The colour string from TextHelper is placed after the name, so the rest of the
                // line is shown in orange.
                GeneralClientMessages.AddMessage("Wave MVP: " + _MVPName.Value + TextHelper.GetColor(GuiColor.Orange) + " with " + _pointsNumber.Value.ToString() + " points.", GuiColor.Orange);
            }
        }

        /// <summary>
        /// Shared by the nested classes; WaveProgressAlert picks one entry by wave number, so the
        /// order runs from the mildest word to the strongest and later waves get later words.
        /// </summary>
        private static string[] VICTORY_VERBS = { "defeated", "outclassed", "destroyed", "slaughtered", "obliterated", "annihilated" };

        private class BotBreachedCastleMessage : AbstractNetmsgAction
        {
            private IntNetworkElementBits _castleIntegrity;
            private EnumNetworkElement<WavesClass> _enemyClass;
            private IntNetworkElementBits _damage;

            public BotBreachedCastleMessage()
            {
                // Both integers here are built with a second argument of 8, unlike the other
                // integer elements in this class.
                _castleIntegrity = new IntNetworkElementBits(this, 8);
                _enemyClass = new EnumNetworkElement<WavesClass>(this);
                _damage = new IntNetworkElementBits(this, 8);
            }

            public override string Name { get { return "BotBreachedCastle"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server) throw new Exception("Client-only method");

                // "An" is used only for the Assassin class and "A" for every other; the class name
                // comes from the enum value's ToString.
                GeneralClientMessages.AddMessage(((_enemyClass.Value == WavesClass.Assassin) ? "An " : "A ") + _enemyClass.Value.ToString() + " has breached the castle! (-" + _damage.Value.ToString() + " Integrity)", GuiColor.PaleVioletRed);
                BelroTo.Waves.WavesClientController.CastleHP = _castleIntegrity.Value;
                // A second, red line follows only when the integrity sent is exactly zero.
                if (_castleIntegrity.Value == 0) GeneralClientMessages.AddMessage("The enemies have overun the castle!", GuiColor.Red);
            }
        }

        /// <summary>
        /// Client-only; shows the reinforcement notice and sets the client's castle integrity to
        /// the new value.
        /// </summary>
        private class CastleReinforcedMessage : AbstractNetmsgAction
        {
            private IntNetworkElementBits _castleIntegrity;

            public CastleReinforcedMessage()
            {
                _castleIntegrity = new IntNetworkElementBits(this, 8);
            }

            public override string Name { get { return "CastleReinforcedMessage"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server) throw new Exception("Client-only method");

                GeneralClientMessages.AddMessage("Your hard fought defense has bought time to reinforce the castle!", GuiColor.DarkOrange);
                BelroTo.Waves.WavesClientController.CastleHP = _castleIntegrity.Value;
            }
        }

        private class WavesRespawnNetworkAction : AbstractNetmsgAction
        {
            public override string Name { get { return "WavesRespawn"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // This check is inverted compared to the client-only handlers, so any connection
                // other than Server throws.
                if (connection != NetmsgConnection.Server) throw new Exception("server-only method");
                // A player who is still alive cannot ask to be respawned; the handler throws
                // before calling RespawnPlayer.
                if (sender.Get<PlayerData>().IsAlive()) throw new Exception("Trying to respawn alive character ");

                BelroTo.Waves.WavesServerController.RespawnPlayer((WavesPlayerData)sender.Get<PlayerData>());
            }
        }

        private class WaveProgressAlert : AbstractNetmsgAction
        {
            private IntNetworkElementBits _waveNumber;

            public WaveProgressAlert()
            {
                _waveNumber = new IntNetworkElementBits(this);
            }

            public override string Name { get { return "WaveProgressAlert"; } }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server) throw new Exception("Client-only method");

                // Wave 0 shows nothing, and wave 35 shows the two completion lines in place of a
                // victory line.
                if (_waveNumber.Value == 0) {
                    return;
                }
                else if (_waveNumber.Value == 35) {
                    GeneralClientMessages.AddMessage("You have successfully completed Hold Your Ground.", GuiColor.DarkOrange);
                    GeneralClientMessages.AddMessage("Through your heroic deeds you have shown yourself worthy of joining the society of ultra elite medieval warriors.", GuiColor.DarkOrange);
                    return;
                }

                // The index is the wave number divided by 5, rounded, then clamped to 0 through 5.
                // Wave 1 gives 0.2, then 0, "defeated"; wave 8 gives 1.6, then 2, "destroyed";
                // wave 30 gives 6, clamped to 5, "annihilated". An integer wave never divides to
                // an exact half, so rounding ties do not arise.
                int victoryVerbIndex = (int)Mathf.Clamp(Mathf.Round(_waveNumber.Value / 5f), 0f, VICTORY_VERBS.Length - 1);

                GeneralClientMessages.AddMessage("You have " + VICTORY_VERBS[victoryVerbIndex] + " wave " + _waveNumber.Value.ToString() + "!", GuiColor.DarkOrange);
            }
        }
    }
}
