/*
 * Defines the Epic gamemode's network messages. Each nested action declares typed network elements
 * in its constructor, gives itself a name, and on receipt passes the decoded values to the client
 * controller or the server, depending on which side the message arrived on. The outer constructor
 * builds the feature handlers and the actions, then publishes the actions through static
 * properties so senders can reach them without an instance. SendQuickDataNetworkAction is the
 * general-purpose one: it sends a method name followed by that method's arguments and rebuilds its
 * element list from the method's parameter types on every send and receive. The receiver invokes
 * the named static method by reflection, but only if the name is on its allow list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BelroTo;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Player = BelroTo.Sdk.Internals.Network.Player;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction {
    internal class EpicNetworkMessages {
        /// <summary>
        /// Every field and property this constructor fills is static, so building a second
        /// EpicNetworkMessages replaces the handlers and actions for the whole program. Code
        /// reading the static properties before the first construction gets null.
        /// </summary>
        public EpicNetworkMessages() {
            _epicNetworkPropsSync = new EpicNetworkPropsSync();
            _epicNetworkInventoryManagement = new EpicNetworkInventoryManagement();
            _epicNetworkHarvesting = new EpicNetworkHarvesting();
            _epicNetworkCrafting = new EpicNetworkCrafting();
            _epicNetworkConstructing = new EpicNetworkConstructing();
            _epicNetworkContainers = new EpicNetworkContainers();
            _epicNetworkDeadAgents = new EpicNetworkDeadAgents();
            _epicNetworkFamily = new EpicNetworkFamily();
            _epicNetworkBots = new EpicNetworkBots();
            _epicNetworkWaypoints = new EpicNetworkWaypoints();
            _epicNetworkCharacterManagement = new EpicNetworkCharacterManagement();
            _epicNetworkSettlement = new EpicNetworkSettlement();
            _epicNetworkOwnership = new EpicNetworkOwnership();
            _epicNetworkWalls = new EpicNetworkWalls();
            _epicNetworkFactions = new EpicNetworkFactions();

            // The actions are created after the feature handlers. Each action's own constructor
            // creates its payload elements.
            RegisterCharacter = new RegisterCharacterNetworkAction();
            RegisterEpicPlayer = new RegisterEpicPlayerNetworkAction();
            SynchronizeAgent = new SynchronizeAgentNetworkAction();
            SynchronizeAgentContents = new SynchronizeAgentContentsNetworkAction();
            SynchronizePlayer = new SynchronizePlayerNetworkAction();
            PlayerConnected = new PlayerConnectedNetworkAction();
            SendQuickData = new SendQuickDataNetworkAction();
        }

        /// <summary>
        /// These are exposed as static getters with private setters, so only the constructor above
        /// can swap the instances that senders use.
        /// </summary>
        public static AbstractNetmsgAction SynchronizePlayer { get; private set; }

        public static AbstractNetmsgAction SynchronizeAgent { get; private set; }
        public static AbstractNetmsgAction SynchronizeAgentContents { get; private set; }

        public static AbstractNetmsgAction RegisterEpicPlayer { get; private set; }
        public static AbstractNetmsgAction RegisterCharacter { get; private set; }

        public static AbstractNetmsgAction PlayerConnected { get; private set; }

        /// <summary>
        /// This is typed as the concrete class rather than AbstractNetmsgAction so that callers can
        /// reach its generic SendQuickData overloads.
        /// </summary>
        public static SendQuickDataNetworkAction SendQuickData { get; private set; }

        #region Fields
        private static EpicNetworkPropsSync _epicNetworkPropsSync;
        private static EpicNetworkInventoryManagement _epicNetworkInventoryManagement;
        private static EpicNetworkHarvesting _epicNetworkHarvesting;
        private static EpicNetworkCrafting _epicNetworkCrafting;
        private static EpicNetworkConstructing _epicNetworkConstructing;
        private static EpicNetworkContainers _epicNetworkContainers;
        private static EpicNetworkDeadAgents _epicNetworkDeadAgents;
        private static EpicNetworkFamily _epicNetworkFamily;
        private static EpicNetworkBots _epicNetworkBots;
        private static EpicNetworkWaypoints _epicNetworkWaypoints;
        private static EpicNetworkCharacterManagement _epicNetworkCharacterManagement;
        private static EpicNetworkSettlement _epicNetworkSettlement;
        private static EpicNetworkOwnership _epicNetworkOwnership;
        private static EpicNetworkWalls _epicNetworkWalls;
        private static EpicNetworkFactions _epicNetworkFactions;

        #endregion
        #region Types
        /// <summary>
        /// Carries a player's id, name, current-player flag, waypoints, optional faction and the
        /// server time to the client controller.
        /// </summary>
        private class SynchronizePlayerNetworkAction : AbstractNetmsgAction {
            public SynchronizePlayerNetworkAction() {
                _id = new IntNetworkElementBits(this, 32, 0);
                _name = new StringNetworkElement(this);
                _currentPlayer = new BoolNetworkElement(this);
                _waypoints = new ListNetworkElement<EpicWaypoint>(this, 8, new GenericTransmissionTypeNetworkElement<EpicWaypoint>(null));
                _faction = new NullableNetworkElement<EpicFactionInfo>(this, new GenericTransmissionTypeNetworkElement<EpicFactionInfo>(null));
                // The server time is bounded only by float.MinValue and float.MaxValue, with a
                // step of 0.00001.
                _serverTime = new FloatNetworkElement(this, float.MinValue, float.MaxValue, 0.00001f);
            }

            public override string Name {
                get {
                    return "synchronizePlayer";
                }
            }

            /// <summary>
            /// Unlike the handlers below, this one does not check the connection side before
            /// forwarding every decoded value to ClientController.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                BelroTo.EpicMode.ClientController.SynchronizePlayerData(_id.Value, _name.Value, _currentPlayer.Value,
                                                                _waypoints.Value, _faction.Value, _serverTime.Value);
            }

            private readonly BoolNetworkElement _currentPlayer;
            private readonly NullableNetworkElement<EpicFactionInfo> _faction;
            private readonly IntNetworkElementBits _id;
            private readonly StringNetworkElement _name;
            private readonly ListNetworkElement<EpicWaypoint> _waypoints;
            private readonly FloatNetworkElement _serverTime;
        }

        /// <summary>
        /// Sends an agent's full state as a snapshot: id, name, health, all items, the selected
        /// item ids and all resources.
        /// </summary>
        private class SynchronizeAgentNetworkAction : AbstractNetmsgAction {
            public SynchronizeAgentNetworkAction() {
                _agentId = new LongNetworkElement(this, 64, 0L);
                _charName = new StringNetworkElement(this);
                // The 32 used for the ids suggests the 7 here is a bit width; with a minimum of 0,
                // that gives a health range of 0 to 127.
                _charHealth = new IntNetworkElementBits(this, 7, 0);
                _allItems = new ListNetworkElement<EpicItem>(this, 10, new GenericTransmissionTypeNetworkElement<EpicItem>(null));
                // The element passed to the list has a null parent. It only acts as the per-entry
                // codec and is not a top-level element of the message.
                _selectedItems =
                    new ListNetworkElement<long>(this, 4, new LongNetworkElement(null, 64, 0L));
                _allResources = new ListNetworkElement<EpicResource>(this, 10, new EpicResourceNetworkElement(null, 16));
            }

            public override string Name {
                get {
                    return "SynchronizeAgent";
                }
            }

            /// <summary>
            /// The values are read into locals before the side check. The data is applied only when
            /// the message arrived over the client connection, meaning it came from the server.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                long charAgentId = _agentId.Value;
                string charName = _charName.Value;
                int charHealth = _charHealth.Value;
                List<EpicItem> allItems = _allItems.Value;
                List<long> selectedItems = _selectedItems.Value;
                List<EpicResource> allResources = _allResources.Value;

                if (connection != NetmsgConnection.Client) return;

                EpicClientController.Self.SynchronizeAgentData(charAgentId, charName, charHealth, allItems, selectedItems,
                                                           allResources);
            }

            private readonly LongNetworkElement _agentId;
            private readonly ListNetworkElement<EpicItem> _allItems;
            private readonly ListNetworkElement<EpicResource> _allResources;
            private readonly IntNetworkElementBits _charHealth;
            private readonly StringNetworkElement _charName;
            private readonly ListNetworkElement<long> _selectedItems;
        }

        /// <summary>
        /// The delta counterpart of SynchronizeAgent. Items are added as full objects but removed
        /// by their long ids, while resources are added and removed as resource values.
        /// </summary>
        private class SynchronizeAgentContentsNetworkAction : AbstractNetmsgAction {
            public SynchronizeAgentContentsNetworkAction() {
                _agentId = new LongNetworkElement(this, 64, 0L);
                _itemsToAdd = new ListNetworkElement<EpicItem>(this, 10, new GenericTransmissionTypeNetworkElement<EpicItem>(null));
                _itemsToRemove =
                    new ListNetworkElement<long>(this, 10, new LongNetworkElement(null, 64, 0L));
                _resourcesToAdd = new ListNetworkElement<EpicResource>(this, 10, new EpicResourceNetworkElement(null, 16));
                _resourcesToRemove = new ListNetworkElement<EpicResource>(this, 10, new EpicResourceNetworkElement(null, 16));
            }

            public override string Name {
                get {
                    return "synchronizeAgentContents";
                }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                long charAgentId = _agentId.Value;
                List<EpicItem> itemsToAdd = _itemsToAdd.Value;
                List<long> itemsToRemove = _itemsToRemove.Value;
                List<EpicResource> resourcesToAdd = _resourcesToAdd.Value;
                List<EpicResource> resourcesToRemove = _resourcesToRemove.Value;

                // Only the client side applies the delta, which it hands to
                // EpicClientController.Self.
                if (connection != NetmsgConnection.Client) return;

                EpicClientController.Self.SynchronizeAgentContents(charAgentId, itemsToAdd, itemsToRemove,
                                                               resourcesToAdd, resourcesToRemove);
            }

            private readonly LongNetworkElement _agentId;
            private readonly ListNetworkElement<EpicItem> _itemsToAdd;
            private readonly ListNetworkElement<long> _itemsToRemove;
            private readonly ListNetworkElement<EpicResource> _resourcesToAdd;
            private readonly ListNetworkElement<EpicResource> _resourcesToRemove;
        }

        /// <summary>
        /// Carries a name, a password and a flag that chooses between creating an account and
        /// logging in.
        /// </summary>
        private class RegisterEpicPlayerNetworkAction : AbstractNetmsgAction {
            public RegisterEpicPlayerNetworkAction() {
                _playerName = new StringNetworkElement(this);
                _playerPassword = new StringNetworkElement(this);
                _createIfEmpty = new BoolNetworkElement(this);
            }

            public override string Name {
                get {
                    return "registerPlayer";
                }
            }

            /// <summary>
            /// This is only handled on the server connection. When the flag is true the sender is
            /// registered, and when it is false the same credentials go to LoginPlayer.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Server) return;

                if (_createIfEmpty.Value) {
                    BelroTo.EpicMode.Server.RegisterEpicPlayer(sender, _playerName.Value, _playerPassword.Value);
                }
                else {
                    BelroTo.EpicMode.Server.LoginPlayer(sender, _playerName.Value, _playerPassword.Value);
                }
            }

            private readonly BoolNetworkElement _createIfEmpty;
            private readonly StringNetworkElement _playerName;

            private readonly StringNetworkElement _playerPassword;
        }

        /// <summary>
        /// Asks the server to create a character with the given name and position seed for the
        /// sending player.
        /// </summary>
        private class RegisterCharacterNetworkAction : AbstractNetmsgAction {
            public RegisterCharacterNetworkAction() {
                _charName = new StringNetworkElement(this);
                _positionSeed = new IntNetworkElementBits(this, 32, 0);
            }

            public override string Name {
                get {
                    return "registerCharacter";
                }
            }

            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Server) return;
                // The sender is first resolved to its Epic player with GetEpicPlayer, and that
                // result is passed to RegisterEpicCharacter.
                BelroTo.EpicMode.Server.RegisterEpicCharacter(BelroTo.EpicMode.Server.GetEpicPlayer(sender), _charName.Value, _positionSeed.Value);
            }

            private readonly StringNetworkElement _charName;
            private readonly IntNetworkElementBits _positionSeed;
        }

        /// <summary>
        /// Tells the server which character a connecting player uses.
        /// </summary>
        private class PlayerConnectedNetworkAction : AbstractNetmsgAction {
            private readonly ULongNetworkElement _steamKey;
            private readonly LongNetworkElement _charId;

            public override string Name {
                get { return "EpicPlayerConnected"; }
            }

            public PlayerConnectedNetworkAction() {
                _steamKey = new ULongNetworkElement(this, 64, 0);
                _charId = new LongNetworkElement(this, 64, 0);
            }

            /// <summary>
            /// The server passes the sender's SteamId from the connection, together with the
            /// transmitted character id, to ClientConnected.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
                if (connection != NetmsgConnection.Server) return;
                BelroTo.EpicMode.Server.ClientConnected(sender.SteamId, _charId.Value);
            }
        }

        /// <summary>
        /// Sends a method name followed by the method's arguments. Its element list is rebuilt from
        /// the method's parameters for each message, and the receiver calls that method with the
        /// decoded arguments.
        /// </summary>
        public class SendQuickDataNetworkAction : AbstractNetmsgAction {
            /// <summary>
            /// This is created first in the constructor, so it becomes Elements[0].
            /// CreateElementsFromMethod keeps that slot and replaces everything after it.
            /// </summary>
            private readonly StringNetworkElement _methodName;

            /// <summary>
            /// Maps a value type, such as the type a Value property holds, to the network element
            /// class that carries it. This is how a method parameter type selects its element.
            /// </summary>
            private static Dictionary<Type, Type> _networkElementTypes;

            // The methods this program sends as quick data (by ReflectionName); a received name not listed is not invoked.
            private static readonly HashSet<string> _sentMethods = new HashSet<string> {
                nameof(EpicCharacter) + "." + nameof(EpicCharacter.ClientSetCharacterState)
            };

            /// <summary>
            /// The static map is rebuilt every time this action is constructed.
            /// </summary>
            public SendQuickDataNetworkAction() {
                _methodName = new StringNetworkElement(this);

                // Collects every concrete or abstract subclass of AbstractNetworkElement in the
                // SDK assembly, excluding the base class itself.
                var networkElementTypes = Assembly.GetAssembly(typeof(AbstractNetworkElement)).GetTypes()
                    .Where(t => t != typeof(AbstractNetworkElement) &&
                                typeof(AbstractNetworkElement).IsAssignableFrom(t)).ToList();

                _networkElementTypes = new Dictionary<Type, Type>();
                foreach (var currentType in networkElementTypes)
                {
                    // Each element class is keyed by the type of its Value property. If two
                    // classes expose the same Value type, Dictionary.Add throws an
                    // ArgumentException.
                    var type = currentType.GetProperty("Value").PropertyType;
                    _networkElementTypes.Add(type, currentType);
                }
            }

            public override string Name {
                get { return "SendQuickData"; }
            }

            /// <summary>
            /// Parses the message itself instead of relying on the base parsing, because the
            /// element layout after the method name depends on that name.
            /// </summary>
            public override void ParseMessage(Message message, Player sender) {
                Elements[0].MessageGet(message, sender);
                // Names that are not on the allow list are dropped silently after only the name
                // has been read.
                if (!_sentMethods.Contains(_methodName.Value)) return;

                // For example, "EpicCharacter.ClientSetCharacterState" splits into the class
                // EpicCharacter and the method ClientSetCharacterState. ReflectionName produces
                // this same class-dot-method shape.
                var className = _methodName.Value.Split('.')[0];
                var methodName = _methodName.Value.Split('.')[1];

                // The class is looked up by name in EpicCharacter's namespace, and only a public
                // static method is matched, which is why the call below passes a null target.
                var methodInfo = Type.GetType(typeof(EpicCharacter).Namespace + "." + className).GetMethod(methodName,
                    BindingFlags.Static | BindingFlags.Public);

                // Rebuilds the elements for this method's parameters and decodes one value per
                // parameter, in parameter order.
                List<object> data = CreateElementsFromMethod(methodInfo, message);

                for (int i = 1; i < Elements.Count; i++) {
                    Elements[i].MessageGet(message, sender);
                }

                // Logs the received method name and the decoded arguments through DebugMessage.
                DebugMessage.Add("receive quickData: " + _methodName.Value);
                DebugMessage.List(data.ToArray());

                // The decoded values are passed positionally, so their order and types must match
                // the method's parameter list.
                methodInfo.Invoke(null, data.ToArray());
            }

            /// <summary>
            /// Left empty because ParseMessage already decodes and dispatches the whole message.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection) {
            }

            /// <summary>
            /// Each overload takes the delegate's MethodInfo and boxes the arguments. Up to eight
            /// parameters are supported, and on the receiving side the method has to be public,
            /// static and listed in _sentMethods.
            /// </summary>
            public void SendQuickData(Action quickAction) {
                SendQuickData(quickAction.Method);
            }

            public void SendQuickData<T1>(Action<T1> quickAction, T1 t1) {
                SendQuickData(quickAction.Method, t1);
            }

            public void SendQuickData<T1, T2>(Action<T1, T2> quickAction, T1 t1, T2 t2) {
                SendQuickData(quickAction.Method, t1, t2);
            }

            public void SendQuickData<T1, T2, T3>(Action<T1, T2, T3> quickAction, T1 t1, T2 t2, T3 t3) {
                SendQuickData(quickAction.Method, t1, t2, t3);
            }

            public void SendQuickData<T1, T2, T3, T4>(Action<T1, T2, T3, T4> quickAction, T1 t1, T2 t2, T3 t3, T4 t4) {
                SendQuickData(quickAction.Method, t1, t2, t3, t4);
            }

            public void SendQuickData<T1, T2, T3, T4, T5>(Action<T1, T2, T3, T4, T5> quickAction, T1 t1, T2 t2, T3 t3,
                T4 t4, T5 t5) {
                SendQuickData(quickAction.Method, t1, t2, t3, t4, t5);
            }

            public void SendQuickData<T1, T2, T3, T4, T5, T6>(Action<T1, T2, T3, T4, T5, T6> quickAction, T1 t1, T2 t2, T3 t3,
                T4 t4, T5 t5, T6 t6) {
                SendQuickData(quickAction.Method, t1, t2, t3, t4, t5, t6);
            }

            public void SendQuickData<T1, T2, T3, T4, T5, T6, T7>(Action<T1, T2, T3, T4, T5, T6, T7> quickAction, T1 t1, T2 t2, T3 t3,
                T4 t4, T5 t5, T6 t6, T7 t7) {
                SendQuickData(quickAction.Method, t1, t2, t3, t4, t5, t6, t7);
            }

            public void SendQuickData<T1, T2, T3, T4, T5, T6, T7, T8>(Action<T1, T2, T3, T4, T5, T6, T7, T8> quickAction, T1 t1, T2 t2, T3 t3,
                T4 t4, T5 t5, T6 t6, T7 t7, T8 t8) {
                SendQuickData(quickAction.Method, t1, t2, t3, t4, t5, t6, t7, t8);
            }

            /// <summary>
            /// Logs the call, shapes the elements to the method's parameters, then sends the method
            /// name followed by the arguments.
            /// </summary>
            private void SendQuickData(MethodInfo info, params object[] data) {
                DebugMessage.Add("sendQuickData " + ReflectionName(info));
                DebugMessage.List(data);

                // When no message is given, this only rebuilds Elements to match the parameter
                // types and returns null.
                CreateElementsFromMethod(info);

                // The outgoing values are laid out in element order. Slot 0 holds the method name
                // for _methodName, and data[i] goes to slot i+1. With two arguments, for example,
                // temp has length 3.
                object[] temp = new object[data.Length + 1];
                temp[0] = ReflectionName(info);
                data.CopyTo(temp, 1);

                // When running as the server, the message goes to the initialized clients other
                // than the server. A client sends it only to the server.
                if (global::BelroTo.Sdk.Internals.Network.Network.IsServer)
                {
                    SendToInitializedClientsExcludeServer(temp);
                    return;
                }

                SendToServer(temp);
            }

            /// <summary>
            /// This uses the short type name without its namespace, which is what the allow list
            /// and ParseMessage expect.
            /// </summary>
            private string ReflectionName(MethodInfo methodInfo) {
                return methodInfo.DeclaringType.Name + "." + methodInfo.Name;
            }

            /// <summary>
            /// Works for both directions. It always trims Elements back to the method name and adds
            /// one new element per parameter. Only when a message is given does it also read each
            /// element and collect the decoded values.
            /// </summary>
            private List<object> CreateElementsFromMethod(MethodInfo methodInfo, Message message = null) {
                List<object> dataList = message != null ? new List<object>() : null;
                Elements.RemoveRange(1, Elements.Count - 1);

                var parameters = methodInfo.GetParameters();
                foreach (var parameterInfo in parameters) {

                    var networkElementType = parameterInfo.ParameterType;

                    ConstructorInfo constructorInfo;
                    // Enum parameters use a closed EnumNetworkElement<TEnum>. Any other parameter
                    // type has to be a key in _networkElementTypes, or the lookup throws a
                    // KeyNotFoundException.
                    if (networkElementType.IsEnum)
                    {
                        constructorInfo = typeof(EnumNetworkElement<>).MakeGenericType(networkElementType).GetConstructors()[0];
                    }
                    else
                    {
                        constructorInfo = _networkElementTypes[parameterInfo.ParameterType].GetConstructors()[0];
                    }

                    // Every constructor argument starts as Type.Missing so that optional
                    // parameters take their defaults. The first argument is the parent, this,
                    // which attaches the new element to the action.
                    object[] ctorArgs = Enumerable.Repeat(Type.Missing, constructorInfo.GetParameters().Length)
                        .ToArray();
                    ctorArgs[0] = this;

                    // If the second constructor parameter has no default and is named "size", it
                    // is given 8 as a byte. For example, a constructor of the form (parent, size)
                    // ends up called with (this, 8).
                    var ctorParamSize = constructorInfo.GetParameters().Skip(1).FirstOrDefault();
                    if (ctorParamSize != null && !ctorParamSize.HasDefaultValue) {
                        if (ctorParamSize.Name == "size") {
                            ctorArgs[1] = (byte)8;
                        }
                    }

                    object element = constructorInfo.Invoke(ctorArgs);

                    // When receiving, each element is read as soon as it is created, and its Value
                    // is collected in parameter order.
                    if(message != null) {
                        ((AbstractNetworkElement)element).MessageGet(message, null);
                        dataList.Add(element.GetType().GetProperty("Value").GetValue(element, null));
                    }
                }

                return dataList;
            }

        }

        #endregion
    }
}
