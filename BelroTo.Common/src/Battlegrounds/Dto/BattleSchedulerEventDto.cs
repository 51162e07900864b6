/*
 * Describes one scheduled battle event as seen by the querying player: timing, origin, server,
 * team limits and approval rules, plus that player's own sign-up and team status.
 * IsPotentiallyLateJoinableEvent reads only these fields and the current UTC clock to decide
 * whether the player might still join after the event has started.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class BattleSchedulerEventDto
    {
        public Int64 Id { get; set; }
        public DateTime WhenUtc { get; set; }
        public DateTime EndUtc { get; set; }
        public String InitiatingPlayerName { get; set; }
        public String InitiatingClanName { get; set; }
        public String DataCenterName { get; set; }
        public ServerType ServerType { get; set; }
        public Int32 SignedUpPlayerCount { get; set; }
        public ScheduledBattleSource Source { get; set; }
        public ScheduledEventPlayerStatus QueryingPlayerStatus { get; set; }
        public ScheduledEventPlayerTeamStatus QueryingPlayerTeam1Status { get; set; }
        public ScheduledEventPlayerTeamStatus QueryingPlayerTeam2Status { get; set; }
        public String EventName { get; set; }
        public Int32 MaxPlayers { get; set; }
        public Int32 LootLevel { get; set; }
        public Int32 AttackerTroopsMax { get; set; }
        public Int32 DefenderTroopsMax { get; set; }
        public Int32 AttackPlayerCountApprovedOnly { get; set; }
        public Int32 DefendPlayerCountApprovedOnly { get; set; }
        public Int32 AttackPlayerCount { get; set; }
        public Int32 DefendPlayerCount { get; set; }
        public Boolean IsPredeterminedTeams { get; set; }
        public Boolean AttackRequiresApproval { get; set; }
        public Boolean DefendRequiresApproval { get; set; }
        public Boolean LateDefendJoinAllowed { get; set; }
        public Boolean HasAttackMessage { get; set; }
        public Boolean HasDefendMessage { get; set; }
        public Boolean IsAmbush { get; set; }

        public Boolean IsPotentiallyLateJoinableEvent()
        {
            // Any one of these rules the event out: the player is already Approved, defending
            // needs approval, QueryingPlayerTeam2Status is CannotOpposeClan, or Source is anything
            // other than StrategicMap.
            if ( QueryingPlayerStatus == ScheduledEventPlayerStatus.Approved
              || DefendRequiresApproval
              || QueryingPlayerTeam2Status == ScheduledEventPlayerTeamStatus.CannotOpposeClan
              || Source != ScheduledBattleSource.StrategicMap
            )
                return false;

            // Once past those checks, LateDefendJoinAllowed alone is enough, with no time limit.
            if ( LateDefendJoinAllowed )
                return true;

            // Otherwise the window runs from WhenUtc up to but not including WhenUtc plus
            // MaxLateJoinSeconds: if that limit were 300, a check 299 seconds after WhenUtc gives
            // true, one at 300 seconds gives false, and any time before WhenUtc gives false.
            // UtcNow is read twice, so the two comparisons may see slightly different instants.
            return ( (DateTime.UtcNow >= WhenUtc) && (DateTime.UtcNow < WhenUtc.AddSeconds(BattlegroundsConstants.Server.MaxLateJoinSeconds)) );
        }
    }
}
