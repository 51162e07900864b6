using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.Systems.StrategicMap
{
    /// <summary>
    /// Drives terrain fog from the status: strongholds get a large reveal and attacked fiefs a
    /// small one. Own fiefs can reveal further strongholds through a cone.
    /// </summary>
    public class StrategicMapFogOfWar
    {
        StrategicMapTerrain terrain;
        StrategicMapHexGrid hexGrid;
        StrategicMapDataModel model;

        const float strongholdFogRadius = 56;
        const float fiefFogRadius = 10;

        public Action OnFogChanged;

        HashSet<MapObjectiveDto> previousReveals = new HashSet<MapObjectiveDto>();
        HashSet<MapObjectiveDto> revealedStrongholds = new HashSet<MapObjectiveDto>();
        HashSet<MapObjectiveDto> fiefsToFog = new HashSet<MapObjectiveDto>();
        HashSet<MapObjectiveDto> fiefsToReveal = new HashSet<MapObjectiveDto>();

        /// <summary>
        /// The cone half-angle is compared against the angle from the facing. Cone length and fog
        /// radii are in world units from HexCoordsToWorldPos.
        /// </summary>
        const float fiefRevealConeAngle = 1.2566371f; // 72 degrees
        const float fiefRevealConeLength = 117.1875f;

        public StrategicMapFogOfWar(StrategicMapHexGrid hg, StrategicMapDataModel m, StrategicMapTerrain t)
        {
            model = m;
            hexGrid = hg;
            terrain = t;

            model.OnStatusUpdateBegin += OnStatusUpdateBegin;
            model.OnStatusUpdated += OnStatusUpdated;
            model.OnObjectiveStatusUpdated += OnObjectiveStatusUpdated;
            terrain.OnRegenerateTerrainPreCommit += OnRegenerateTerrainPreCommit;
        }

        /// <summary>
        /// The start of a status update swaps the sets. OnObjectiveStatusUpdated refills the new
        /// one, and OnStatusUpdated diffs it against previousReveals.
        /// </summary>
        void OnStatusUpdateBegin()
        {
            // copy these out incase the status update fails validation
            previousReveals = revealedStrongholds;

            // keep track of client-side current and revealed strongholds
            revealedStrongholds = new HashSet<MapObjectiveDto>();
        }

        void OnObjectiveStatusUpdated(MapObjectiveDto o)
        {
            if (o.Type == MapObjectiveType.STRONGHOLD && o == model.GetStronghold())
            {
                // always include the current stronghold in revealed strongholds, even if there's no attack event
                revealedStrongholds.Add(o);
            }
            else if (o.Type == MapObjectiveType.FIEF && o.Status.OccupyingClan != null && o.Status.OccupyingClan.Id == model.GetStatus().ClanID)
            {
                // we own the fief, that satisifies a cone revealing condition
                var coneCenter = hexGrid.HexCoordsToWorldPos(o.LocationX, o.LocationY, false);
                // -1 means the fief has no parent stronghold, so there is no cone direction to
                // use.
                if (o.StrongholdID != -1)
                {
                    // trigger revealed status for all strongholds within this cone
                    var stronghold = model.GetObjective(o.StrongholdID);
                    var strongholdPos = hexGrid.HexCoordsToWorldPos(stronghold.LocationX, stronghold.LocationY, false);
                    // The cone points away from the fief's own stronghold, on the XY plane only.
                    // TryNormalize guards against a fief sitting on its stronghold.
                    var coneFacing = coneCenter - strongholdPos;
                    coneFacing.Z = 0;
                    coneFacing = coneFacing.TryNormalize(out _);
                    var coneAngleCos = Mathf.Cos(fiefRevealConeAngle);

                    foreach (var otherStronghold in model.GetStrongholds())
                    {
                        if (!revealedStrongholds.Contains(otherStronghold))
                        {
                            var otherStrongholdPos = hexGrid.HexCoordsToWorldPos(otherStronghold.LocationX, otherStronghold.LocationY, false);
                            var toOtherStrongholdFromStart = otherStrongholdPos - coneCenter;
                            var normDot = coneFacing.Dot(toOtherStrongholdFromStart);
                            // float reveal conditions:
                            // * normDot > 0: stronghold is infront of fief (within cone range)
                            // * normDot > cos(angle) * otherRadius:  stronghold is within cone area (this requires normalized vectors)
                            // * otherRadius < length: stronghold is within cone range (not behind ::conefacing)
                            if (normDot > 0 && normDot < fiefRevealConeLength && normDot > coneAngleCos * toOtherStrongholdFromStart.Length() && toOtherStrongholdFromStart.Length() < fiefRevealConeLength)
                            {
                                revealedStrongholds.Add(otherStronghold);
                            }
                        }
                    }
                }
            }
        }

        void OnStatusUpdated(RaidStatusDto status)
        {
            var oldFiefsToFog = this.fiefsToFog;
            var oldFiefsToReveal = this.fiefsToReveal;

            // new set of fog or reveals for fiefs
            fiefsToFog = new HashSet<MapObjectiveDto>();
            fiefsToReveal = new HashSet<MapObjectiveDto>();

            // examine changes to fog for each fief
            foreach (var o in model.GetAllObjectives())
            {
                // Objectives under a revealed stronghold are already visible, so they need no fief
                // fog handling.
                if (IsRevealed(o))
                {
                    // only strongholds can be revealed (or they're already revealed)
                    continue;
                }

                if (o.Type == MapObjectiveType.FIEF || o.Status.AttackEvent > 0)
                {
                    // situation 1: attack moves out of range of the current fief
                    // situation 2: attack moves into range of current fief
                    if (o.Type == MapObjectiveType.FIEF && o.Status.AttackEvent <= 0 && IsInRevealRadius(hexGrid.HexCoordsToWorldPos(o.LocationX, o.LocationY, false), 5))
                    {
                        fiefsToFog.Add(o);
                    }
                    else if (o.Status.AttackEvent > 0)
                    {
                        fiefsToReveal.Add(o);
                    }
                }
            }

            // if visibility has changed, update the reveals
            if (!revealedStrongholds.SetEquals(previousReveals)
                || !fiefsToFog.SetEquals(oldFiefsToFog)
                || !fiefsToReveal.SetEquals(oldFiefsToReveal))
            {
                // removing old reveals is faster than resetting the whole thing if only a few things changed
                foreach (var o in previousReveals)
                {
                    terrain.RemoveFogReveal(new Vector4(
                        hexGrid.HexCoordsToWorldPos(o.LocationX, o.LocationY, false), strongholdFogRadius), false);
                }
                foreach (var o in oldFiefsToReveal)
                {
                    terrain.RemoveFogReveal(new Vector4(
                        hexGrid.HexCoordsToWorldPos(o.LocationX, o.LocationY, false), fiefFogRadius), false);
                }

                foreach (var o in revealedStrongholds)
                {
                    terrain.AddFogReveal(new Vector4(
                        hexGrid.HexCoordsToWorldPos(o.LocationX, o.LocationY, false), strongholdFogRadius));
                }
                foreach (var o in fiefsToFog)
                {
                    terrain.RemoveFogReveal(new Vector4(
                        hexGrid.HexCoordsToWorldPos(o.LocationX, o.LocationY, false), fiefFogRadius), true);
                }
                foreach (var o in fiefsToReveal)
                {
                    terrain.AddFogReveal(new Vector4(
                        hexGrid.HexCoordsToWorldPos(o.LocationX, o.LocationY, false), fiefFogRadius));
                }

                OnFogChanged?.Invoke();
            }
        }

        void OnRegenerateTerrainPreCommit()
        {
            // Terrain regeneration drops reveals, so the strongholds are re-applied before commit.
            // Fief reveals are not re-applied here.
            revealedStrongholds.ToList().ForEach(o => terrain.AddFogReveal(new Vector4(
                hexGrid.HexCoordsToWorldPos(o.LocationX, o.LocationY, false), strongholdFogRadius)));
        }

        public bool IsRevealed(MapObjectiveDto o)
        {
            // check if this objective or its stronghold is in the revealed stronghold set
            return revealedStrongholds.Contains(model.GetObjective(o?.StrongholdID ?? -1));
        }

        public bool IsInRevealRadius(Vector3 pos, float radiusToCheck = 0)
        {
            // this can also be implemented as precise radial visibility check
            var maxDistSq = (strongholdFogRadius + radiusToCheck) * (strongholdFogRadius + radiusToCheck);
            // Uses squared distance. With radius 56 and check 5, a point counts as inside when the
            // distance squared is below 3721.
            return revealedStrongholds.Any(o => (pos - hexGrid.HexCoordsToWorldPos(o.LocationX, o.LocationY, false)).LengthSqr() < maxDistSq);
        }
    }
}
