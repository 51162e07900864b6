/*
 * Chooses how much of the upper body to show from the body armour layers worn. Nothing spawns when
 * any worn layer has long sleeves, only the lower-arm cutout spawns when every worn layer has
 * short sleeves, and the full upper body spawns when no layer is worn.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using BelroTo.Sdk.Internals;
using BelroTo.Mod.Data.Parts;

namespace BelroTo.Mod
{
    class TorsoBodyPart : AbstractBodyPart
    {
        static readonly Model BodyModel = Assets.Get<Model>("/mod/characters/newmale/guy_rigged/dude_bodyUpper");
        static readonly Model LowerArmsModel = Assets.Get<Model>("/mod/equipment/clothes/shirt/shirt_sleeves/shirt_sleeve_cutout");

        bool JustArms; //Has only Arms
        public override Model GetModel
        {
            get
            {
                return JustArms ? LowerArmsModel : BodyModel;
            }
        }

        public override List<Model> GetModels()
        {
            return new List<Model> { BodyModel };
        }

        public override void Spawn(Agent agent)
        {
            var inventory = agent.Get<HumanAgentData>().Inventory;
            var mail = inventory.GetArmorPart<AbstractItemPart>(ArmorSlot.BodyMail, ItemPartEnum.BodyLength);
            var padded = inventory.GetArmorPart<AbstractItemPart>(ArmorSlot.BodyPadded, ItemPartEnum.PaddedBodyLength);
            var clothing = inventory.GetArmorPart<SimpleArmorItem>(ArmorSlot.BodyClothing, ItemPartEnum.BodyCovering);

            // && binds tighter than ||, so each layer is tested on its own, and a null part counts
            // as not worn.
            if (mail != null && !mail.ShortSleeves || padded != null && !padded.ShortSleeves || clothing != null && !clothing.ShortSleeves)
            {
                return;
            }

            // JustArms is set before base.Spawn runs, so GetModel reflects the armour worn at this
            // spawn.
            if (mail != null || padded != null || clothing != null)
            {
                JustArms = true;
            }
            else
            {
                JustArms = false;
            }

            base.Spawn(agent);
        }

    }
}
