/*
 * Supplies the bare legs model for a human agent and spawns it only when no leg armour is
 * equipped.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using BelroTo.Sdk.Internals;
using BelroTo.Mod.Data.Parts;

namespace BelroTo.Mod
{
    class LegsBodyPart : AbstractBodyPart
    {
        static readonly Model Model = Assets.Get<Model>("/mod/characters/newmale/guy_rigged/dude/dude_Legs");

        public override Model GetModel
        {
            get
            {
                return Model;
            }
        }
        public override List<Model> GetModels()
        {
            return new List<Model> { Model };
        }

        public override void Spawn(Agent agent)
        {
            // Any entry in the LegArmor slot, whatever its item, skips spawning entirely, so no
            // legs instance exists while leg armour is worn.
            if (agent.Get<HumanAgentData>().Inventory.Armor.ContainsKey(ArmorSlot.LegArmor))
                return;

            base.Spawn(agent);
        }
    }
}
