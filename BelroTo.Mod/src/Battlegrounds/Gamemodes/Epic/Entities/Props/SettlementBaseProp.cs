/*
 * A settlement base prop built on HomeProp that records whether it is a home, its owning player
 * and its settlement. It reports itself as unsynced, and both of its network methods throw.
 */
using System;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props
{
    internal class SettlementBaseProp : HomeProp
    {
        public readonly bool IsHome;

        public SettlementBaseProp(PropGridCellObject propObject, bool isHome) : base(propObject)
        {
            PropObject = propObject;
            IsHome = isHome;
        }

        public EpicPlayer Owner { get; set; }

        public EpicSettlement Settlement { get; set; }

        public override PropLogicType Type => PropLogicType.SettlementBase;

        public override bool IsSynced => false;

        /// <summary>
        /// Owner must be set; a missing settlement is sent as id -1.
        /// </summary>
        public override AbstractPropDto MapDto()
        {
            return new SettlementBaseDto
            {
                PlayerId = Owner.Id,
                SettlementId = Settlement == null ? -1 : Settlement.Id
            };
        }

        public override void GetFromNetmsg(Message message)
        {
            throw new NotImplementedException();
        }

        public override void PutNetmsg(Message message)
        {
            throw new NotImplementedException();
        }
    }
}
