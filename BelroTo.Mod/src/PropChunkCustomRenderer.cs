/*
 * Draws a chunk's props through mesh render batches instead of baked models. Each AddProps call
 * creates one batch of instances for the instruction and files it under the instruction's LOD
 * distance range. The same call also adds temporary per-prop models. FinaliseEntity replaces those
 * models with a single empty model that has one LOD per range. The Rendered handler then uses that
 * model's visible-LOD mask to choose which batches to draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class PropChunkCustomRenderer : PropChunk
    {

        #region Logger
        private Sdk.Logging.EpicLogger _logger = new Sdk.Logging.EpicLogger(typeof(PropChunkCustomRenderer));
        #endregion

        /// <summary>
        /// Holds batches grouped by LOD range while props are added. FinaliseEntity clears it.
        /// </summary>
        private Dictionary<Vector2, List<MeshRenderBatch>> _renderBatchTmp;
        /// <summary>
        /// Holds the batches for each LOD index of the final model, in the order its LODs were
        /// added.
        /// </summary>
        private MeshRenderBatch[][] _renderBatch;

        public PropChunkCustomRenderer(Vector2Int coords) : base(coords)
        {
        }

        void Entity_Rendered(Entity entity, View view)
        {
            // Bit i of the mask is set when LOD i of model instance 0 is visible. For example,
            // mask 0b10 draws only _renderBatch[1].
            var mask = entity.GetModelInstanceVisibleLods(0);

            if (mask == 0) return;

            for (int i = 0; i < _renderBatch.Length; i++)
            {
                if ((mask & (1UL << i)) != 0)
                {
                    view.RenderBatches(_renderBatch[i]);
                }
            }
        }


        public override void AddProps(PropChunkInstructions entry, List<MapProp> props)
        {
            if (!PropChunker.debugShowCustom)
            {
                return;
            }

            // Runs on the first call only, which subscribes the handler once and switches the
            // entity to custom rendering.
            if (_renderBatchTmp == null)
            {
                Entity.Rendered += Entity_Rendered;
                Entity.CustomRendering = true;
                _renderBatchTmp = new Dictionary<Vector2, List<MeshRenderBatch>>();
            }

            List<MeshRenderBatch> lodGroup = _renderBatchTmp.AddOrGet(entry.Type.Lod);

            Mesh mesh = Helper.Asset<Mesh>(entry.Type.Mesh);
            Material material = Helper.Asset<Material>(entry.Type.Material);
            MeshRenderBatch batch;

            // In debug mode every instance gets one value derived from the entity's hash code, so
            // all props of a chunk share a color.
            if (PropChunker.debugColors)
            {
                // testing
                batch = World.View.CreateBatch(
                           mesh,
                           Assets.Get<Material>("/core/default"),
                               entry.PropMapId.Select(x => props[x].Transform.Parent(entry.Type.Transform)).ToArray(),
                               Enumerable.Repeat((uint)Entity.GetHashCode(), entry.PropMapId.Count).ToArray()
                               );
            }
            else
            {

                batch = World.View.CreateBatch(
                    mesh,
                    material,
                    entry.PropMapId.Select(x => props[x].Transform.Parent(entry.Type.Transform)).ToArray(),
                    entry.PropMapId.Select(x => Grass.GetMaterialColorAtPosition(material, props[x].Transform.Translation)).ToArray()
                    );
            }


            //creating models for the individual props

            foreach (int ind in entry.PropMapId)
            {
                Transform trsIndv =
                    Entity.Position.Local(
                        props[ind].Transform.
                        Parent(entry.Type.Transform)
                        );
                // The translation is clamped into the tile in X and Y while Z is left free, so
                // every prop model sits inside the chunk's bounds.
                trsIndv = trsIndv.ReplaceTranslation(Mathv.Clamp(trsIndv.Translation, new Vector3(0, 0, Single.NegativeInfinity), new Vector3(PropChunker.TileSize, PropChunker.TileSize, Single.PositiveInfinity)));

                Model indvModel = new Model();
                indvModel.AddLod(Vector2.Zero);
                Entity.AddModelInstance(indvModel, trsIndv);
                indvModel.AddPart(0, mesh, material, uint.MaxValue); 
            }


            lodGroup.Add(batch);

        }

        public override void FinaliseEntity()
        {
            if (!PropChunker.debugShowCustom)
            {
                return;
            }

            // Stops early when no props were added, which leaves _renderBatch unset.
            if (Entity.ModelInstanceCount == 0)
            {
                DebugMessage.Error("no models added, why?" + _coords);
                return;
            }

            // The per-prop models are finalised and committed first, then cleared and replaced by
            // one placeholder model.
            for (int i = 0; i < Entity.ModelInstanceCount; i++)
            {
                Entity.GetModelInstanceModel(i).EndUpdate(ModelUpdateFlags.Lods);
            }

            Entity.EndUpdate(EntityUpdateFlags.ModelInstances);

            Entity.ClearModelInstances();

            Model thisModel = new Model();
            // The placeholder takes the entity's tile bounds and gets one LOD for each range added
            // below. Those LODs' visibility drives Entity_Rendered.
            thisModel.BoundingVolume = Entity.BoundingVolume;
            Entity.AddModelInstance(thisModel, Transform.Identity);

            _renderBatch = new MeshRenderBatch[_renderBatchTmp.Count][];

            int lodInd = 0;
            // lodInd advances with each AddLod, so _renderBatch[k] matches LOD k of thisModel.
            foreach (var item in _renderBatchTmp)
            {
                thisModel.AddLod(item.Key);
                _renderBatch[lodInd] = new MeshRenderBatch[_renderBatchTmp[item.Key].Count];
                for (int i = 0; i < _renderBatchTmp[item.Key].Count; i++)
                {
                    _renderBatch[lodInd][i] = _renderBatchTmp[item.Key][i];
                }
                lodInd++;
            }

            _renderBatchTmp = null;
        }
    }
}
