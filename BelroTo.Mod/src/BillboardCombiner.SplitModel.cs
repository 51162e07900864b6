namespace BelroTo.Mod
{
    public static partial class BillboardCombiner
    {
        /// <summary>
        /// Splits the model's parts by vertex count: parts with at most VerticesThreshold vertices
        /// go to the billboard model, the others to the stripped model, each in the same LOD slot
        /// with the source's LOD distances. A side that gets no part is stored as null.
        /// </summary>
        private static void SplitModel(Sdk.Internals.Model model)
        {
            Sdk.Internals.Model stripped = null;
            Sdk.Internals.Model billboard = null;

            for (int lod = 0; lod < model.LodCount; lod++)
            {
                for (int part = 0; part < model.GetPartCount(lod); part++)
                {
                    var mesh = model.GetMesh(lod, part);
                    if (mesh.Vertices.Count <= VerticesThreshold)
                        AddPart(ref billboard, model, lod, part);
                    else
                        AddPart(ref stripped, model, lod, part);
                }
            }

            stripped?.EndUpdate(Sdk.Internals.ModelUpdateFlags.Default);
            billboard?.EndUpdate(Sdk.Internals.ModelUpdateFlags.Default);
            BillboardLibrary[model] = new System.Collections.Generic.KeyValuePair<Sdk.Internals.Model, Sdk.Internals.Model>(stripped, billboard);
        }

        /// <summary>
        /// Copies one part of source into target, creating target with all of source's LODs first.
        /// </summary>
        private static void AddPart(ref Sdk.Internals.Model target, Sdk.Internals.Model source, int lod, int part)
        {
            if (target == null)
            {
                target = new Sdk.Internals.Model();
                for (int i = 0; i < source.LodCount; i++)
                    target.AddLod(source.GetLodDistances(i));
            }

            target.AddPart(lod, source.GetMesh(lod, part), source.GetMaterial(lod, part), source.GetTint(lod, part));
        }
    }
}
