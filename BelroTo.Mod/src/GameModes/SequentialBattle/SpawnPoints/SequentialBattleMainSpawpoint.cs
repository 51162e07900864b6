/*
 * Implements a team's main spawnpoint at a fixed transform. Spawn positions are rebuilt from the
 * transform each time it is set. It can draw a square land marker on the ground and remove it
 * again. SendToNewPlayer tells a newly joined client where this spawnpoint is and how long until
 * its next wave.
 */
using BelroTo.Mod.GameModes.SequentialBattle.NetworkInteraction;
using BelroTo.Mod.Gui1;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.SequentialBattle.SpawnPoints
{
    internal class SequentialBattleMainSpawpoint : AbstractSequentialBattleSpawnpoint
    {
        protected Transform _position;
        public Entity Marker;
        
        /// <summary>
        /// Leaves the position and spawn positions unset until Position is assigned.
        /// </summary>
        public SequentialBattleMainSpawpoint()
        {

        }

        public SequentialBattleMainSpawpoint(Transform position)
        {
            _position = position;
            // Spawn positions are laid out around the translation only, so rotation does not
            // affect them.
            SpawnPositions = new SpawnpointPositions(_position.Translation, 5, 3);
        }

        public override Transform Position
        {
            get
            {
                return _position;
            }

            set
            {
                // The setter keeps SpawnPositions in sync with each new position.
                _position = value;
                SpawnPositions = new SpawnpointPositions(_position.Translation, 5, 3);
            }
        }

        public Polygon AddMarker(float size = 20)
        {
            // Snaps the position to the terrain, then raises it before building the square.
            var polygon = MarkersHelper.CreateSquarePolygon(Helper.SetToGround(Position.Translation, 100, 50, PhysicsObjectFlags.Terrain) + (Vector3.Up * 20f + 5f), size);


            Marker = MarkersHelper.CreateLandMarker(polygon,GuiColor.Transparent.Value,
                    25, 0f);
            return polygon;
        }

        public void RemoveMarker()
        {
            if (Marker != null)
            {
                // RemoveMarker can be called more than once, because Marker is cleared after the
                // first call.
                SuperKludge.RemoveEntity(Marker);
            }

            Marker = null;
        }

        public override void SendToNewPlayer(Player player)
        {

            // Sends the whole seconds left until the next wave, or 0 if the wave is already due.
            // Example: NextWave 105.8 at time 100 sends 5.
            SequentialBattleNetworkSpawnpoints.AddMainSpawnpoint.SendToClient(player, Id, Team.Id, _position,
                NextWave < World.Time ? 0 : (int) (NextWave - World.Time));



        }
    }
}
