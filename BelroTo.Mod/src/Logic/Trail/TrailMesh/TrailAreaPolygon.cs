/*
 * Builds an area marker from another trail. It splits the wrapped trail into transforms and uses
 * their translations as polygon vertices. It then creates a land-marker entity from that polygon,
 * lifts it 10 units on Z, applies the tile-cover material and adds it to the world scene. Finalise
 * builds the entity, and Disable detaches and disposes it. CreatePolygon builds only the polygon,
 * with no entity.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Trail;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Logic.Trail.TrailMesh
{
    public class TrailAreaPolygon : Trail3D
    {
        public int Id { get; set; }
        public bool Active;
        public Entity Entity;
        public Polygon Polygon;
        public uint Color = GuiColor.Black.Value;
        public List<TrailMaterial> Materials = new List<TrailMaterial>
        {
            new TrailMaterial(Assets.Get<Material>("/mod/icons/areas/tileCover"))
        };

        private Trail3D _trail;


        /// <summary>
        /// Sets Color to uint.MaxValue, which replaces the black default from the field
        /// initializer. The trail's name is copied so that the colour lookup and this object share
        /// it.
        /// </summary>
        public TrailAreaPolygon(Trail3D trail)
        {
            this.Active = true;
            this.Color = uint.MaxValue;
            this.Name = trail.Name;
            _trail = trail;
        }

        public override void Finalise()
        {
            CreateEntity();
        }

        public override void Disable()
        {
            if (Entity != null)
            {
                // Detaches the entity from the scene before disposing it, then clears the field so
                // a second Disable does nothing.
                Entity.Scene = null;
                Entity.Dispose();
                Entity = null;
            }
        }

        public Polygon CreatePolygon()
        {
            var polygon = new Polygon();

            // A segment distance below 10 is raised to 100 on the wrapped trail itself before
            // splitting, so the change stays on that trail after this call.
            if (_trail.TrailSegmentDistance < 10)
                _trail.TrailSegmentDistance = 100;

            var vertices =
                _trail.SplitIntoTransforms()
                    .Select(x => x.Translation).ToList();
            polygon.Vertices = vertices;

            Polygon = polygon;
            return polygon;
        }

        public Entity CreateEntity()
        {
            var polygon = new Polygon();

            if (_trail.TrailSegmentDistance < 10)
                _trail.TrailSegmentDistance = 100;

            var vertices =
                _trail.SplitIntoTransforms()
                    .Select(x => x.Translation).ToList();

            PropsHelper.GetExtremePoints(vertices);

            polygon.Vertices = vertices;
            Polygon = polygon;

            Entity entity = null;

            // GetStrategicColor receives Color by ref, so it may overwrite the stored colour
            // before the marker is built with it.
            if (MovieTool.GetStrategicColor(_trail.Name, ref Color))
            {
                entity = MarkersHelper.CreateLandMarker(polygon, Color, 0.1f, 1f);
            }
            else
            {
                entity = MarkersHelper.CreateLandMarker(polygon, Color, 0.1f, 1f);
            }

            // Raises the marker 10 units on Z from where CreateLandMarker placed it.
            entity.Position = 
                entity.Position
                .TranslateZ(10);

            // Material 0 of model 0 is replaced with the first entry of Materials, which by
            // default holds the tile-cover material.
            entity.GetModelInstanceModel(0).SetMaterial(0, 0, Materials[0].Asset as Material);
            Entity = entity;
            Entity.Scene = World.Scene;
            return entity;
        }
    }
}
