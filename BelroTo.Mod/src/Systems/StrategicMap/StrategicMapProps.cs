using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod.Systems.StrategicMap
{
    /// <summary>
    /// Places a prop on every objective that fog of war has revealed (FogChanged), and works out
    /// where an army stands on its route.
    /// </summary>
    public class StrategicMapProps
    {
        const string PropBlueprintPath = "/mod/maps/strategic_map/";

        StrategicMapHexGrid hexGrid;
        StrategicMapDataModel model;
        StrategicMapTerrain terrain;
        StrategicMapFogOfWar fogOfWar;

        Dictionary<long, Prop> objectiveProps = new Dictionary<long, Prop>();

        public StrategicMapProps(StrategicMapHexGrid hg, StrategicMapDataModel m, StrategicMapTerrain t, StrategicMapFogOfWar fog)
        {
            hexGrid = hg;
            model = m;
            terrain = t;
            fogOfWar = fog;
        }

        /// <summary>
        /// Spawns the prop of each newly revealed objective and removes the props of objectives
        /// the fog covers again.
        /// </summary>
        public void FogChanged()
        {
            foreach (var objective in model.GetAllObjectives())
            {
                bool revealed = fogOfWar.IsRevealed(objective);
                bool placed = objectiveProps.TryGetValue(objective.Id, out Prop prop);

                if (revealed && !placed)
                {
                    Vector3 position = hexGrid.HexCoordsToWorldPos(objective.LocationX, objective.LocationY);
                    objectiveProps[objective.Id] = SuperKludge.SpawnProp(new Transform(position),
                        Assets.Get<Blueprint>(PropBlueprintPath + objective.Type.ToString().ToLowerInvariant()));
                }
                else if (!revealed && placed)
                {
                    prop?.Remove();
                    objectiveProps.Remove(objective.Id);
                }
            }
        }

        /// <summary>
        /// Returns the army's place on the line between the start and target of its order, by the
        /// share of the march time that has passed (clamped to 0..1). pOutFrom and pOutTo are the
        /// two ends of the line, pIn the returned point.
        /// </summary>
        public static Vector3 GetArmyWorldLine(MapArmyDto army, StrategicMapHexGrid hexGrid, out Vector3 pIn, out Vector3 pOutTo, out Vector3 pOutFrom)
        {
            pOutFrom = hexGrid.HexCoordsToWorldPos(army.Order.StartLocation.X, army.Order.StartLocation.Y);
            pOutTo = hexGrid.HexCoordsToWorldPos(army.Order.TargetLocation.X, army.Order.TargetLocation.Y);

            float progress = army.Order.Progress;
            double totalHours = (army.Order.EndTime - army.Order.StartTime).TotalHours;
            if (totalHours > 0)
            {
                progress = (float)((DateTime.UtcNow - army.Order.StartTime).TotalHours / totalHours);
            }
            progress = Mathf.Clamp(progress, 0.0f, 1.0f);

            pIn = pOutFrom * (1f - progress) + pOutTo * progress;
            return pIn;
        }
    }
}
