/*
 * A shield item part that reads MaxHp and Speed from its JSON after the base fields. It uses fixed
 * attachment and physics settings, and renders as four lines of text.
 */
using Newtonsoft.Json.Linq;

namespace BelroTo.Mod
{
    internal class ShieldItem : SimpleItemPart
    {
        public int MaxHp { get; set; }
        public int Speed { get; set; }

        public override void ParseJson(JToken token)
        {
            // The base parse runs first, so Name is filled before ToString uses it.
            base.ParseJson(token);
            MaxHp = token["MaxHp"].Value<int>();
            Speed = token["Speed"].Value<int>();
        }

        public override int AttachmentBone => 13;
        public override bool PhysicsReportingEnabled => false;


        public override string ToString()
        {
            return $"Shield\n{Name}\nSpeed: {Speed}\nHitpoints: {MaxHp}";
        }
    }
}
