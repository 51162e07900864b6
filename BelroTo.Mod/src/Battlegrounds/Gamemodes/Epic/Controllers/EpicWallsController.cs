/*
 * Turns a settlement's wall draft into construction sites and applies the walled area as ownership
 * once the base circuit is done. ConstructWallDraft finds, for each prop in each segment, a
 * multi-stage building action that ends in that prop type. It places a construction site at the
 * prop's position, wraps it in a wall construction prop at stage 1 with an empty container, and
 * links it back to the draft. It then computes ownership parameters and posts the draft with all
 * the new props to the master server. OnSinglePropFinished runs per finished prop and sets the
 * settlement's ownership from the base circuit only the first time that circuit is complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction.WallTool;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers
{
    class EpicWallsController
    {
        public bool ValidateWallDraft(EpicSettlement settlement, WallDraft draft)
        {
            return true;
        }

        public void ConstructWallDraft(EpicSettlement settlement, WallDraft draft)
        {
            var propGrid = GridHelper.PropGrids[(int)PropGridType.Buildings];
            var props = new List<PropObjectDto>();
            foreach (var segment in draft.Segments)
            {
                foreach (var propDraft in segment.Value.Props)
                {
                    // Single-stage actions are skipped; the first multi-stage action that finishes
                    // this prop type wins.
                    var buildingAction = EpicTypesClasses.Self.BuildingActions.FirstOrDefault(action =>
                        action.FinishedProp == propDraft.Type && action.Stages.Count > 1);
                    if (buildingAction == null)
                    {
                        // A prop type with no such action stops the whole draft with an exception.
                        throw new Exception("Didnt find appropriate construction action to build " + propDraft.Type.Name);
                    }

                    var grid = propGrid.AddProp(PropType.ConstructionSite, 0, propDraft.Position);
                    grid.Prop = new WallConstructionProp()
                    {
                        BuildingAction = buildingAction,
                        Container = new EpicConstructionPropContainer(new List<EpicResource>()),
                        PropObject = grid,
                        Settlement = settlement,
                        Stage = 1,
                        SegmentId = segment.Key,
                        Status = ConstructionSitePropStatus.ContainerMode
                    };
                    grid.UpdateProp(false);
                    ((ConstructionSiteProp) grid.Prop).Container.Prop = grid.Prop;
                    props.Add(PropObjectMapper.Map(grid));
                    // Links the draft prop to its grid object, so the draft can later refer to the
                    // placed site.
                    propDraft.PropObject = grid;
                }
            }

            // Run after every prop is placed, so the mapped draft carries the ownership
            // parameters.
            draft.CalculateOwnershipParameters(settlement);
            var result = new SaveWallDraftResultDto()
            {
                Draft = WallDraftMapper.Map(draft),
                Props = props,
                SettlementId = settlement.Id
            };

            My.Gamemode.MasterServer.Post("api/Walls/SaveWallDraft", JsonConvert.SerializeObject(result));
        }

        public void OnSinglePropFinished(WallConstructionProp prop)
        {
            Game.Message("On prop finished");

            var draft = prop.Settlement.WallDraft;
            // A non-empty area means the ownership was already applied, so every later finished
            // prop returns here.
            if (draft.CompletedOwnershipArea.Count > 0)
            {
                return;
            }

            // A BaseCircuit of -1 means no base circuit is set; the circuit index selects from
            // Circuits.
            if (draft.BaseCircuit > -1 && draft.CircuitIsCompleted(draft.BaseCircuit))
            {
                // Copied with ToList so the stored area does not share the circuit's collection.
                draft.CompletedOwnershipArea = draft.Circuits[draft.BaseCircuit].ToList();
                prop.Settlement.Ownership.OwnershipChanged(draft);
                
                // Posted after the local ownership change, so the server receives the updated
                // polygon.
                My.MasterServer.SerializeAndPost("api/Settlement/ChangeOwnershipArea/" + prop.Settlement.Id,
                    PolygonMapper.Map(prop.Settlement.Ownership.Polygon));
            }
        }
        
        public void CheckOwnerships(WallDraft draft)
        {
        }
    }
}
