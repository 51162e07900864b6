/*
 * Wraps a Model asset as a trail element whose Length is the diagonal of the model's bounding
 * volume and whose spacing defaults from that length. Every constructor that gets a model goes
 * through SetModel, and Asset reads the model back by Guid on each access.
 */
namespace BelroTo.Mod.Logic.Trail.TrailMesh
{
    using System;
    using global::BelroTo.Sdk.Internals;

    public class TrailModel : TrailObject, IAssetEntry
    {
         
        /// <summary>
        /// -1 marks the spacing as unset. SetModel fills it only while it is negative, so a later
        /// model keeps the earlier spacing.
        /// </summary>
        public float DistanceBetweenModels = -1;
         
        public Vector3 Offset;
        public Vector3 Rotation;

        public float StepMinOffset;
        
        public TrailModel()
        {
        }

        public TrailModel(Model model)
        {
            this.SetModel(model);
        }

        public TrailModel(Guid guid): this()
        {
            Model model = Assets.Get<Model>(guid);
            if (model != null)
            {
                this.SetModel(model);
            }
        }

        public string Name
        {
            get
            {
                return Helper.CleanPath(Assets.Get<Model>(this.Guid));
            }
        }

        public Type AssetType
        {
            get 
            {
                return typeof (Model);
            }
        }

        public void SetModel(Model model)
        {
            if (model == null)
            {
                return;
            }

            this.Guid = model.Guid;
            this.Length = (model.BoundingVolume.Min - model.BoundingVolume.Max).Length();
            if (DistanceBetweenModels < 0)
            {
                // Ten percent of the length, kept to two decimals: a length of 12.34 gives 1.234,
                // then 123.4, rounded to 123, so 1.23.
                DistanceBetweenModels = Mathf.Round(this.Length * 0.1f * 100) / 100;
                DebugMessage.Add(DistanceBetweenModels + this.Name);
            }
        }

        public Asset Asset
        {
            get
            {
                return Assets.Get<Model>(this.Guid);
            }
            set
            {
                this.SetModel(value as Model);    
            }
        }

        /// <summary>
        /// Shallow copy made with MemberwiseClone.
        /// </summary>
        public IAssetEntry Clone()
        {
            return this.MemberwiseClone() as TrailModel;
        }
    }
}
