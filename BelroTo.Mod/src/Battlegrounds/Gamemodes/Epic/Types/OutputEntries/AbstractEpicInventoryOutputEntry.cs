/*
 * Describes what an action produces: an item type, or a resource type with a base quantity. Each
 * entry also carries a quality formula and a quantity-multiplier formula, parsed into token lists.
 * FromJToken reads "Type" and passes the token to the matching subclass. The subclass reads its
 * own fields and parses both formula strings with EpicMathParser and the caller's token factory.
 * CreateResultWithQualityAndQuantityModifier then turns an entry into an inventory element, given
 * a quality and a modifier supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.MathParser.Tokens;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.InputEntries;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.OutputEntries
{
    abstract class AbstractEpicInventoryOutputEntry
    {
        /// <summary>
        /// Filled from "QuantityMultiplierFormula" and "QualityFormula" by EpicMathParser.Parse;
        /// nothing in these classes evaluates them.
        /// </summary>
        public List<AbstractEpicMathToken> QuantityFormula { get; set; }
        public List<AbstractEpicMathToken> QualityFormula { get; set; }

        public abstract EpicEntryType EntryType { get; }

        public abstract IInventoryElement CreateResultWithQualityAndQuantityModifier(
            byte quality, double quantityModifier);

        /// <summary>
        /// Only "Item" and "Resource" are accepted, unlike input entries, which also allow "Prop".
        /// Any other value throws.
        /// </summary>
        public static AbstractEpicInventoryOutputEntry FromJToken(JToken token, EpicMathTokenFactory mathTokenFactory)
        {
            string type = token["Type"].ToString();
            if(type == "Item")
                return ItemInventoryOutputEntry.FromJToken(token, mathTokenFactory);
            if(type == "Resource")
                return ResourceInventoryOutputEntry.FromJToken(token, mathTokenFactory);
            throw new System.Exception("Invalid token");
        }
    }
    abstract class AbstractEpicInventoryOutputEntry<T> : AbstractEpicInventoryOutputEntry
        where T : AbstractEpicType
    {
        public T Type { get; set; }
    }

    class ItemInventoryOutputEntry : AbstractEpicInventoryOutputEntry<EpicItemType>
    {
        public override EpicEntryType EntryType => EpicEntryType.Item;

        /// <summary>
        /// Creation is delegated to the EpicServerController singleton, so that controller must
        /// exist whenever this is called.
        /// </summary>
        public override IInventoryElement CreateResultWithQualityAndQuantityModifier(
            byte quality, double quantityModifier
        ) => Server.EpicServerController.Self.CreateNewItem(Type, quality, quality);

        public static ItemInventoryOutputEntry FromJToken(JToken token, EpicMathTokenFactory tokenFactory) => new ItemInventoryOutputEntry
        {
            Type = EpicTypesClasses.TypeByName<EpicItemType>(token["MachineName"].ToString()),
            QualityFormula = EpicMathParser.Parse(token["QualityFormula"].ToString(), tokenFactory),
            QuantityFormula = EpicMathParser.Parse(token["QuantityMultiplierFormula"].ToString(), tokenFactory)
        };
        public override string ToString()
            => Type.Name;
    }
    class ResourceInventoryOutputEntry : AbstractEpicInventoryOutputEntry<EpicResourceType>
    {
        /// <summary>
        /// Base amount read from the JSON "Quantity" field; the modifier passed at creation scales
        /// it.
        /// </summary>
        public int Quantity { get; set; }

        public override EpicEntryType EntryType => EpicEntryType.Resource;

        /// <summary>
        /// The amount is Quantity times the modifier, rounded with Math.Round's default
        /// round-half-to-even. Quantity 5 with modifier 1.5 gives 7.5, which rounds to 8. Modifier
        /// 0.5 gives 2.5, which rounds to 2.
        /// </summary>
        public override IInventoryElement CreateResultWithQualityAndQuantityModifier(
           byte quality, double quantityModifier
        ) => new Entities.EpicResource(Type, quality, (int)Math.Round(Quantity * quantityModifier));

        public static ResourceInventoryOutputEntry FromJToken(JToken token, EpicMathTokenFactory tokenFactory) => new ResourceInventoryOutputEntry
        {
            Type = EpicTypesClasses.TypeByName<EpicResourceType>(token["MachineName"].ToString()),
            QualityFormula = EpicMathParser.Parse(token["QualityFormula"].ToString(), tokenFactory),
            Quantity = token["Quantity"].Value<int>(),
            QuantityFormula = EpicMathParser.Parse(token["QuantityMultiplierFormula"].ToString(), tokenFactory)
        };
        public override string ToString()
            => $"{Quantity} {Type.Name}";
    }
}
