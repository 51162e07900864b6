/*
 * Sets up a raid-server battle-creation dialog in one of two modes: an attack on a map objective,
 * through Open, or an ambush of another clan's army, through OpenForAmbush. Each entry point
 * stores its target, data center and troop count in fields, calls the base Open, then fills the
 * view. The base-class overrides read these fields back. Whether targetArmy is null decides the
 * query string, endpoint and request DTO. Region choice is fixed, and the region-change flag
 * always reads false.
 */
using System;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Systems.BattleScheduler;
using BelroTo.Mod.Systems.StrategicMap;

namespace BelroTo.Mod.Systems.RaidMode
{
    public class RaidCreateAttackController : AbstractBattleCreateController
    {
        /// <summary>
        /// Set only in objective mode and cleared in ambush mode; read by the non-ambush branches.
        /// </summary>
        MapObjectiveDto                 objective;
        /// <summary>
        /// Non-null means ambush mode. Every mode-dependent override below tests this field.
        /// </summary>
        MapArmyDto                      targetArmy;
        int                             dataCenterID;
        /// <summary>
        /// Sent only in the ambush request as AmbusherArmyTroops.
        /// </summary>
        int                             troopCount;
        /// <summary>
        /// Assigned only by OpenForAmbush, so it may hold null or an earlier map in objective mode.
        /// It is read only on ambush branches.
        /// </summary>
        StrategicMapDataModel           model;

        public RaidCreateAttackController(NotificationDelegate onNotification, OnBattleCreatedDelegate onCreated, RaidCreateAttackView v) : base(onNotification, onCreated, v)
        {
        }

        public void Open(string defaultDataCenterName, int defaultDataCenterID, MapObjectiveDto o, int troops)
        {
            // Fields are set before the base Open call so that any override it reaches reads the
            // current target, not one from an earlier opening.
            dataCenterID = defaultDataCenterID;
            objective = o;
            // Clearing this switches every override back to objective mode after an earlier
            // ambush.
            targetArmy = null;
            troopCount = troops;

            Open(defaultDataCenterName);

            (view as RaidCreateAttackView).SetObjective(o);
            (view as RaidCreateAttackView).SetTroops(troops);
        }

        public void OpenForAmbush(string defaultDataCenterName, int defaultDataCenterID, MapArmyDto target, StrategicMapDataModel m, int troops)
        {
            model = m;
            dataCenterID = defaultDataCenterID;
            objective = null;
            targetArmy = target;
            troopCount = troops;

            Open(defaultDataCenterName);

            (view as RaidCreateAttackView).SetAmbushTarget(model.GetClan(targetArmy.InitiatingClanID)?.Name ?? "");
            (view as RaidCreateAttackView).SetTroops(troops);
        }

        protected override int GetDataCenterID()
        {
            return dataCenterID;
        }

        protected override ServerType GetServerType()
        {
            return ServerType.Raid;
        }

        protected override bool RegionChangeInProgress()
        {
            return false;
        }

        protected override void SetRegionChangeInProgress(bool inProgress)
        {

        }

        /// <summary>
        /// Shows only the display name for the given data center. The selected region is reset to
        /// none rather than offering a list.
        /// </summary>
        protected override void SetupRegions(string dataCenterName)
        {
            (view as RaidCreateAttackView).SetRegion(My.MasterServer.GetRegionNameForDisplay(dataCenterName));
            currentRegion = null;
            OnRegionSelected(null);
        }

        protected override string GetTimeSlotsParamString(int dataCenterID)
        {
            // Ambush slots are filtered by the target army and the player's stronghold, for
            // example base +
            // "&source=StrategicMap&blockNonPrimeTime=true&ambushArmy=7&ambushFrom=3". Objective
            // slots must instead start at least 24 hours ahead.
            if (targetArmy != null)
                return base.GetTimeSlotsParamString(dataCenterID) + "&source=StrategicMap&blockNonPrimeTime=true&ambushArmy=" + targetArmy.Id + "&ambushFrom=" + model.GetStronghold().Id;
            else
                return base.GetTimeSlotsParamString(dataCenterID) + "&source=StrategicMap&blockNonPrimeTime=true&minHoursAhead=" + 24;
        }

        protected override string GetRequestSlotEndpoint()
        {
            if (targetArmy != null)
                return "RequestAmbushSlot";

            return "RequestMapSlot";
        }

        protected override BattleSchedulerRequestSlotDto CreateRequestSlotDetails(DateTime time)
        {
            // Both DTOs carry the chosen time in UTC. The ambush location is worked out from that
            // UTC time and the target army.
            if (targetArmy != null)
                return new BattleSchedulerRequestAmbushSlotDto()
                {
                    TimeUTC = time.ToUniversalTime(),
                    AmbusherArmyTroops = troopCount,
                    Location = model.GetAmbushLocation(time.ToUniversalTime(), targetArmy),
                    TargetArmyID = targetArmy.Id,
                    SignUpMessage = (view as RaidCreateAttackView).GetSignUpMessage(),
                    TeamMessage = (view as RaidCreateAttackView).GetTeamMessage()
                };
            else
                return new BattleSchedulerRequestMapSlotDto()
                {
                    TimeUTC = time.ToUniversalTime(),
                    ObjectiveID = objective.Id,
                    SignUpMessage = (view as RaidCreateAttackView).GetSignUpMessage(),
                    TeamMessage = (view as RaidCreateAttackView).GetTeamMessage()
                };
        }
    }
}
