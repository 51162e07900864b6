/*
 * Holds one capture point's state as it is sent over the network, plus client-side handles for its
 * entity, ground marker and HUD indicator. NetmsgPut and FromNetmsg write and read the same fields
 * in one fixed order. AddMarker and RemoveMarker manage the single marker entity kept in Marker.
 */
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;

namespace BelroTo.Mod.GameModes.SequentialBattle.Client
{
    class SequentialBattlePointClientInfo : INetmsgTransmissionType
    {
        public int Index { get; set; }
        public int Id { get; set; }
        public int TeamId { get; set; }
        public Vector3 Position { get; set; }
        public string Name { get; set; }
        public string ModelName { get; set; }

        public bool Active { get; set; }
        public int FlagPropId { get; set; }
        public bool Reinforced;

        /// <summary>
        /// These flags, and the entity, marker and indicator references, are not written to the
        /// network message, so they only ever hold local values.
        /// </summary>
        public bool ActivatingInProgress;
        public bool CapturingAvailable;
        public bool ContestedPoint;

        public Entity Entity;
        public Entity Marker;

        public FlagIndicator Indicator;
        private readonly VectorNetworkElement _networkElement = new VectorNetworkElement();

        /// <summary>
        /// FromNetmsg must read in exactly this order, with the same width arguments. Reordering or
        /// changing one side shifts every field that comes after it.
        /// </summary>
        public void NetmsgPut(Message message)
        {
            message.PutInt(Id, 16);
            message.PutInt(Index, 16);
            message.PutInt(TeamId, 16, -1);
            message.PutString(Name);
            message.PutString(ModelName);
            _networkElement.MessagePut(message, Position);
            message.PutInt(FlagPropId, 16);
            message.PutBool(Reinforced);
            message.PutBool(Active);
        }

        public void FromNetmsg(Message message, Player sender)
        {
            Id = message.TakeInt(16);
            Index = message.TakeInt(16);
            TeamId = message.TakeInt(16, -1);
            Name = message.TakeString();
            ModelName = message.TakeString();
            // Position is decoded into the vector element first and then copied out of its Value.
            _networkElement.MessageGet(message, sender);
            Position = _networkElement.Value;
            FlagPropId = message.TakeInt(16);
            Reinforced = message.TakeBool();
            Active = message.TakeBool();
        }

        public Polygon AddMarker(float size = 20)
        {
            var pos = Position;

            // The marker square sits 20 units above the ground point found under the stored
            // position, not above the stored position itself.
            var ground_pos = Helper.SetToGround(pos, 100, 50, PhysicsObjectFlags.Terrain);
            var polygon = MarkersHelper.CreateSquarePolygon(ground_pos + Vector3.Up * 20, size: size);
            Marker = MarkersHelper.CreateLandMarker(polygon, GuiColor.Transparent.Value, 20, 0);
            return polygon;
        }

        public void RemoveMarker()
        {
            // Calling this again when there is no marker only sets Marker to null.
            if (Marker != null)
                SuperKludge.RemoveEntity(Marker);
            Marker = null;
        }
    }
}
