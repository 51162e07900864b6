/*
 * Abstract base for Epic-mode props. By default a prop is unsynced, uses no custom model, has a
 * null Blueprint, and throws NotImplementedException from its network and entity-creation methods.
 * Subclasses that report IsSynced or IsCustomModel must override the matching methods.
 */
using System;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using Entity = BelroTo.Sdk.Internals.Entity;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props
{
    internal abstract class EpicProp : AbstractGenericEntity<PropLogicType, AbstractPropDto, PropLogicDto>
    {
        public virtual bool IsSynced => false;
        public virtual bool IsCustomModel => false;
        public virtual Blueprint Blueprint { get; }

        /// <summary>
        /// The grid cell object this prop stands for; containers read its Id when posting
        /// transfers.
        /// </summary>
        public PropGridCellObject PropObject { get; set; }

        public virtual void GetFromNetmsg(Message message)
        {
            throw new NotImplementedException();
        }

        public virtual void PutNetmsg(Message message)
        {
            throw new NotImplementedException();
        }

        public virtual Entity CreateVisualEntity(Transform transform)
        {
            throw new NotImplementedException();
        }

        public virtual Entity CreateEntity(Transform transform)
        {
            throw new NotImplementedException();
        }
    }
}
