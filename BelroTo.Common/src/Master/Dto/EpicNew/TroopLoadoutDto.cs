/*
 * Troop loadout with equipment blueprint names, a peasant cost, troop type, recruitment place and
 * kingdom. Presets gathers the weapon, the extra slot and seven clothing and armour blueprints
 * into a new list on each read, and drops entries that are null, empty or whitespace.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Master.Dto.EpicNew.History;

namespace BelroTo.Common.Master.Dto.EpicNew
{
    public class TroopLoadoutDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public List<string> Presets
        { 
            get
            {
                // The order is fixed: weapon, extra slot, then clothing through leg armour. With
                // only Weapon and GlovesBlueprint set, the result has two entries, and editing
                // that list leaves the loadout unchanged.
                return new List<string>
                {
                    Weapon,
                    AdditionalSlot1,
                    BodyClothingBlueprint,
                    BodyMailBlueprint,
                    BodyPaddedBlueprint,
                    BodyTopBlueprint,
                    GlovesBlueprint,
                    HeadArmorBlueprint,
                    LegArmorBlueprint
                }.Where(x => !string.IsNullOrWhiteSpace(x)).ToList();
            }
        }
        public string Weapon { get; set; }
        public string AdditionalSlot1 { get; set; }

        public string BodyClothingBlueprint { get; set; }
        public string BodyMailBlueprint { get; set; }
        public string BodyPaddedBlueprint { get; set; }
        public string BodyTopBlueprint { get; set; }
        public string GlovesBlueprint { get; set; }
        public string HeadArmorBlueprint { get; set; }
        public string LegArmorBlueprint { get; set; }

        public float PeasantCost { get; set; }

        public EpicTroopsType TroopsType { get; set; }

        public long RecruitmentPlaceId { get; set; }

        public long KingdomId { get; set; }

        public bool Deleted { get; set; }
    }
}
