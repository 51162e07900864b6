/*
 * Handles client requests to save or delete that player's waypoints. On save, the server looks up
 * the sender's waypoint by id: it adds the received waypoint if none matches, or else copies over
 * the name and position. In either case it posts the mapped waypoint to the master server under
 * the player's id. On remove, it deletes the waypoint with the given id and posts that id. The
 * constructor fills the static action properties.
 */
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction.Elements;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.NetworkInteraction
{
    internal class EpicNetworkWaypoints
    {
        public EpicNetworkWaypoints()
        {
            SaveWaypoint = new SaveWaypointNetworkAction();
            RemoveWaypoint = new RemoveWaypointNetworkAction();
        }

        public static AbstractNetmsgAction SaveWaypoint { get; private set; }
        public static AbstractNetmsgAction RemoveWaypoint { get; private set; }

        private class SaveWaypointNetworkAction : AbstractNetmsgAction
        {
            private readonly GenericTransmissionTypeNetworkElement<EpicWaypoint> _waypoint;

            public SaveWaypointNetworkAction()
            {
                _waypoint = new GenericTransmissionTypeNetworkElement<EpicWaypoint>(this);
            }

            public override string Name => "SaveWaypoint";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                var player = BelroTo.EpicMode.Server.GetEpicPlayer(sender);
                // FirstOrDefault returns null for an unknown id, so the received object itself is
                // stored as a new waypoint.
                var waypoint = player.Waypoints.FirstOrDefault(epicWaypoint => epicWaypoint.Id == _waypoint.Value.Id);
                if (waypoint == null)
                {
                    player.Waypoints.Add(_waypoint.Value);
                }
                else
                {
                    waypoint.Name = _waypoint.Value.Name;
                    waypoint.Position = _waypoint.Value.Position;
                }

                // The post happens for both added and updated waypoints and sends the received
                // values.
                My.Gamemode.MasterServer.SerializeAndPost($"api/Waypoints/SaveWaypoint/{player.Id}", WaypointMapper.Map(_waypoint.Value));
            }
        }

        private class RemoveWaypointNetworkAction : AbstractNetmsgAction
        {
            private readonly IntNetworkElementBits _id;

            public RemoveWaypointNetworkAction()
            {
                _id = new IntNetworkElementBits(this, 16);
            }

            public override string Name => "RemoveWaypoint";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                var player = BelroTo.EpicMode.Server.GetEpicPlayer(sender);
                // First throws if the player has no waypoint with this id, and then neither the
                // removal nor the post happens.
                var waypoint = player.Waypoints.First(epicWaypoint => epicWaypoint.Id == _id.Value);
                player.Waypoints.Remove(waypoint);
                My.Gamemode.MasterServer.Post($"api/Waypoints/RemoveWaypoint/{player.Id}", _id.Value.ToString());
            }
        }
    }
}
