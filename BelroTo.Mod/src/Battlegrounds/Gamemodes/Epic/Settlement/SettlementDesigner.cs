/*
 * Starts claim editing for an entity. ClaimArea creates a TemporarySettlement for the local player
 * and adds a default six-point claim around the entity. It then opens a SettlementAreaEditor on
 * that claim. The other designer actions take no action.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System.Collections.Generic;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Settlement
{
    public class SettlementDesigner
    {
        private Entity entity;
        private Settlement _settlement;
        private SettlementAreaEditor _editArea;

        public List<SettlementArea> SubAreas = new List<SettlementArea>();
        public string AreaInfluence = "infl";
        public string CurrentAreaName = "name";
        public string ParentArea = "parent";

        public SettlementDesigner(Entity entity)
        {
            this.entity = entity;
            _editArea = null;
        }

        public void ClaimArea()
        {
            // Each call starts over with a new settlement and a fresh default claim, then opens a
            // new editor on it.
            _settlement = new TemporarySettlement(entity , Network.MyPlayer);
            var area = _settlement.AddDefaultClaim(entity);
            EditClaim(area);
        }

        private void EditClaim(SettlementArea area)
        {
            _editArea = new SettlementAreaEditor(area);
        }

        public void SelectParentArea()
        {
        }

        public void DeleteArea()
        {
        }

        public void FinishEdit()
        {

        }

        public void SelectSubArea(SettlementArea area)
        {
        }
    }

    public class TemporarySettlement : Settlement
    {
        public TemporarySettlement(Entity baseEntity , Player owner)
        {
            
        }
    }
}
