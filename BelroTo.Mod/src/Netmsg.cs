/*
 * Routes the mod's network messages: each registered action gets an id equal to its index in
 * Actions, and an incoming message reads an 8-bit id to pick the action, which parses its own
 * fields and then handles them. The constructor registers the built-in actions, hooks player
 * connections (dedicated server only) and battle end, and opens a debug log when LogNetmsg is set.
 * Init must follow: it subscribes to received messages and starts the background writer that
 * drains queued log lines. At battle end the subscription is dropped and the action list is
 * rebuilt, so ids restart in the same order. Large payloads arrive as BigMessage parts that are
 * reassembled and fed back through the same receive path.
 */
using ICSharpCode.SharpZipLib.GZip;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Sdk.Logging;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using BelroTo.Sdk;
using System.Threading;
using System.Threading.Tasks;

namespace BelroTo.Mod
{
    public class Netmsg
    {
        /// <summary>
        /// Tick count of the Unix epoch in UTC.
        /// </summary>
        private static readonly long DatetimeMinTimeTicks = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks;
        /// <summary>
        /// Set by Init and cleared by Destroy; it prevents a second subscription and keeps the log
        /// writer loop running.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// An action's index in this list is its wire id, so both ends must register the same
        /// actions in the same order; the receive path reads that id from 8 bits.
        /// </summary>
        public List<AbstractNetmsgAction> Actions = new List<AbstractNetmsgAction>();
        public AbstractNetmsgAction ConsoleCommand;
        private FileStream _debugFileStream;
        public List<string> MessageWithoutLogging = new List<string>() {"BigMessage"};

        private StreamWriter _writer;
        /// <summary>
        /// Log lines are queued here by AddLogEntry and MessageReceived and written by the task
        /// started in Init; _messagesEvent wakes that task.
        /// </summary>
        private BlockingCollection<string> _messagesToLog;
        private AutoResetEvent _messagesEvent;

        /// <summary>
        /// Sent to clients in a 10-bit field by the version action; a client whose own value
        /// differs is told to update and leaves the battle.
        /// </summary>
        public static int VersionNr = 2;
        public AbstractNetmsgAction Version;
        public AbstractNetmsgAction SetGamemode;
        public AbstractNetmsgAction SendTextMessage;
        public AbstractNetmsgAction BigMessage;

        public AbstractNetmsgAction TeleportPlayer;
        public AbstractNetmsgAction ShowHitStats;

        public Netmsg()
        {
            CreateCommonActions();
            if (Game.IsDedicatedServer)
            {
                // On a dedicated server, each new connection is sent the game name and VersionNr.
                BattleEvent.NetworkPlayerConnected(SendVersion, true);
            }
            BattleEvent.BattleEnded(OnBattleEnd, true);
            // Without LogNetmsg none of the logging objects exist, so every logging path checks
            // the same flag before touching them.
            if (!ManualConfig.MyConfig.LogNetmsg) return;

            // The file name carries the UTC time as day_month_year_hour_minute, with a 12-hour
            // hour field.
            _debugFileStream = Logging.OpenLogFile("netmsg_debug" + DateTime.UtcNow.ToString("dd_MM_yyyy_hh_mm"));
            _writer = new StreamWriter(_debugFileStream);
            _messagesToLog = new BlockingCollection<string>();
            _messagesEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Subscribes to the local player's received messages once; when LogNetmsg is on, it relies
        /// on the logging objects created in the constructor.
        /// </summary>
        public void Init()
        {
            if (_initialized) return;
            Network.MyPlayer.MessageReceived += MessageReceived;
            _initialized = true;

            if (ManualConfig.MyConfig.LogNetmsg)
            {

                // Background writer: waits for a signal, then drains all queued lines.
                // _initialized is checked only after each wake-up, so after Destroy the loop ends
                // on the next signal and then flushes and closes the writer and the file.
                Task.Run(() =>
                {
                    while (_initialized)
                    {
                        _messagesEvent.WaitOne();
                        while (_messagesToLog.TryTake(out var message))
                        {
                            _writer.WriteLine(message);
                        }
                    }

                    _writer.Flush();
                    _writer.Close();
                    _debugFileStream.Close();
                });
            }
        }
        /// <summary>
        /// Registers an action and returns its id, which is its index in Actions; a name already
        /// present throws. Example: after the seven built-in actions, the next action gets id 7.
        /// </summary>
        public int AddAction(AbstractNetmsgAction action)
        {
            if (Actions.Any(netmsgAction => netmsgAction.Name == action.Name)) throw new Exception("Network message " + action.Name + "already exists");
            Actions.Add(action);
            action.Id = Actions.Count - 1;
            if (BelroTo.Verbose)
            {
                Game.Message("Action: " + action.Name + ", id: " + action.Id);
            }
            return action.Id;
        }

        /// <summary>
        /// Queues a tab-separated send record: UTC ticks, frame number, S, action name, player name
        /// with spaces removed (or - when that is empty) and message size.
        /// </summary>
        public void AddLogEntry(AbstractNetmsgAction action, Player player, Message message)
        {
            if (!ManualConfig.MyConfig.LogNetmsg) return;
            string playerName = player.Name.Replace(" ", "");
            _messagesToLog.Add(DateTime.UtcNow.Ticks + "\t" +
                               BelroTo.FrameNumber +
                               "\tS\t" + action.Name + "\t" +
                               (Equals(playerName, string.Empty) ? "-" : playerName) + "\t" +
                               message.Size);
            _messagesEvent.Set();
        }
        /// <summary>
        /// Returns early, leaving _initialized set, when there is no local player.
        /// </summary>
        public void Destroy()
        {
            if (Network.MyPlayer == null)
                return;
            _initialized = false;
            Network.MyPlayer.MessageReceived -= MessageReceived;
        }

        /// <summary>
        /// Registration order fixes the ids: ConsoleCommand 0, Version 1, SetGamemode 2,
        /// SendTextMessage 3, BigMessage 4, TeleportPlayer 5, ShowHitStats 6.
        /// </summary>
        private void CreateCommonActions()
        {
            ConsoleCommand = new ConsoleCommandNetworkAction();
            Version = new VersionNetworkAction();
            SetGamemode = new SetGamemodeNetworkAction();
            SendTextMessage = new SentTextMessageNetworkAction();
            BigMessage = new BigMessageNetworkAction();
            TeleportPlayer = new TeleportPlayerNetworkAction();
            ShowHitStats = new ShowHitStatsNetworkAction();

            AddAction(ConsoleCommand);
            AddAction(Version);
            AddAction(SetGamemode);
            AddAction(SendTextMessage);
            AddAction(BigMessage);
            AddAction(TeleportPlayer);
            AddAction(ShowHitStats);
        }

        /// <summary>
        /// Unsubscribes, then rebuilds the action list so only the built-in actions remain, with
        /// ids starting again at 0.
        /// </summary>
        private void OnBattleEnd()
        {
            Destroy();
            Actions.Clear();
            CreateCommonActions();
        }

        private void SendVersion(Player player)
        {
            Version.SendToClient(player, BelroTo.Game.Name, VersionNr);
        }

        /// <summary>
        /// Runs a message through the normal receive path as if the local player had sent it, with
        /// the given side as receiver.
        /// </summary>
        public void FakeReceive(NetmsgConnection receiverIs, Message message)
        {
            MessageReceived(receiverIs, Network.MyPlayer, message);
        }


        /// <summary>
        /// Event handler: the receiving side counts as Server only when the receiver is the server
        /// player; the channel plays no part in routing.
        /// </summary>
        private void MessageReceived(Player receiver, Player sender, int channel, Message message)
        {
            MessageReceived(receiver == Network.ServerPlayer ? NetmsgConnection.Server : NetmsgConnection.Client, sender, message);
        }

        private void MessageReceived(NetmsgConnection receiverIs, Player sender, Message message)
        {
            // Rewinds the message so the id is read from the start, even if the message was read
            // before.
            message.ReadPosition = 0;

            int id = message.TakeInt(8);
            // An id past the end of Actions means the sender registered actions this side has not;
            // this throws instead of indexing out of range.
            if (id >= Actions.Count)
                throw new Exception("action " + id + " does not exist (yet?) so far: " + Actions.Count);

            AbstractNetmsgAction action = Actions[id];
            // Parsing fills the action's element fields, which OnMessageReceived then reads, so
            // these two calls must stay in this order.
            action.ParseMessage(message, sender);

            // Only a client logs a sender that has no UserData attached, and it skips the player
            // named SERVER.
            if (receiverIs == NetmsgConnection.Client && sender != null && sender.UserData == null && sender.Name != "SERVER")
            {
                Game.Message("Received " + action.Name + " from player " + sender.Name + " with null UserData");
            }

            action.OnMessageReceived(sender, receiverIs);

            // The receive record has the same layout as in AddLogEntry, but is marked R.
            if (!ManualConfig.MyConfig.LogNetmsg) return;
            string playerName = sender.Name.Replace(" ", "");
            _messagesToLog.Add(DateTime.UtcNow.Ticks + "\t" +
                               BelroTo.FrameNumber +
                               "\tR\t" + action.Name + "\t" +
                               (Equals(playerName, string.Empty) ? "-" : playerName) + "\t" +
                               message.Size);
            _messagesEvent.Set();
        }

        /// <summary>
        /// Bits needed for values below number: ceil(log2 number). Example: 8 gives 3, 9 gives 4
        /// (log2 9 is about 3.17), and 1 gives 0.
        /// </summary>
        public static byte CalculateMessageSize(int number) { return (byte)Math.Ceiling(Math.Log(number) / Math.Log(2)); }

        /// <summary>
        /// Each char becomes one byte (its low 8 bits), the bytes are gzip-compressed, and the
        /// result is returned as Base64 text; Unzip reverses these steps.
        /// </summary>
        public static string Zip(string value)
        {
            //Transform string into byte[]  
            var byteArray = new byte[value.Length];
            int indexBa = 0;
            foreach (char item in value.ToCharArray())
            {
                byteArray[indexBa++] = (byte)item;
            }

            //Prepare for compress
            var ms = new MemoryStream();
            Stream s = new GZipOutputStream(ms);

            //Compress
            s.Write(byteArray, 0, byteArray.Length);
            // Closing the gzip stream writes its remaining data into ms, so ToArray must come
            // after Close.
            s.Close();

            //Transform byte[] zip data to string
            byteArray = ms.ToArray();
            return Convert.ToBase64String(byteArray);
        }

        public static string Unzip(string value)
        {
            //Transform string into byte[]
            byte[] byteArray = new byte[value.Length];
            // Replaces the array allocated just above; only the decoded Base64 bytes are used.
            byteArray = Convert.FromBase64String(value);

            //Prepare for decompress
            MemoryStream ms = new MemoryStream(byteArray);
            GZipInputStream s = new GZipInputStream(ms);

            var output = new MemoryStream();
            s.CopyTo(output);
            byteArray = output.ToArray();
            int read = byteArray.Length;

            var sb = new System.Text.StringBuilder(read);

            //Transform byte[] unzip data to string
            for (int i = 0; i < read; i++)
            {
                // Widens each byte back to a char, matching the narrowing done in Zip.
                sb.Append((char)byteArray[i]);
            }

            s.Close();
            ms.Close();
            s.Dispose();
            ms.Dispose();

            return sb.ToString();
        }

        #region actions

        /// <summary>
        /// Sent by a dedicated server on connect; carries the server's game name and version
        /// number.
        /// </summary>
        private class VersionNetworkAction : AbstractNetmsgAction
        {
            private StringNetworkElement _gamemode;
            private IntNetworkElementBits _version;

            public VersionNetworkAction() : base (add: false)
            {
                _gamemode = new StringNetworkElement(this);
                _version = new IntNetworkElementBits(this, 10);
            }

            public override string Name { get { return "version"; } }
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // Throws when handled anywhere but on a client.
                if (connection != NetmsgConnection.Client) throw new Exception("Client-only method");
                int version = _version.Value;
                string gamemode = _gamemode.Value;
                // A gamemode mismatch switches and saves the local gamemode and ends the battle;
                // the version check below still runs afterwards.
                if (gamemode != BelroTo.Game.Name)
                {
                    Gui.Message("updated your gamemode, please restart and rejoin");
                    Gamemode.SetGamemode(gamemode, false);
                    ManualConfig.MyConfig.Gamemode = gamemode;
                    ManualConfig.SaveConfig();
                    BattleEvent.CleanBattleEnd();
                }

                // A mismatched version repeats the warning ten times and ends the battle.
                if (version != VersionNr)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        Gui.Message("wrong version, please update game!");
                    }
                    BattleEvent.CleanBattleEnd();
                    return;
                }
                Gui.Message("correct version " + VersionNr + ", enjoy your abuse", GuiColor.Green.Value);
            }
        }

        private class ConsoleCommandNetworkAction : AbstractNetmsgAction
        {
            private StringNetworkElement _msg;

            public ConsoleCommandNetworkAction()
                : base(add: false)
            {
                _msg = new StringNetworkElement(this);
            }

            public override string Name { get { return "consoleCommand"; } }
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
            }
        }

        /// <summary>
        /// Marks the sender's stats to be shown when the sender has PlayerData attached.
        /// </summary>
        private class ShowHitStatsNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "ShowHitStatsNetworkAction";

            public ShowHitStatsNetworkAction() : base(false)
            {
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                PlayerData data = sender.Get<PlayerData>();
                if (data != null)
                {
                    data.ShowStats = true;
                }
            }
        }

        /// <summary>
        /// Carries the gamemode name and then the map name.
        /// </summary>
        private class SetGamemodeNetworkAction : AbstractNetmsgAction
        {
            private StringNetworkElement _mode;
            private StringNetworkElement _map;

            public SetGamemodeNetworkAction() : base(false)
            {
                _mode = new StringNetworkElement(this);
                _map = new StringNetworkElement(this);
            }

            public override string Name { get { return "setGamemode"; } }
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // On a client: start the battle on the map, clear SuppressUnload, set the
                // gamemode, then mark the battle initialized. Elsewhere, a message with a sender
                // throws and a null sender is ignored.
                if (Network.IsClient)
                {
                    var gamemode = _mode.Value;
                    Profile.Message("Received gamemode name " + gamemode);

                    BattleEvent.Start(_map.Value);
                    MapLoader.SuppressUnload = false;

                    Gamemode.SetGamemode(_mode.Value, true);

                    BattleEvent.SetInitialized();
                }
                else if (sender != null)
                    throw new Exception();
            }
        }

        private class SentTextMessageNetworkAction : AbstractNetmsgAction
        {
            private StringNetworkElement _text;
            private IntNetworkElementBits _type;
            public SentTextMessageNetworkAction() : base(false)
            {
                _text = new StringNetworkElement(this);
                // Carries a text and a 3-bit type; the handler shows the text in white, on clients
                // only.
                _type = new IntNetworkElementBits(this, 3);
            }

            public override string Name { get { return "sendTextMessage"; } }
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Client) throw new Exception("Client-only method");
                GeneralClientMessages.AddMessage(_text.Value, GuiColor.White);
            }
        }

        /// <summary>
        /// Reassembles a payload split into numbered parts. Each sender has one buffer, sized by
        /// the parts count in the first part received. Each part fills its slot, and once every
        /// slot is filled the bits are joined into a new Message and passed to MessageReceived,
        /// which reads the inner action id from its start.
        /// </summary>
        private class BigMessageNetworkAction : AbstractNetmsgAction
        {
            private class BigMessagePart
            {
                public Player Sender { get; set; }
                public int ActionId { get; set; }
                public int PartsAmount { get; set; }
                public List<BitArray> Data { get; set; }
            }

            private IntNetworkElementBits _actionId;
            private IntNetworkElementBits _partsAmount;
            private IntNetworkElementBits _partNumber;
            private BitArrayNetworkElement _data;

            private List<BigMessagePart> _parts = new List<BigMessagePart>();
            public BigMessageNetworkAction() : base(false)
            {
                // Field widths: action id 8 bits, parts count and part number 16 bits each.
                _actionId = new IntNetworkElementBits(this, 8);
                _partsAmount = new IntNetworkElementBits(this, 16);
                _partNumber = new IntNetworkElementBits(this, 16);
                _data = new BitArrayNetworkElement(this);
            }

            public override string Name { get { return "BigMessage"; } }
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                // There is one buffer per sender; later parts reuse it, and its count and action
                // id stay as first set.
                var part = _parts.FirstOrDefault(p => p.Sender == sender);
                if (part == null)
                {
                    part = new BigMessagePart()
                    {
                        Sender = sender,
                        ActionId = _actionId.Value,
                        PartsAmount = _partsAmount.Value,
                        Data = Enumerable.Repeat((BitArray) null, _partsAmount.Value).ToList()
                    };
                    _parts.Add(part);
                }

                int partNumber = _partNumber.Value;
                // A part number outside the buffer discards the sender's whole buffer, including
                // parts already received.
                if (partNumber < 0 || partNumber >= part.Data.Count)
                {
                    _parts.Remove(part);
                    return;
                }
                part.Data[partNumber] = _data.Value;

                if (part.Data.All(array => array != null))
                {
                    Message message = new Message();
                    foreach (BitArray bitArray in part.Data)
                    {
                        // BitArray.CopyTo needs a byte array big enough for all bits, and Count/8
                        // + 1 bytes always is. Example: 20 bits take 3 bytes, and 16 bits also get
                        // 3, while PutBits writes only Count bits.
                        byte[] bytes = new byte[bitArray.Count / 8 + 1];
                        bitArray.CopyTo(bytes, 0);
                        message.PutBits(bytes, bitArray.Count);
                    }

                    // The receiver is the local player, so the Server/Client side is decided the
                    // same way as for a direct message.
                    BelroTo.Game.NetMsg.MessageReceived(Network.MyPlayer, sender, 0, message);
                    // Dropping the buffer lets the sender's next BigMessage start a fresh one.
                    _parts.Remove(part);
                }
            }
        }

        private class TeleportPlayerNetworkAction : AbstractNetmsgAction
        {
            private readonly FloatNetworkElement _x;
            private readonly FloatNetworkElement _y;

            public TeleportPlayerNetworkAction() : base(false)
            {
                // Both coordinates span the whole float range with a step of 0.00001.
                _x = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
                _y = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
            }

            public override string Name => "teleportPlayer";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {

            }
        }

        #endregion
    }
}
