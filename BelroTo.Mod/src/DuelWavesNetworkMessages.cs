/*
 * Registers and handles the network messages of the waves minigame. Join and leave requests from
 * players reach the server, which admits the player and teleports them in, replies with a failure
 * notice, or removes a leaver. Clients receive joins, leaves, population, wave status, wave
 * contents, MVP and progress, update the local controller state and show chat lines. Each handler
 * checks the connection side first: most throw if run on the server, while the join request does
 * nothing on a client. Constructing DuelWavesNetworkMessages replaces every static action
 * instance, so it has to run before any of them is sent.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;

namespace BelroTo.Mod
{
    public class DuelWavesNetworkMessages
    {
        /// <summary>
        /// WaveProgressAlert indexes this by the wave number divided by five, so later waves get
        /// stronger verbs; the index is clamped to the last entry.
        /// </summary>
        private static string[] VICTORY_VERBS = new string[6]
        {
        "defeated",
        "outclassed",
        "destroyed",
        "slaughtered",
        "obliterated",
        "annihilated"
        };
        public static AbstractNetmsgAction PlayerJoinedWaves { get; private set; }

        public static AbstractNetmsgAction PlayerRequestJoinWaves { get; private set; }

        public static AbstractNetmsgAction PlayerLeftWaves { get; private set; }

        public static AbstractNetmsgAction RequestJoinFailed { get; private set; }

        public static AbstractNetmsgAction UpdateWavesStatus { get; private set; }

        public static AbstractNetmsgAction WavesPopulation { get; private set; }

        public static AbstractNetmsgAction WavesProgressMessage { get; private set; }

        public static AbstractNetmsgAction WavesContentsMessage { get; private set; }

        public static AbstractNetmsgAction WavesMVPMessage { get; private set; }

        public DuelWavesNetworkMessages()
        {
            // Each action is stored in a static property, so other code can send it without
            // holding this instance.
            PlayerJoinedWaves = new PlayerJoinedWavesNetworkAction();
            PlayerRequestJoinWaves = new PlayerRequestJoinWavesNetworkMessage();
            PlayerLeftWaves = new PlayerLeftWavesNetworkAction();
            RequestJoinFailed = new PlayerJoinRequestFailed();
            UpdateWavesStatus = new UpdateWavesStatusNetworkMessage();
            WavesProgressMessage = new WaveProgressAlert();
            WavesContentsMessage = new WaveContentsMessage();
            WavesMVPMessage = new WaveMVPMessage();
            WavesPopulation = new SetWavesPopulation();
        }

        /// <summary>
        /// Join request sent by a player; only the server answers it.
        /// </summary>
        private class PlayerRequestJoinWavesNetworkMessage : AbstractNetmsgAction
        {
            public override string Name => "PlayerRequestJoinDWaves";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // On a client this is ignored without error, unlike the client-only messages
                // below.
                if (connection == NetmsgConnection.Server)
                {
                    if (BelroTo.Duel.DuelWavesServerController.SpaceForNewPlayer())
                    {
                        // The player's current position and DiedOnce flag are recorded before
                        // either teleport moves the agent.
                        sender.Get<DuelPlayerData>().LastDuelDeathPosition = sender.Agent.Position;
                        sender.Get<DuelPlayerData>().DiedOnce = true;
                        // During preparation the player is moved straight into waves. Once a wave
                        // is running they are teleported and killed instead. In both cases they
                        // are added to the roster afterwards.
                        if (BelroTo.Duel.DuelWavesServerController.WaveStatus == DuelWavesServerController.Status.Preparing)
                        {
                            BelroTo.Duel.DuelServerController.TeleportAgentToWaves(sender.Agent);
                        }
                        else
                        {
                            BelroTo.Duel.DuelServerController.TeleportAndKill(sender.Agent);
                        }
                        BelroTo.Duel.DuelWavesServerController.AddPlayer(sender);
                    }
                    else
                    {
                        // Only the requester is told that the join failed.
                        RequestJoinFailed.SendToClient(sender);
                    }
                }
            }
        }

        /// <summary>
        /// Tells clients a player entered waves. It also carries the wave number, whether that wave
        /// has started and the time until the next one, so the joiner sees the current state at
        /// once.
        /// </summary>
        private class PlayerJoinedWavesNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _playerId;

            private IntNetworkElementBits _waveNumber;

            private FloatNetworkElement _timeTilNextWave;

            private BoolNetworkElement _started;

            public PlayerJoinedWavesNetworkAction()
            {
                // Ids and wave numbers use 12 bits here, as in the other messages of this file.
                _playerId = new IntNetworkElementBits(this, 12);
                _waveNumber = new IntNetworkElementBits(this, 12);
                _timeTilNextWave = new FloatNetworkElement(this, -1000000f, 1000000f, 0.01f);
                _started = new BoolNetworkElement(this);
            }

            public override string Name => "PlayerJoinedDWaves";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    throw new Exception("Client-only method");
                }
                // Every client switches the named player's minigame, so others see the change too.
                // Only the joiner gets the welcome line. Every client applies the wave status.
                Network.GetPlayerById(_playerId.Value).Get<DuelPlayerData>().OnMiniGameSwitched(DuelPlayerData.MiniGameType.Waves);
                if (_playerId.Value == Network.MyPlayer.Id)
                {
                    GeneralClientMessages.AddMessage("Welcome to Hold Your Ground.", GuiColor.Orange);
                }
                BelroTo.Duel.DuelClientController.UpdateWavesStatus(_waveNumber.Value, _started.Value, _timeTilNextWave.Value);
            }
        }

        /// <summary>
        /// Handled on both sides: the server removes the sender, and clients update the named
        /// player.
        /// </summary>
        private class PlayerLeftWavesNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _playerId;

            private BoolNetworkElement _kicked;

            public PlayerLeftWavesNetworkAction()
            {
                _playerId = new IntNetworkElementBits(this, 12);
                _kicked = new BoolNetworkElement(this);
            }

            public override string Name => "PlayerLeftDWaves";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    // The server removes the sender, not the id in the message; the kicked flag is
                    // passed on with it.
                    BelroTo.Duel.DuelWavesServerController.RemovePlayer(sender, _kicked.Value);
                    return;
                }
                // Clients move the named player back to duel. Only the leaver's own client
                // switches to waiting for respawn and, if kicked, is told why.
                Network.GetPlayerById(_playerId.Value).Get<DuelPlayerData>().OnMiniGameSwitched(DuelPlayerData.MiniGameType.Duel);
                if (_playerId.Value == Network.MyPlayer.Id)
                {
                    BelroTo.Duel.DuelClientController.Status = DuelClientStatus.WaitingForRespawn;
                    if (_kicked.Value)
                    {
                        GeneralClientMessages.AddMessage("You were kicked for not spawning before the wave started.", GuiColor.Orange);
                    }
                }
            }
        }

        private class SetWavesPopulation : AbstractNetmsgAction
        {
            private IntNetworkElementBits _population;

            public SetWavesPopulation()
            {
                _population = new IntNetworkElementBits(this, 12);
            }

            public override string Name => "SetDWavesPopulation";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    throw new Exception("Client-only method");
                }
                // Only stored here; the client controller reads it from this field.
                BelroTo.Duel.DuelClientController.CurrentWavePopulation = _population.Value;
            }
        }

        private class UpdateWavesStatusNetworkMessage : AbstractNetmsgAction
        {
            private IntNetworkElementBits _waveNumber;

            private FloatNetworkElement _timeTilNextWave;

            private BoolNetworkElement _started;

            public UpdateWavesStatusNetworkMessage()
            {
                _waveNumber = new IntNetworkElementBits(this, 12);
                _timeTilNextWave = new FloatNetworkElement(this, -1000000f, 1000000f, 0.01f);
                _started = new BoolNetworkElement(this);
            }

            public override string Name => "UpdateDWavesStatus";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    throw new Exception("Client-only method");
                }
                // The round-won sound plays only for a player in waves, when the status reports a
                // wave not yet started and numbered above 1. Preparation for wave 1 stays silent.
                if (Network.MyPlayer.Get<DuelPlayerData>().CurrentMiniGame == DuelPlayerData.MiniGameType.Waves && !_started.Value && _waveNumber.Value > 1)
                {
                    SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_round_won"].GetSound());
                }
                // The status is applied whatever minigame the local player is in.
                BelroTo.Duel.DuelClientController.UpdateWavesStatus(_waveNumber.Value, _started.Value, _timeTilNextWave.Value);
            }
        }

        private class PlayerJoinRequestFailed : AbstractNetmsgAction
        {
            public override string Name => "JoinRequestFailedDWaves";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    throw new Exception("Client-only method");
                }
                GeneralClientMessages.AddMessage("Hold Your Ground is currently full.", GuiColor.Orange);
            }
        }

        /// <summary>
        /// Announces a wave's makeup: the bot count per player and a difficulty name sent as text.
        /// </summary>
        private class WaveContentsMessage : AbstractNetmsgAction
        {
            private IntNetworkElementBits _waveNumber;

            private StringNetworkElement _botDifficulty;

            private IntNetworkElementBits _botNumber;

            public WaveContentsMessage()
            {
                _waveNumber = new IntNetworkElementBits(this, 12);
                _botDifficulty = new StringNetworkElement(this);
                _botNumber = new IntNetworkElementBits(this, 12);
            }

            public override string Name => "DWaveContentsMessage";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    throw new Exception("Client-only method");
                }
                // The suffix follows the count: 1 gives "Bot", while 0 or 3 give "Bots".
                GeneralClientMessages.AddMessage("Wave " + _waveNumber.Value + ": " + "\ue0000xFFFFA500" + "\ue000" + _botNumber.Value + " " + _botDifficulty.Value + " Bot" + ((_botNumber.Value != 1) ? "s" : "") + " per player.", GuiColor.DarkOrange);
            }
        }

        /// <summary>
        /// Announces the wave MVP's name and points; points use 12 bits like the wave fields.
        /// </summary>
        private class WaveMVPMessage : AbstractNetmsgAction
        {
            private StringNetworkElement _MVPName;

            private IntNetworkElementBits _pointsNumber;

            public WaveMVPMessage()
            {
                _MVPName = new StringNetworkElement(this);
                _pointsNumber = new IntNetworkElementBits(this, 12);
            }

            public override string Name => "DWavesMVPMessage";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    throw new Exception("Client-only method");
                }
                // The colour string from TextHelper sits between the name and the points text.
                GeneralClientMessages.AddMessage("Wave MVP: " + _MVPName.Value + TextHelper.GetColor(GuiColor.Orange) + " with " + _pointsNumber.Value + " points.", GuiColor.Orange);
            }
        }

        /// <summary>
        /// Announces wave progress; wave 0 and wave 35 get their own texts.
        /// </summary>
        private class WaveProgressAlert : AbstractNetmsgAction
        {
            private IntNetworkElementBits _waveNumber;

            public WaveProgressAlert()
            {
                _waveNumber = new IntNetworkElementBits(this, 12);
            }

            public override string Name => "DWaveProgressAlert";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Server)
                {
                    throw new Exception("Client-only method");
                }
                // Text depends on the local player's minigame. Duelling players are invited to
                // join, including on wave 0. Players in waves get personal results and no message
                // for wave 0.
                if (Network.MyPlayer.Get<DuelPlayerData>().CurrentMiniGame == DuelPlayerData.MiniGameType.Duel)
                {
                    if (_waveNumber.Value == 0)
                    {
                        GeneralClientMessages.AddMessage("A new run of Hold Your Ground has been started by your allies!", GuiColor.DarkOrange);
                        GeneralClientMessages.AddMessage("Come to the gate to join them in honourable battle!", GuiColor.DarkOrange);
                    }
                    else if (_waveNumber.Value == 35)
                    {
                        GeneralClientMessages.AddMessage("Your allies have successfully completed Hold Your Ground.", GuiColor.DarkOrange);
                        GeneralClientMessages.AddMessage("Through their heroic deeds they have shown themselves worthy of joining the society of ultra elite medieval warriors.", GuiColor.DarkOrange);
                    }
                    else
                    {
                        // Rounding wave/5 picks the verb: wave 2 gives 0.4, "defeated"; wave 7
                        // gives 1.4, "outclassed"; wave 12 gives 2.4, "destroyed". From wave 28
                        // on, 5.6 rounds to 6 and is clamped to 5, "annihilated". A whole wave
                        // number divided by five never ends in .5, so rounding meets no ties.
                        int index = (int)Mathf.Clamp(Mathf.Round(_waveNumber.Value / 5f), 0f, VICTORY_VERBS.Length - 1);
                        GeneralClientMessages.AddMessage("Your allies have " + VICTORY_VERBS[index] + " wave " + _waveNumber.Value + " in Hold Your Ground!", GuiColor.DarkOrange);
                        GeneralClientMessages.AddMessage("Come to the gate to join them in honourable battle!", GuiColor.DarkOrange);
                    }
                }
                else if (_waveNumber.Value != 0)
                {
                    // Wave 35 replaces the verb line with completion text here as in the duel
                    // branch.
                    if (_waveNumber.Value == 35)
                    {
                        GeneralClientMessages.AddMessage("You have successfully completed Hold Your Ground.", GuiColor.DarkOrange);
                        GeneralClientMessages.AddMessage("Through your heroic deeds you have shown yourself worthy of joining the society of ultra elite medieval warriors.", GuiColor.DarkOrange);
                    }
                    else
                    {
                        // Same verb index as in the duel branch, worded for the player.
                        int index = (int)Mathf.Clamp(Mathf.Round(_waveNumber.Value / 5f), 0f, VICTORY_VERBS.Length - 1);
                        GeneralClientMessages.AddMessage("You have " + VICTORY_VERBS[index] + " wave " + _waveNumber.Value + "!", GuiColor.DarkOrange);
                    }
                }
            }
        }
    }
}
