/*
 * Asset entry for a model placed on a movie actor, with an offset, rotation, scale and optional
 * bone. Transform builds the placement from those fields. GetModel either returns the stored model
 * or, when AnyInFolder is set, picks one from that model's folder using a seed.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class MovieActorModel : IAssetEntry
    {
        public Guid ModelGuid;
        public Vector3 Origin;
        public Vector3 Rotation;

        public bool AnyInFolder;
        public bool CanBeNothing;
        /// <summary>
        /// Starts at Origin, turns by Rotation after Mathv.Radians converts it, then applies the
        /// uniform Scale.
        /// </summary>
        [JsonIgnore]
        public Transform Transform
        {
            get
            {
                Transform tf = new Transform(Origin);
                tf = tf.RotateYawPitchRoll(Mathv.Radians(Rotation));
                return tf.Scale(Scale);
            }
        }

        /// <summary>
        /// -1 means no bone has been chosen.
        /// </summary>
        public int bone = -1;
        public float Scale = 1;
        public bool Add = true;

        public MovieActorModel()
        {
            
        }

        public MovieActorModel(string path)
        {
            ModelGuid = Assets.Get<Model>(path).Guid;
        }

        [JsonIgnore]
        public string Name { get { return Helper.CleanPath(Assets.Get<Model>(ModelGuid)); } }
        [JsonIgnore]
        public Type AssetType { get { return typeof(Model); } }
        [JsonIgnore]
        public Asset Asset
        {
            set
            {
                ModelGuid = (value as Model).Guid;
                // Only an unset bone is changed, so a bone that was already chosen survives when
                // the model is swapped.
                if ((value as Model).Path.StartsWith("/mod/equipment/weapons") && bone == -1)
                    bone = 8;
            }
        }
        public IAssetEntry Clone()
        {
            return MemberwiseClone() as MovieActorModel;
        }

        [JsonIgnore]
        public Model Model
        {
            get { return Assets.Get<Model>(ModelGuid); }
        }

        public Model GetModel(int seed)
        {
            if (!AnyInFolder)
                return Model;
            Random2 r = new Random2(seed);
            // Drops the last path segment: "/mod/a/b" splits into "", "mod", "a", "b" and rejoins
            // as "/mod/a".
            var path = Model.Path.Split('/').AsEnumerable().Reverse().Skip(1).Reverse();
            // Sorting by Guid makes the same seed pick the same model whatever order GetMany
            // returns.
            var models = Assets.GetMany<Model>(string.Join("/", path.ToArray())).OrderBy(x => x.Guid).ToList();
            var model = models[r.Next(models.Count)];

            return model;
        }
    }

}
