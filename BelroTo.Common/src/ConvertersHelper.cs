/*
 * Static lookup tables that map each enum discriminator to the concrete DTO class used for that
 * case. Every table is a static readonly Dictionary filled once by the class's type initializer,
 * before first use. Code holding a discriminator value picks the table for that enum and reads the
 * Type to instantiate or deserialize into. The tables share no state and need no call order.
 */
using System;
using System.Collections.Generic;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Common.Master.Dto.Epic.Events;

namespace BelroTo.Common
{
	/// <summary>
	/// These tables map each type discriminator to the concrete DTO class it deserializes into. An
	/// enum value missing from a table has no concrete type to resolve to, and each key may appear
	/// only once or the type initializer throws.
	/// </summary>
	internal static class ConvertersHelper
	{
		/// <summary>
		/// Seven prop kinds map here. Reading an unlisted PropLogicType through the indexer throws
		/// KeyNotFoundException, while TryGetValue returns false and leaves the out value null.
		/// </summary>
		public static readonly Dictionary<PropLogicType, Type> PropTypes =
				new Dictionary<PropLogicType, Type>()
				{
					{PropLogicType.ConstructionSite, typeof(ConstructionSitePropDto)},
					{PropLogicType.Home, typeof(HomePropDto)},
					{PropLogicType.Container, typeof(ContainerPropDto)},
					{PropLogicType.Item, typeof(ItemPropDto)},
					{PropLogicType.SettlementBase, typeof(SettlementBaseDto)},
					{PropLogicType.WallConstruction, typeof(WallConstructionPropDto)},
					{PropLogicType.Grave, typeof(GravePropDto)},
				};

		/// <summary>
		/// Maps the seven bot order kinds to their DTO classes. EpicAiOrderType.MoveToPoint lives
		/// here and resolves to MoveToPointOrderDto, not to the army class below.
		/// </summary>
		public static readonly Dictionary<EpicAiOrderType, Type> BotOrderTypes =
			new Dictionary<EpicAiOrderType, Type>()
			{
					{EpicAiOrderType.Craft, typeof(CraftOrderDto)},
					{EpicAiOrderType.Harvesting, typeof(HarvestOrderDto)},
					{EpicAiOrderType.MoveToPoint, typeof(MoveToPointOrderDto)},
					{EpicAiOrderType.ConstructionSiteUpdate, typeof(ConstructionSiteUpdateOrderDto)},
					{EpicAiOrderType.SettlementUpdate, typeof(SettlementUpdateOrderDto)},
					{EpicAiOrderType.ContainerInteraction, typeof(ContainerInteractionOrderDto)},
					{EpicAiOrderType.Production, typeof(ProductionOrderDto)},
			};

		/// <summary>
		/// Army orders use a separate enum, so ArmyOrderType.MoveToPoint resolves to
		/// MoveArmyOrderDto without clashing with the bot table. The enum type of the discriminator
		/// decides which table applies.
		/// </summary>
		public static readonly Dictionary<ArmyOrderType, Type> ArmyOrderTypes =
			new Dictionary<ArmyOrderType, Type>()
			{
					{ArmyOrderType.MoveToPoint, typeof(MoveArmyOrderDto)},
					{ArmyOrderType.GarrisonIn, typeof(GarrisonArmyOrderDto)},
					{ArmyOrderType.AttackArmy, typeof(AttackArmyOrderDto)},
					{ArmyOrderType.AttackSettlement, typeof(AttackSettlementOrderDto)},
					{ArmyOrderType.MergeArmy, typeof(MergeArmyOrderDto)},
			};

		/// <summary>
		/// Six map-level event kinds, all from the Epic.Events DTO namespace imported above.
		/// </summary>
		public static readonly Dictionary<EpicEventType, Type> EpicEventTypes =
				new Dictionary<EpicEventType, Type>()
				{
					{EpicEventType.SettlementCaptured, typeof(SettlementCapturedEventDto)},
					{EpicEventType.SettlementDestroyed, typeof(SettlementDestroyedEventDto)},
					{EpicEventType.SettlementChangedFaction, typeof(SettlementChangedFactionEventDto)},
					{EpicEventType.PlayerChangedFaction, typeof(PlayerChangedFactionEventDto)},
					{EpicEventType.PlayerLeftFaction, typeof(PlayerLeftFactionEventDto)},
					{EpicEventType.SettlementLeftFaction, typeof(SettlementLeftFactionEventDto)},
				};


		/// <summary>
		/// GameEventType is a different enum from EpicEventType. Its five events resolve only
		/// through this table, never through EpicEventTypes.
		/// </summary>
		public static readonly Dictionary<GameEventType, Type> EventTypes =
				new Dictionary<GameEventType, Type>()
				{
					{GameEventType.ItemUnlocked, typeof(ItemUnlockedEventDto)},
					{GameEventType.PlayerLevelUp, typeof(PlayerLevelUpEventDto)},
					{GameEventType.PlayerSquadChanged, typeof(PlayerSquadChangedEventDto)},
					{GameEventType.PlayerBanned, typeof(PlayerBannedEventDto)},
					{GameEventType.PlayerMuted, typeof(PlayerMutedEventDto)},
				};
		/// <summary>
		/// These are the argument classes for TransactionActionContainer. CreateProp carries a prop
		/// object and RemoveProp carries only an id.
		/// </summary>
		public static readonly Dictionary<TransactionActionType, Type> TransactionActionTypes =
		new Dictionary<TransactionActionType, Type>()
		{
					{TransactionActionType.CreateProp, typeof(TransactionPropObjectArgument)},
					{TransactionActionType.RemoveProp, typeof(TransactionIdArgument)},
		};
	}

}
