/*
 * An armor part carries armor values per armor area and asks for body adjustment. The kind of
 * instance it creates depends on the part slot.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
    internal class SimpleArmorItem : SimpleItemPart, IArmorItemPart
    {
        public Dictionary<ArmorArea, ArmorStats> ArmorValues { get; private set; }

        public override void ParseJson(JToken token)
        {
            base.ParseJson(token);

            // Keys are area names, and each value is filled by property name. For example,
            // {"Torso": {"Mail": 3}} gives Torso Mail 3, with Padded and Plate at 0.
            ArmorValues = token["ArmorValues"].ToObject<Dictionary<ArmorArea, ArmorStats>>();
        }

        public override bool NeedBodyAdjustment => true;

        /// <summary>
        /// ShirtUnderPad and Shirt each get their own instance type; every other slot gets a
        /// SimplePartInstance.
        /// </summary>
        public override AbstractPartInstance CreateInstance(int styleIndex)
        {
            if(Part==ItemPartEnum.ShirtUnderPad)
                return new BodyPaddedTorsoPartInstance(this, styleIndex);
            else if(Part==ItemPartEnum.Shirt)
                return new BodyUpperClothingPartInstance(this, styleIndex);
            else
                return new SimplePartInstance(this, styleIndex);
        }

        /// <summary>
        /// Produces one line per area using ArmorStats.ToString, e.g. "Torso: 3 Mail".
        /// </summary>
        public override string ToString()
        {
            var armorText = "";
            foreach (var keyVal in ArmorValues)
            {
                armorText += keyVal.Key + ": " + keyVal.Value + "\n";
            }
            return Name + "\n" + "Armor:\n" + armorText;
        }
    }
}
