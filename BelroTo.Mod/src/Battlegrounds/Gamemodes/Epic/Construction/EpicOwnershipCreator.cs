/*
 * Builds and shows the border of an ownership area as a thin ring mesh. Start takes the current
 * ownership polygon if it has at least three vertices, or else a 40 by 40 square around the prop.
 * CreateVisualRepresentation then turns each polygon vertex into an outer and inner mesh vertex
 * and joins neighbours with quads, closing the loop. End turns off the overview map camera and
 * removes the entity.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Construction
{
    class EpicOwnershipCreator
    {

        private Polygon _polygon;
        private Entity _entity;
        /// <summary>
        /// One entry per polygon vertex, in polygon order, holding the mesh indices of its outer
        /// and inner vertex.
        /// </summary>
        private List<List<uint>> _enitityVerticesIndices;
        
        public void Start(PropGridCellObject prop, EpicOwnership current)
        {
            BattleEvent.BattleFrameStarted(Update);
            Transform viewerPostion = Camera.ViewerPosition;
            // A missing ownership, or one with fewer than three vertices, falls back to the
            // default square.
            if (current == null || current.Polygon.Vertices.Count < 3)
            {
                CreateDefaultArea(prop);
            }
            else
            {
                _polygon = current.Polygon;
            }
            CreateVisualRepresentation();
        }



        public void End()
        {
            BattleEvent.BattleFrameEnded(Update, false);
            OverviewMapCamera.TurnOff();
            SuperKludge.RemoveEntity(_entity);
        }

        public void Update(float time)
        {
            

        }


        private void CreateDefaultArea(PropGridCellObject prop)
        {
            _polygon = new Polygon();
            var pos = prop.Transform.Translation;
            // Half-size is 20 units around the prop. For a prop at (100, 50, 5), the corners are
            // (80, 70), (120, 70), (120, 30) and (80, 30), all at Z 5.
            _polygon.AddClockwise(new Vector3(pos.X - 20, pos.Y + 20, pos.Z), pos);
            _polygon.AddClockwise(new Vector3(pos.X + 20, pos.Y + 20, pos.Z), pos);
            _polygon.AddClockwise(new Vector3(pos.X + 20, pos.Y - 20, pos.Z), pos);
            _polygon.AddClockwise(new Vector3(pos.X - 20, pos.Y - 20, pos.Z), pos);
        }

        private void CreateVisualRepresentation()
        {
            // An existing ownership polygon that is not convex makes Start throw here, after
            // Update has already been registered.
            if (_polygon.Vertices.Count < 3 || !_polygon.IsConvex())
            {
                throw new Exception("Invalid polygon!!!!!");
            }

            _enitityVerticesIndices = new List<List<uint>>();
            var cameraPos = Camera.ViewerPosition;
            var cameraHeight = TerrainHelper.GetGroundHeight(World.Scene, cameraPos.Translation);
            Vector3 polygonCenter = GeomHelper.Vector3Average(_polygon.Vertices);

            Mesh mesh = new Mesh();
            foreach (var vertex in _polygon.Vertices)
            {
                CreateEntityVerticesForPolygonVertex(mesh, vertex, polygonCenter);
            }

            // Joins each vertex to the next; the call after the loop joins the last to the first,
            // which closes the ring.
            for (int j = 1; j < _polygon.Vertices.Count; j++)
            {
                CreateFacesBetweenCorners(mesh, _enitityVerticesIndices[j - 1], _enitityVerticesIndices[j]);
            }
            CreateFacesBetweenCorners(mesh, _enitityVerticesIndices[_enitityVerticesIndices.Count-1], _enitityVerticesIndices[0]);

            // The entity is made once; later calls only replace its mesh.
            if (_entity == null)
            {
                _entity = new Entity();
                _entity.AddModelInstance(Assets.GetCopy<Model>(Assets.Get<Model>("/mod/adjustment/Arrow_X/Arrow_X")), Transform.Identity);
            }

            _entity.GetModelInstanceModel().SetMesh(0, 0, mesh);
            _entity.GetModelInstanceModel().SetTint(0, 0, 4294901760u);
            _entity.EndUpdate(EntityUpdateFlags.PositionOnly);

            _entity.Scene = World.Scene;
        }

        private void Save()
        {

        }

        /// <summary>
        /// uint.MaxValue sets every bit of the vertex colour.
        /// </summary>
        private MeshVertex CreateVertex(Vector3 position)
        {
            return new MeshVertex()
            {
                Position = position,
                Color = uint.MaxValue
            };
        }

        private void CreateEntityVerticesForPolygonVertex(Mesh border, Vector3 position, Vector3 center)
        {
          
            // Both vertices for this corner use the ground height under the polygon vertex plus 1,
            // not the ground under the inner point.
            var height = TerrainHelper.GetGroundHeight(World.Scene, position);
            border.Vertices.Add(CreateVertex(new Vector3(position.X, position.Y, height+ 1)));
            float distance = GeomHelper.GetDistance(position, center); 
            // The weight is chosen so the inner point sits 0.5 units from the corner toward the
            // centre. For a distance of 20, the weight is 0.025, so mid = 0.975·position +
            // 0.025·center, which is 0.5 units inward.
            float percentageFromCenter = 0.5f  / distance;
            Vector3 mid = position * (1 - percentageFromCenter) + center * percentageFromCenter;
            border.Vertices.Add(CreateVertex(new Vector3(mid.X, mid.Y, height + 1)));
            // The two vertices just added sit at Count-2 (outer) and Count-1 (inner).
            _enitityVerticesIndices.Add(new List<uint>(){(uint)border.Vertices.Count-2, (uint)border.Vertices.Count-1 });
        }

        /// <summary>
        /// Emits two triangles forming one quad of the ring: inner1, outer1, outer2 and then
        /// outer2, inner2, inner1. The order sets the winding, which decides the face's
        /// orientation.
        /// </summary>
        private void CreateFacesBetweenCorners(Mesh border, List<uint> firstCornerIndices, List<uint> secondCorncerIndices)
        {
            border.Indices.Add(firstCornerIndices[1]);
            border.Indices.Add(firstCornerIndices[0]);
            border.Indices.Add(secondCorncerIndices[0]);
            border.Indices.Add(secondCorncerIndices[0]);
            border.Indices.Add(secondCorncerIndices[1]);
            border.Indices.Add(firstCornerIndices[1]);
        }
    }
}
