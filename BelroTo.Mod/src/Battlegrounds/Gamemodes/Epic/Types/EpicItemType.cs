/*
 * Item type whose loader adds an optional item part looked up by machine name; IsWieldable is true
 * only when that part is set.
 */
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types
{
    internal class EpicItemType : AbstractEpicType
    {
        public AbstractItemPart Item { get; set; }

        public int Weight { get; set; }

        public bool IsWieldable
        {
            get { return Item != null; }
        }

        public override void FromToken(JToken token)
        {
            base.FromToken(token);
            var itemMachineName = token["ItemMachineName"].ToString();
            // A blank or whitespace name leaves Item null, so the type is not wieldable.
            if (!string.IsNullOrWhiteSpace(itemMachineName))
                Item = Items.PartByKey(itemMachineName);
        }

        public override string ToString()
        {
            return "I." + Name;
        }

        internal override int GridId()
        {
            return 4;
        }
    }
}
