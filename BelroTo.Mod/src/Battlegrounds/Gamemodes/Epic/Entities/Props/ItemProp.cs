/*
 * Prop that stands for a single item. Network sync sends only the item type's local id in 16 bits,
 * and the receiver builds a fresh EpicItem from that type. CreateVisualEntity returns an empty
 * entity at the transform, while CreateEntity gives clients a rendering-only bucket body and gives
 * others a bare entity.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using System;
using BelroTo.Common;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props
{
    class ItemProp : EpicProp
    {
        public ItemProp(PropGridCellObject prop, EpicItem item)
        {
            PropObject = prop;
            Item = item;
        }

        /// <summary>
        /// Item stays null until GetFromNetmsg or a setter fills it.
        /// </summary>
        public ItemProp(){}

        public EpicItem Item { get; set; }

        public override void GetFromNetmsg(Message message)
        {
            // A new EpicItem is built from the type alone, so nothing about the item beyond its
            // type crosses the network.
            Item = new EpicItem(EpicTypesClasses.Self.Items[message.TakeInt(16)]);
        }

        public override void PutNetmsg(Message message)
        {
            // Writes the same 16-bit local id that GetFromNetmsg uses as its index.
            message.PutInt(Item.Type.LocalId, 16);
        }

        public override PropLogicType Type => PropLogicType.ItemProp;

        public override AbstractPropDto MapDto()
        {
            return new ItemPropDto { Item = ItemMapper.Map(Item) };
        }

        public override bool IsSynced => true;
        public override bool IsCustomModel => true;

        public override Entity CreateVisualEntity(Transform transform)
        {
            Entity entity = new Entity();
            entity.EndUpdate(EntityUpdateFlags.PositionOnly);
            entity.Position = transform;
            entity.Scene = World.Scene;
            return entity;
        }

        public override Entity CreateEntity(Transform transform)
        {
            Entity entity = new Entity();
            // Only clients get a body; on other sides the returned entity has no body, position or
            // scene.
            if (Network.IsClient)
            {
                Body bodytest = Assets.Get<Body>("/mod/props/bucket/bucket_a");
                // The body is attached in rendering mode with static object interactions.
                entity.AddBodyInstance(bodytest, Transform.Identity
                    , EntityBodyPhysicsMode.Rendering,
                    PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.Static));
                entity.EndUpdate();
                entity.Position = transform;
                entity.Scene = World.Scene;
            }
            return entity;
        }
    }
}
