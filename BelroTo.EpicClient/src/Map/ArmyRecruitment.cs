/*
 * Finds the troop loadout offered at the selected castle and recruits the selected peasants with
 * it, using the selections held by the shared EpicActions instance.
 */
using System.Linq;
using BelroTo.Common.Master.Dto.EpicNew;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Map
{
    class ArmyRecruitment
    {
        private EpicActions _actions => TheEpic.Self.Actions;

        public TroopLoadoutDto GetAvailableRecruitments()
        {
            // A home castle wins over a regular castle on the same hex; its loadout uses
            // RecruitmentPlaceId 0 instead of the castle id.
            if (_actions.Castles.HomeCastle is var homeCastle and not null)
                return TheEpic.Entities<TroopLoadoutDto>().FirstOrDefault((TroopLoadoutDto x) => x.RecruitmentPlaceId == 0 && x.KingdomId == homeCastle.KingdomId);
            if (_actions.Castles.Castle is var castle and not null)
                return TheEpic.Entities<TroopLoadoutDto>().FirstOrDefault((TroopLoadoutDto x) => x.RecruitmentPlaceId == castle.Id && x.KingdomId == castle.KingdomId);
            return null;
        }

        /// <summary>
        /// With execute false it only checks that a loadout and at least one selected peasant
        /// exist.
        /// </summary>
        public bool RecruitTroop(bool execute, object troopLoadout)
        {
            if (troopLoadout == null)
                return false;

            var units = _actions.UnitSelection.SelectedUnits.OfType<PeasantDto>().ToList();
            if (!units.Any())
                return false;

            if (execute)
                TheEpic.Self.Data.RecruitUnits(units, troopLoadout as TroopLoadoutDto);

            return true;
        }
    }
}
