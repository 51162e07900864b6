/*
 * Represents a player's owned territory as a polygon tied to a source prop, with instances taken
 * from a reusable server pool. CreateDefault builds a diamond reaching 20 units from the prop.
 * OwnershipChanged replaces the polygon with one built from a finished wall draft and passes the
 * old shape to the ownership controller. BelongsToSomeoneElse decides whether a player is an
 * outsider to a territory; faction membership only counts on a dedicated server.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
using BelroTo.Sdk.Internals;
using Transform = BelroTo.Sdk.Internals.Transform;
using Vector3 = BelroTo.Sdk.Internals.Vector3;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{

    class EpicOwnership : IGridType, IReusable
    {
        public EpicPlayer Player { get; set; }
        public Polygon Polygon { get; set; }

        public PropGridCellObject Source { get; set; }

        public Transform Transform => Source.Transform;

        /// <summary>
        ///     Создаёт территорию владения по умолчанию вокруг указанного объекта
        /// </summary>
        public static EpicOwnership CreateDefault(PropGridCellObject prop, EpicPlayer player)
        {
            // The instance comes from the server's Ownerships pool, and player, source and polygon
            // are all assigned here.
            var result = EpicServerController.Self.Ownerships.ObtainObject();
            result.Player = player;
            result.Source = prop;
            result.Polygon = new Polygon();
            var globalTranslation = prop.Transform.Translation;
            // Adds points at +Y, +X, -Y and -X, each 20 units from the prop, in clockwise order
            // around its translation. A prop at (100, 50) gives corners (100, 70), (120, 50),
            // (100, 30) and (80, 50).
            result.Polygon.AddClockwise(new Vector3(globalTranslation.X     , globalTranslation.Y + 20, globalTranslation.Z), globalTranslation);
            result.Polygon.AddClockwise(new Vector3(globalTranslation.X + 20     , globalTranslation.Y, globalTranslation.Z), globalTranslation);
            result.Polygon.AddClockwise(new Vector3(globalTranslation.X     , globalTranslation.Y - 20, globalTranslation.Z), globalTranslation);
            result.Polygon.AddClockwise(new Vector3(globalTranslation.X - 20     , globalTranslation.Y, globalTranslation.Z), globalTranslation);
            return result;
        }

        public static bool BelongsToSomeoneElse(EpicOwnership ownership, EpicPlayer player)
        {
            // With no ownership, nobody else owns the spot.
            if(ownership == null) return false;
            // Off a dedicated server, only the owning player is compared. On one, the source prop
            // is cast to SettlementBaseProp, and a different player still counts as the same side
            // when the settlement is in a faction whose id matches the player's.
            if (!Game.IsDedicatedServer)
            {
                Game.Message("BelongsToSomeoneElse " + (ownership.Player != player) );
                return ownership.Player != player;
            }

            var settlement = ((SettlementBaseProp) ownership.Source.Prop).Settlement;
            return ownership.Player != player && (!settlement.InFaction || settlement.Owner.Faction.Id != player.Faction.Id);
        }

        public IEnumerable<OwnershipGridTile> AffectedTiles()
            => OwnershipGrid.GetAffectedTiles(Polygon);

        public void OwnershipChanged(WallDraft draft)
        {
            // The previous polygon is handed to the ownership controller together with this object
            // after the new one is in place.
            var oldPoly = Polygon;
            Polygon = new Polygon()
            {
                Vertices = draft.CompletedOwnershipArea.Select(i => draft.Corners[i]).ToList()
            };
            EpicControllers.Ownership.OwnershipChanged(this, oldPoly);
        }

        public bool IsTileAffected(AbstractGridTile tile)
        {
            return Polygon.IsTileAffected(tile);
        }

        public bool IsUsed { get; set; }
        public int LocalId { get; set; }
    }
}
