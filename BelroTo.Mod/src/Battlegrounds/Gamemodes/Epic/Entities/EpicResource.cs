/*
 * EpicResource is one stack in an inventory: a resource type, a quality byte and a quantity. It
 * can be built directly or from a JSON token. Two matching rules are kept apart. IsSame needs
 * equal type and quality. CanBeUsedAs needs only the same type and enough quantity.
 */
using System;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities
{
    internal class EpicResource : IInventoryElement
    {
        public EpicResource()
        {            
        }

        public EpicResource(EpicResourceType type, byte quality, int quantity)
        {
            Type = type;
            Quality = quality;
            Quantity = quantity;
        }

        public EpicResourceType Type { get; set; }
        public byte Quality { get; set; }
        public int Quantity { get; set; }
        
        /// <summary>
        /// For quantity 5 and quality 70 this gives "5 " + type name + ",  70/100".
        /// </summary>
        public string Description() => Quantity + " " + Type.Name + ",  " + Quality + "/100";
        public string Name() => Type.Name;
        public override string ToString() => Description();
        public byte GetQuality => Quality;
        public bool IsSame(IInventoryElement element) => element is EpicResource epicResource && epicResource.SameTypeAndQuality(this);
        /// <summary>
        /// Quality is ignored here. A stack of 10 at quality 40 can stand in for a request of 8 at
        /// quality 90, but not for a request of 12.
        /// </summary>
        public bool CanBeUsedAs(IInventoryElement element) => element is EpicResource epicResource && SameType(epicResource) && Quantity >= epicResource.Quantity;
        
        /// <summary>
        /// The type is resolved from the token's "MachineName" through EpicTypesClasses.TypeByName.
        /// The token must also carry "Quality" and "Quantity".
        /// </summary>
        public static EpicResource FromJToken(JToken token) => new EpicResource
        {
            Type = EpicTypesClasses.TypeByName<EpicResourceType>(token["MachineName"].ToString()),
            Quality = token["Quality"].Value<byte>(),
            Quantity = token["Quantity"].Value<int>()
        };
        /// <summary>
        /// Types are compared with ==, so both stacks must hold the same type instance or an ==
        /// overload must match them.
        /// </summary>
        public bool SameTypeAndQuality(EpicResource epicResource) => Type == epicResource.Type && Quality == epicResource.Quality;
        public bool SameType(EpicResource epicResource) => Type == epicResource.Type;
        public string ShortDescription() => Quantity + " " + Type.Name + "(+" + Quality + ")";
    }
}
