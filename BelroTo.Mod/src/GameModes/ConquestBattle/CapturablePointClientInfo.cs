/*
 * Carries one capturable point between server and client. NetmsgPut writes its fields into a
 * message and FromNetmsg reads them back in the same order. The bound spawnpoint travels as its
 * Id, or -1 for none, and the reading side resolves it by searching the known spawnpoints.
 * Position goes last, through a VectorNetworkElement that serves both the write and the read.
 * AddMarker puts a land marker around Position that carries the bound spawnpoint, and RemoveMarker
 * takes it away.
 */
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    internal class CapturablePointClientInfo : INetmsgTransmissionType
    {
        public int Id { get; set; }
        public int TeamId { get; set; }
        public Vector3 Position { get; set; }
        public string Name { get; set; }
        public string ModelName { get; set; }
        public AbstractConquestBattleSpawnpoint BindedSpawnpoint { get; set; }


        public void NetmsgPut(Message message)
        {
            // -1 stands for no bound spawnpoint; on reading, it becomes null unless some
            // spawnpoint has that Id.
            int bindedPointId = BindedSpawnpoint?.Id ?? -1;
            Game.Message("NetmsgPut Id  " + Id, uint.MaxValue);
            Game.Message("NetmsgPut TeamId  " + TeamId, uint.MaxValue);
            Game.Message("NetmsgPut Name  " + Name, uint.MaxValue);
            Game.Message("NetmsgPut ModelName  " + ModelName, uint.MaxValue);
            Game.Message("NetmsgPut bindedPointId " + bindedPointId, uint.MaxValue);
            Game.Message("NetmsgPut Position  " + Position, uint.MaxValue);

            // Field order and offset arguments must match FromNetmsg exactly, or every value read
            // after the first mismatch is wrong.
            message.PutInt(Id);
            message.PutInt(TeamId, offset: -1);
            message.PutString(Name);
            message.PutString(ModelName);
            message.PutInt(bindedPointId, offset: -1);
            _networkElement.MessagePut(message, Position);
        }

        public void FromNetmsg(Message message, Player sender)
        {
            Id = message.TakeInt();
            TeamId = message.TakeInt(offset: -1);
            Name = message.TakeString();
            ModelName = message.TakeString();
            int bindedPointId = message.TakeInt(offset: -1);
            // The lookup is by Id, so the spawnpoints must already be known on this side; an
            // unknown Id leaves BindedSpawnpoint null.
            BindedSpawnpoint = ConquestControllers.Spawnpoints.Spawnpoints.FirstOrDefault(p => p.Id == bindedPointId);
           
            // Position is read last, matching NetmsgPut, and is taken from the element's Value
            // once the read is done.
            _networkElement.MessageGet(message, sender);
            Position = _networkElement.Value;
        }

        public bool CapturingInProgress;
        public Entity Entity;
        public Entity Marker;

        readonly VectorNetworkElement _networkElement = new VectorNetworkElement();

        public void AddEntity()
        {
            
        }

        public void AddMarker()
        {
            // The marker's square is built around Position, so Position must be set first, for
            // example by FromNetmsg.
            Marker = MarkersHelper.CreateLandMarker(MarkersHelper.CreateSquarePolygon(Position),
                GuiColor.Transparent.Value, 20);
            // This writes to the marker just created, so the marker carries its bound
            // spawnpoint.
            Marker.UserData = BindedSpawnpoint;
            
        }

        public void RemoveMarker()
        {
            if (Marker != null)
            {
                SuperKludge.RemoveEntity(Marker);
            }
            // The field is cleared even when no marker existed, so a second call only assigns null
            // again.
            Marker = null;
        }
    }
}
