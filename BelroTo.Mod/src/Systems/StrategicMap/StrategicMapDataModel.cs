/*
 * Keeps a client-side model of a raid strategic map by polling a master-server endpoint and
 * turning differences between consecutive responses into callbacks. Start sends the first request
 * and hooks Update into each battle frame. Update polls again 60 seconds after the last successful
 * response. HandleRaidStatusResponse replaces the stored status, indexes objectives by id and hex
 * position, then compares attack and army ids against the previous snapshot. The Create*,
 * DisbandArmy and regiment methods edit that same status object in place, so a player's action
 * shows before the next poll replaces it; they and most getters dereference status and need a
 * successful first response.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common;
using Newtonsoft.Json;
using BelroTo.Mod.Utils;
using ArmyOrderDto = BelroTo.Common.Battlegrounds.Dto.ArmyOrderDto;

namespace BelroTo.Mod.Systems.StrategicMap
{
    public class StrategicMapDataModel
    {
        private MapObjectiveDto stronghold;
        /// <summary>
        /// Hex position to objective, filled only from responses and never cleared; a stronghold
        /// owns seven keys, its centre plus its six neighbours, while other objectives own one.
        /// </summary>
        private Dictionary<Tuple<int,int>, MapObjectiveDto> objectivesByPos = new Dictionary<Tuple<int, int>, MapObjectiveDto>();
        /// <summary>
        /// Entries accumulate across polls and are overwritten by id, so objectives from earlier
        /// responses stay reachable even when a later response omits them.
        /// </summary>
        private Dictionary<long, MapObjectiveDto> objectivesById = new Dictionary<long, MapObjectiveDto>();

        private RaidStatusDto status;

        /// <summary>
        /// Set while a request is in flight so Update never starts a second one; cleared when the
        /// response arrives, whether it succeeded or failed.
        /// </summary>
        private bool statusInProgress = false;
        private const double statusRefreshTime = 60f;
        /// <summary>
        /// World.Time of the last successful response; a failed response leaves it unchanged, so
        /// Update retries on the next frame because the 60-second window has already passed.
        /// </summary>
        private double lastStatusResponseTime = 0.0;
        /// <summary>
        /// Highest objective id seen so far, sent with every later poll; the first request from
        /// Start always sends -1.
        /// </summary>
        private long maxKnownObjective = -1;

        public Action<MapObjectiveDto> OnObjectiveSpawned;
        public Action<MapObjectiveDto> OnObjectiveStatusUpdated;
        public Action OnStatusUpdateBegin;
        public Action<RaidStatusDto> OnStatusUpdated;
        public Action<MapObjectiveDto, bool> OnAttackScheduled;
        public Action<MapObjectiveDto, MapArmyDto, bool> OnMarchStarted;
        public Action<MapObjectiveDto, MapObjectiveDto, MapArmyDto, bool> OnEnlistingStarted;
        public Action<MapObjectiveDto, MapArmyDto, bool> OnArmyArrived;
        public Action<MapArmyDto, bool> OnAmbush;
        // Called when a client initiates an attack, with the id of the attacked objective.
        public Action<long> OnAttackCreated;
        public Action<MapArmyDto> OnArmyCreated;
        public Action OnClanStrongholdFound;

        // Used to check location of map objectives to place ambushes
        public Func<Tuple<int, int>, bool> CheckForDecor;

        private int dataCenterID = 1;
        public StrategicMapDataModel(int dataCenter)
        {
            this.dataCenterID = dataCenter;
        }

        public void Start()
        {
            statusInProgress = true;
            // Update is registered only after the first request is sent, so its statusInProgress
            // check keeps it from issuing a second request before this one returns.
            My.MasterServer.Get("api/Battlegrounds/Map/GetRaidModeStatus?dataCenterID=" + dataCenterID + "&maxKnownObjective=-1&gameVersion=" + Game.ReleaseVersion, HandleRaidStatusResponse);
            BattleEvent.BattleFrameStarted(Update);
        }

        private void HandleRaidStatusResponse(MasterServer.ResponseToHttpTask r)
        {
            statusInProgress = false;
            if(r.Response.IsSuccessStatusCode)
            {
                lastStatusResponseTime = World.Time;
                string content = r.Response.Content.ReadAsStringAsync().Result;


                // True only for the first successful response, and passed to every event callback
                // so handlers can tell items that already existed at startup from ones that
                // appeared between polls.
                bool initialStatusUpdate = status == null;
                HashSet<long> oldAttackEvents = new HashSet<long>();
                HashSet<int> oldMarchingArmies = new HashSet<int>();
                HashSet<int> oldEnlistingArmies = new HashSet<int>();
                HashSet<int> oldArrivedArmies = new HashSet<int>();
                HashSet<int> oldAmbushArmies = new HashSet<int>();
                // Snapshots the ids from the previous status before it is replaced; an event fires
                // only for ids missing here. For example, army 7 marching in both polls raises
                // nothing, while army 8 marching only in the new poll raises OnMarchStarted.
                if (status != null)
                {
                    oldAttackEvents.UnionWith(status.Statuses.Where(s => s.AttackEvent > 0).Select(s => s.AttackEvent));
                    oldMarchingArmies.UnionWith(status.Armies.Where(a => a.Order.Type == ArmyOrderState.MARCH).Select(a => a.Id));
                    oldEnlistingArmies.UnionWith(status.Armies.Where(a => a.Order.Type == ArmyOrderState.ENLIST && a.InitiatingClanID == status.ClanID).Select(a => a.Id));
                    oldArrivedArmies.UnionWith(status.Armies.Where(a => a.Order.Type == ArmyOrderState.SIEGE).Select(a => a.Id));
                    // This predicate must stay identical to the one used when raising OnAmbush
                    // below, or every ambusher would be reported again on each poll.
                    oldAmbushArmies.UnionWith(status.Armies.Where(a => (a.Order.Type == ArmyOrderState.MARCH || a.Order.Type == ArmyOrderState.ENLIST) && (a.Order.TargetLocation.ObjectiveID <= 0 && a.InitiatingClanID != status.ClanID)).Select(a => a.Id));
                }

                // Object reference handling lets an object written once in the payload and
                // referenced elsewhere deserialize as one shared instance.
                status = JsonConvert.DeserializeObject<RaidStatusDto>(content, new JsonSerializerSettings { PreserveReferencesHandling = PreserveReferencesHandling.Objects });
                // When the client is out of date, status is still replaced and the begin and
                // updated callbacks still fire, but no objectives are indexed and no per-item
                // events are raised.
                if (!status.OutOfDateClient)
                {
                    foreach (var objective in status.Objectives)
                    {
                        if (objective.Id > maxKnownObjective)
                        {
                            maxKnownObjective = objective.Id;
                        }
                        OnObjectiveSpawned?.Invoke(objective);
                        objectivesByPos[new Tuple<int, int>(objective.LocationX, objective.LocationY)] = objective;
                        // Mapping the ring of six neighbouring cells lets GetObjectiveAt return
                        // the stronghold for a click anywhere on its seven-cell footprint.
                        if (objective.Type == MapObjectiveType.STRONGHOLD)
                        {
                            // Match to clicks on strongholds
                            for (int i = 0; i < 6; ++i)
                            {
                                int x = objective.LocationX;
                                int y = objective.LocationY;
                                StrategicMapHexGrid.AddHexOffset(ref x, ref y, i);
                                objectivesByPos[new Tuple<int, int>(x, y)] = objective;
                            }
                        }
                        objectivesById[objective.Id] = objective;
                    }

                    // Captured before the lookup below so a change of stronghold can be detected;
                    // a stronghold that disappears resets the field to null without raising any
                    // callback.
                    long? oldClanStronghold = (this.stronghold == null) ? (long?)null : this.stronghold.Id;

                    if (status.ClanStrongholdID > 0 && objectivesById.ContainsKey(status.ClanStrongholdID))
                    {
                        stronghold = objectivesById[status.ClanStrongholdID];
                    }
                    else
                    {
                        stronghold = null;
                    }

                    // Let user know about new stronghold
                    if (stronghold != null && stronghold.Id != oldClanStronghold)
                    {
                        OnClanStrongholdFound?.Invoke();
                    }
                }

                OnStatusUpdateBegin?.Invoke();
                if(!status.OutOfDateClient)
                {
                    foreach (var objectiveStatus in status.Statuses)
                    {
                        // Each status must name an objective already received in this or an
                        // earlier response, because the indexer throws for an unknown id.
                        MapObjectiveDto objective = objectivesById[objectiveStatus.Id];
                        objective.Status = objectiveStatus;
                        OnObjectiveStatusUpdated?.Invoke(objective);
                        if (objective.Status.AttackEvent > 0 && !oldAttackEvents.Contains(objective.Status.AttackEvent))
                        {
                            OnAttackScheduled?.Invoke(objective, initialStatusUpdate);
                        }
                    }

                    foreach (var army in status.Armies)
                    {
                        // An army marching or enlisting with no target objective (id 0 or below)
                        // that belongs to another clan is treated as an ambusher; CreateAmbushArmy
                        // builds armies of exactly this shape with objective id -1.
                        if ((army.Order.Type == ArmyOrderState.MARCH || army.Order.Type == ArmyOrderState.ENLIST) && (army.Order.TargetLocation.ObjectiveID <= 0 && army.InitiatingClanID != status.ClanID) && !oldAmbushArmies.Contains(army.Id))
                        {
                            OnAmbush?.Invoke(army, initialStatusUpdate);
                        }
                        if (army.Order.Type == ArmyOrderState.MARCH && !oldMarchingArmies.Contains(army.Id))
                        {
                            // GetObjective returns null for an unknown target id, so handlers must
                            // accept a null objective.
                            OnMarchStarted?.Invoke(GetObjective(army.Order.TargetLocation.ObjectiveID), army, initialStatusUpdate);
                        }
                        // Enlisting is reported only for armies started by this client's clan,
                        // while marches and arrivals are reported for every clan.
                        if (army.Order.Type == ArmyOrderState.ENLIST && army.InitiatingClanID == status.ClanID && !oldEnlistingArmies.Contains(army.Id))
                        {
                            OnEnlistingStarted?.Invoke(GetObjective(army.Order.StartLocation.ObjectiveID), GetObjective(army.Order.TargetLocation.ObjectiveID), army, initialStatusUpdate);
                        }

                        // An army entering SIEGE counts as having arrived at its target.
                        if (army.Order.Type == ArmyOrderState.SIEGE && !oldArrivedArmies.Contains(army.Id))
                        {
                            OnArmyArrived?.Invoke(GetObjective(army.Order.TargetLocation.ObjectiveID), army, initialStatusUpdate);
                        }

                    }
                }

                OnStatusUpdated?.Invoke(status);
            }
        }

        public void Update(float time)
        {
            // Polls at most once per 60 seconds of World.Time measured from the last successful
            // response, and only when no request is outstanding.
            if(!statusInProgress && World.Time > this.lastStatusResponseTime + statusRefreshTime)
            {
                statusInProgress = true;
                My.MasterServer.Get("api/Battlegrounds/Map/GetRaidModeStatus?dataCenterID=" + dataCenterID + "&maxKnownObjective=" + maxKnownObjective + "&gameVersion=" + Game.ReleaseVersion, HandleRaidStatusResponse);
            }
        }

        // Triggers a refresh to be called the next update
        public void RequestRefresh()
        {
            // Moves the last response time 61 seconds into the past, so the Update condition holds
            // on the next frame; if a request is already in flight, that request's response resets
            // the timer instead.
            this.lastStatusResponseTime = World.Time - statusRefreshTime - 1;
        }

        // Make sure all objectives are up to date.
        public void UpdateAllObjectiveStatuses()
        {
            if (OnObjectiveStatusUpdated != null)
            {
                // Replays the status callback for every objective known so far, including ones
                // omitted from the latest response, without touching the network.
                foreach (var objective in objectivesById.Values)
                {
                    OnObjectiveStatusUpdated(objective);
                }
            }
        }

        public MapObjectiveDto GetStronghold()
        {
            return stronghold;
        }

        public IEnumerable<MapObjectiveDto> GetStrongholds()
        {
            return objectivesById.Values.Where(o => o.Type == MapObjectiveType.STRONGHOLD);
        }

        public MapObjectiveDto GetObjectiveAt(Tuple<int,int> location)
        {
            MapObjectiveDto objective = null;
            objectivesByPos.TryGetValue(location, out objective);
            return objective;
        }

        public IEnumerable<MapObjectiveDto> GetAllObjectives()
        {
            return objectivesById.Values;
        }

        /// <summary>
        /// Optimistically records an attack the client has just started; the armyID must exist in
        /// status.Armies, since the army found there is dereferenced without a check.
        /// </summary>
        public void CreateAttack(MapObjectiveDto objective, long eventID, int armyID, DateTime timeUTC)
        {
            objective.Status.CanInitiateAttack = StringID.UI_12225; // Cannot Attack - Already Under Attack
            objective.Status.AttackEvent = eventID;

            var myArmy = status.Armies.FirstOrDefault(a => a.Id == armyID);
            myArmy.EventID = eventID;
            myArmy.Order.Type = ArmyOrderState.ENGAGED;
            myArmy.Order.Progress = 0.0f;
            myArmy.Order.EndTime = timeUTC;
            myArmy.PlayerCanSchedule = false;

            // The same UI_12226 to UI_12227 rewrite runs in CreateArmy and CreateOrModifyRegiment,
            // so all three local edits leave attack permissions in the same state until a poll
            // supplies new statuses.
            foreach(var o in objectivesById.Values)
            {
                if(o.Status.CanInitiateAttack == StringID.UI_12226)
                {
                    o.Status.CanInitiateAttack = StringID.UI_12227;
                }
            }

            OnAttackCreated?.Invoke(objective.Id);
        }

        public void DisbandArmy(int armyID)
        {
            // Only the army entry is removed; the committed and available troop totals are left as
            // they are, and OnStatusUpdated lets listeners redraw from the edited status.
            status.Armies.RemoveAll(a => a.Id == armyID);
            OnStatusUpdated?.Invoke(status);

        }

        public MapArmyDto CreateArmy(long objectiveID, int armyID, int regimentID, int troops, bool invokeCallback = true)
        {
            // An existing id is returned unchanged: troop counts, totals and the callback are all
            // skipped.
            var existingArmy = status.Armies.FirstOrDefault(a => a.Id == armyID);
            if(existingArmy != null)
            {
                return existingArmy;
            }

            // The new army enlists from the clan stronghold, so GetStronghold must be non-null
            // here. A target id with no known objective, such as the -1 passed by
            // CreateAmbushArmy, falls back to coordinates 0,0.
            status.Armies.Add(new MapArmyDto
            {
                Id = armyID,
                InitiatingClanID = status.ClanID,
                PlayerHasRegiment = true,
                TroopTotal = troops,
                FiefDefenders = false,
                PlayerCanAmbush = new StringDto { Id = StringID.NONE },
                OurClanRegiments = new List<RegimentDto>
                {
                    new RegimentDto
                    {
                        ArmyID = armyID,
                        Troops = troops,
                        PlayerId = status.PlayerID,
                        PlayerName = My.Barracks?.Characters?.General.Name ?? "You"
                    }
                },
                Order = new ArmyOrderDto
                {
                    Progress = 0.0f,
                    StartLocation = new ArmyLocationDto
                    {
                        ObjectiveID = GetStronghold().Id,
                        X = GetStronghold().LocationX,
                        Y = GetStronghold().LocationY
                    },
                    TargetLocation = new ArmyLocationDto
                    {
                        ObjectiveID = objectiveID,
                        X = GetObjective(objectiveID)?.LocationX ?? 0,
                        Y = GetObjective(objectiveID)?.LocationY ?? 0
                    },
                    StartTime = DateTime.UtcNow,
                    EndTime = DateTime.UtcNow.AddHours(24),
                    Type = ArmyOrderState.ENLIST
                }
            });
            // Moves the troops between the player's pools; for example, 50 troops raise committed
            // by 50 and lower available by 50.
            status.PlayerCommittedTroops += troops;
            status.PlayerAvailableTroops -= troops;

            foreach (var o in objectivesById.Values)
            {
                if (o.Status.CanInitiateAttack == StringID.UI_12226)
                {
                    o.Status.CanInitiateAttack = StringID.UI_12227;
                }
            }

            if(invokeCallback)
            {
                // The army was appended above, so Last is the one just created.
                OnArmyCreated?.Invoke(status.Armies.Last());
            }

            return status.Armies.Last();
        }

        public MapArmyDto CreateAmbushArmy(int armyID, int regimentID, int troops, int targetArmy, DateTime ambushTime, long eventID)
        {

            // The callback is suppressed here so that it fires only after the ambush fields below
            // have been filled in.
            MapArmyDto ambusher = CreateArmy(-1, armyID, regimentID, troops, invokeCallback:false);
            if(ambusher != null)
            {
                ambusher.Order.OpposingArmyID = targetArmy;
                ambusher.Order.EndTime = ambushTime;
                ambusher.EventID = eventID;

                MapArmyDto victim = GetArmy(targetArmy);
                // An army that is already ambushed keeps its first ambush; the ambusher is still
                // created but keeps the 0,0 target coordinates from CreateArmy.
                if(victim != null && victim.Order.Type != ArmyOrderState.AMBUSHED)
                {
                    ArmyLocationDto ambushLocation = GetAmbushLocation(ambushTime, victim);
                    
                    // Modify "victim" raid state to reflect ambush.
                    victim.PlayerCanAmbush = new StringDto { Id = StringID.UI_12232 /* You Cannot Ambush an Ambushing Army */ };
                    victim.Order.Type = ArmyOrderState.AMBUSHED;
                    victim.Order.EndTime = ambushTime;
                    victim.Order.TargetLocation = ambushLocation;
                    // Progress is the elapsed share of the shortened route, from its start to the
                    // ambush time; for example, a start at 0h, an ambush at 4h and now at 3h give
                    // 0.75, clamped to 0..1.
                    victim.Order.Progress = Mathf.Clamp((float) ((DateTime.UtcNow - victim.Order.StartTime).TotalHours / (victim.Order.EndTime - victim.Order.StartTime).TotalHours), 0.0f, 1.0f);
                    victim.EventID = eventID;

                    // Both armies point at the same location object, so they meet at a single hex.
                    ambusher.Order.TargetLocation = ambushLocation;

                }

                OnArmyCreated?.Invoke(status.Armies.Last());
            }

            return ambusher;
        }

        public void CreateOrModifyRegiment(int armyID, int playerID, int troops)
        {
            // An unknown army id is ignored silently, with no troop or permission changes.
            var army = status.Armies.FirstOrDefault(a => a.Id == armyID);
            if(army == null)
            {
                return;
            }

            if(army.OurClanRegiments == null)
            {
                army.OurClanRegiments = new List<RegimentDto>();
            }

            var regiment = army.OurClanRegiments.FirstOrDefault(r => r.PlayerId == playerID);
            int troopsDelta = 0;
            if(regiment == null)
            {
                regiment = new RegimentDto
                {
                    ArmyID = armyID,
                    Troops = troops,
                    PlayerId = status.PlayerID,
                    PlayerName = My.Barracks?.Characters?.General.Name ?? "You"
                };
                army.OurClanRegiments.Add(regiment);
                army.PlayerHasRegiment = true;
                troopsDelta = troops;
            }
            else
            {
                // Only the difference is applied to the totals; for example, changing a regiment
                // from 30 to 50 troops adds 20 to TroopTotal and committed and takes 20 from
                // available, while lowering it to 10 returns 20.
                troopsDelta = troops - regiment.Troops;
            }

            army.TroopTotal += troopsDelta;
            regiment.Troops = troops;

            status.PlayerCommittedTroops += troopsDelta;
            status.PlayerAvailableTroops -= troopsDelta;

            foreach (var o in objectivesById.Values)
            {
                if (o.Status.CanInitiateAttack == StringID.UI_12226)
                {
                    o.Status.CanInitiateAttack = StringID.UI_12227;
                }
            }
        }

        public MapObjectiveDto GetObjective(long id)
        {
            MapObjectiveDto objective = null;
            objectivesById.TryGetValue(id, out objective);
            return objective;
        }

        public MapArmyDto GetArmy(int id)
        {
            return status.Armies.FirstOrDefault(a => a.Id == id);
        }

        public RaidStatusDto GetStatus()
        {
            return status;
        }

        public int GetNumArmiesSharedWith()
        {
            // Counts armies where the player holds a regiment but either the first listed regiment
            // belongs to another player or the army is a fief defence, leaving out armies the
            // player alone leads.
            return status.Armies.Count(a => a.PlayerHasRegiment && a.OurClanRegiments != null && a.OurClanRegiments.Count > 0 && (a.OurClanRegiments[0].PlayerId != status.PlayerID || a.FiefDefenders) && a.OurClanRegiments.Any(r => r.PlayerId == status.PlayerID));
        }

        public void GetClanFiefStats(ClanMapStatusDto clan, out int fiefCount, out int fiefOutput)
        {
            fiefCount = 0;
            fiefOutput = 0;
            if(clan == null)
            {
                return;
            }

            foreach (var objective in objectivesById.Values)
            {
                // The clan's own stronghold is excluded; for example, a stronghold plus two fiefs
                // producing 10 and 15 troops per day yield a count of 2 and an output of 25. The
                // clan comparison uses ==, so it depends on OccupyingClan and the passed clan
                // being the same instance.
                if(objective.Status.OccupyingClan == clan && objective.Id != clan.StrongholdID)
                {
                    ++fiefCount;
                    fiefOutput += objective.TroopsGeneratedPerDay;
                }
            }
        }

        public ClanMapStatusDto GetClan(int id)
        {
            return status.Clans.FirstOrDefault(c => c.Id == id);
        }

        public int GetDataCenterID()
        {
            return dataCenterID;
        }

        public ArmyLocationDto GetAmbushLocation(DateTime timeUTC, MapArmyDto targetArmy)
        {
            // Linear interpolation along the army's route
            float time = (float) ((timeUTC - targetArmy.Order.StartTime).TotalHours / (targetArmy.Order.EndTime - targetArmy.Order.StartTime).TotalHours);
            Vector3 start = StrategicMapHexGrid.ToCubeCoords(targetArmy.Order.StartLocation.X, targetArmy.Order.StartLocation.Y);
            Vector3 end = StrategicMapHexGrid.ToCubeCoords(targetArmy.Order.TargetLocation.X, targetArmy.Order.TargetLocation.Y);
            // The interpolation runs in cube coordinates, where a hex line is straight, before
            // converting back to offset coordinates.
            Vector3 loc = start * (1f - time) + end * (time);
            Vector2Int ambushLocation = StrategicMapHexGrid.ToOffsetCoords(loc);

            // Do not let ambush happen on a fief, shift position towards the origin until an empty space is found/
            if(GetObjectiveAt(new Tuple<int, int>(ambushLocation.X, ambushLocation.Y)) != null)
            {
                // Dividing by the largest absolute component turns the route vector into a single
                // step of size one back toward the start; for example, (-4,2,2) becomes
                // (-1,0.5,0.5). The shift is applied once, and the result is not checked again.
                Vector3 direction = start - end;
                direction /= Math.Max(Math.Max(Math.Abs(direction.X), Math.Abs(direction.Y)), Math.Abs(direction.Z));
                loc += direction;
                ambushLocation = StrategicMapHexGrid.ToOffsetCoords(loc);
            }

            // ObjectiveID -1 marks a location that is not an objective. CheckForDecor must be
            // assigned before this is called, and its answer selects a decor or battleground
            // location type.
            return new ArmyLocationDto
            {
                ObjectiveID = -1,
                Type = CheckForDecor(new Tuple<int, int>(ambushLocation.X, ambushLocation.Y)) ? MapLocationType.MAPDECOR : MapLocationType.BATTLEGROUND,
                X = ambushLocation.X,
                Y = ambushLocation.Y
            };
        }
    }
}
