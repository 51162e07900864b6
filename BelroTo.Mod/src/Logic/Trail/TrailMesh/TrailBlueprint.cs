/*
 * Wraps a Blueprint asset as a trail element. It copies from the blueprint its Guid, an optional
 * collision body Guid, an optional render mesh and a rounded length. Every constructor that gets a
 * blueprint ends in SetBlueprint, which is the only place these fields are filled.
 */
namespace BelroTo.Mod.Logic.Trail.TrailMesh
{
    using System;
    using global::BelroTo.Sdk.Internals;
    using global::BelroTo.Mod.Trail;

    public class TrailBlueprint : TrailObject, IAssetEntry
    {  
        /// <summary>
        /// Stays Guid.Empty unless the blueprint has exactly one body.
        /// </summary>
        private Guid CollisionGuid = Guid.Empty;

        public Mesh Mesh;

        public TrailBlueprint()
        {
           
        }

        public TrailBlueprint(Blueprint bp)
        {
            this.Asset = bp;
        }

        public TrailBlueprint(Guid guid): this()
        {
            Blueprint bp = Assets.Get<Blueprint>(guid);
            if (bp != null)
            {
                SetBlueprint(bp);
            }
        }

        public string Name
        {
            get
            {
                return Helper.CleanPath(Assets.Get<Blueprint>(this.Guid));
            }
        }

        public Type AssetType
        {
            get 
            {
                return typeof (Blueprint);
            }
        }

        /// <summary>
        /// A null blueprint leaves all fields untouched. Length keeps two decimals of the visual
        /// bounds' top Y: 2.347 becomes 234.7, rounds to 235 and gives 2.35.
        /// </summary>
        public void SetBlueprint(global::BelroTo.Sdk.Internals.Blueprint bp)
        {
            if (bp == null)
            {
                return;
            }

            this.Guid = bp.Guid;

            if (bp.BodyCount == 1)
            {
                this.CollisionGuid = bp.GetBody(0).Guid;
            }

            // Mesh stays null on a dedicated server, or unless there is a single model whose
            // GetPartCount(0) is 1.
            if (bp.ModelCount == 1 && !Game.IsDedicatedServer)
            {
                Model model = bp.GetModel(0);
                if (model.GetPartCount(0) == 1)
                {
                    this.Mesh = model.GetMesh(0,0);
                }
            }

            this.Length = Mathf.Round(bp.VisualBoundingVolume.Max.Y * 100) / 100;
        }

        public Asset Asset
        {
            set
            {
                this.SetBlueprint(value as Blueprint);
            }
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the copy shares the same Mesh reference.
        /// </summary>
        public IAssetEntry Clone()
        {
            return this.MemberwiseClone() as TrailBlueprint;
        }
    }
}
