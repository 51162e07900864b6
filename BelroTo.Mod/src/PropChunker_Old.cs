/*
 * Debug and spawning helpers for prop chunking. SpawnGhosts draws each prop as a wireframe entity,
 * ColorModels tints a model's parts with the material color that grass data gives at a position,
 * and SpawnEntity finishes an entity and adds it to the world scene. The constants are
 * compile-time switches.
 */
using System.Collections.Generic;
using BelroTo.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public  static class PropChunker_Old
    {
        public const bool ShowGhosts = false;
        private const bool ShowOriginals = true;
        private const bool ShowInstanced = true;
        public const bool ShowCombined = false;
        public const bool ColorCombined = false;
        public const bool ColorLods = false;
        public const bool ReplaceLodsWithBillboards = false;

        public const float TileSize = 30;
        public const float BillboardTileSize = 200;

        public static void SpawnGhosts(List<MapProp> props)
        {
            foreach (var p in props)
            {
                var blueprint = Assets.Get<Blueprint>(p.Blueprint);
                // Blueprints without models get no entity.
                if (blueprint.ModelCount == 0) continue;
                var e = new Entity {Scene = World.Scene};
                for (var i = 0; i < blueprint.ModelCount; i++)
                {
                    // Works on a copy, so setting the wireframe material does not alter the shared
                    // model asset.
                    var m = Assets.GetCopy<Model>(blueprint.GetModel(i));
                    for (int lod =0;lod < m.LodCount;lod++)
                        for (var mesh = 0; mesh < m.GetPartCount(lod); mesh++)
                            m.SetMaterial(lod, mesh, Assets.Get<Material>("/mod/x-misc/wireframe"));
                    e.AddModelInstance(m, blueprint.GetModelTransform(i));
                }
                e.EndUpdate(EntityUpdateFlags.Geometry);
                e.Position = p.Transform;
            }
        }

        private static List<PropChunk> _forestCheck = new List<PropChunk>();

        public static Model ColorModels(Model model, Vector3 position )
        {
            if (model == null) return model;
            // The model is copied only when the first part gets a tint, so a model with no tinted
            // part comes back as the same instance, and all tints go to that one copy.
            var copyCheck = false;
            for (var lod = 0; lod < model.LodCount;lod++)
            {
                for (var part = 0; part < model.GetPartCount(lod); part++)
                {
                    var materialColorAtPosition = Grass.GetMaterialColorAtPosition(model.GetMaterial(lod, part), position);
                    // uint.MaxValue means no color for this material at the position, so the part
                    // stays as it is.
                    if (materialColorAtPosition == uint.MaxValue)
                        continue;
                    if (!copyCheck)
                    {
                        model = Assets.GetCopy<Model>(model);
                        copyCheck = true;
                    }
                    model.SetTint(lod, part, materialColorAtPosition);
                }
            }
            return model;
        }

        public static void SpawnEntity(Entity entity)
        {
            // The full update runs before the entity joins the scene.
            entity.EndUpdate(EntityUpdateFlags.Full);
            entity.Scene = World.Scene;
        }
    }
}
