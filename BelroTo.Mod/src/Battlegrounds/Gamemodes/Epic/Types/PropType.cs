/*
 * Prop type holding a weighted list of blueprint models read from JSON. It offers weighted random
 * picks, model-to-index lookup, a grid chosen from the name, and logic objects for the
 * ConstructionSite and ItemContainer types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types
{
    internal class PropType : AbstractEpicType
    {
        public static PropType LootingContainer;
        public static PropType ResourceContainer;
        public static PropType ItemContainer;

        public static PropType ConstructionSite;
        public static PropType BlueprintContainer;


        private static Random _random = new Random();

        private List<ModelWithWeight> _models;


        public class ModelWithWeight
        {
            public Blueprint Model { get; set; }
            public int Weight { get; set; }

            /// <summary>
            /// Guid.Parse throws if the Model value is not a valid GUID.
            /// </summary>
            public static ModelWithWeight FromJToken(JToken token)
            {
                return new ModelWithWeight
                {
                    Weight = token["Weight"].Value<int>(),
                    Model = Assets.Get<Blueprint>(Guid.Parse(token["Model"].ToString())),
                };
            }
        }

        public override string ToString()
        {
            return "H." + Name;
        }

        public override void FromToken(JToken token)
        {
            base.FromToken(token);
            Models = token["Models"].Select(ModelWithWeight.FromJToken).ToList();
        }

        public List<ModelWithWeight> Models
        {
            get { return _models; }
            set { _models = value; }
        }


        /// <summary>
        /// Indexes straight into the list; id 0 is the first model.
        /// </summary>
        public Blueprint ModelById(byte id = 0)
        {
            return _models[id].Model;
        }

        public Blueprint RandomModel
        {
            get
            {
                // Draws a score below the total weight and skips models while the running sum
                // stays at or below it. With weights 2 and 3, scores 0 to 1 pick the first and 2
                // to 4 the second; if every weight is zero, all are skipped and the first model is
                // the fallback.
                var score = _random.Next(Models.Sum(entrance => entrance.Weight));
                var sum = 0;
                return Models
                    .SkipWhile((entrance, i) => (sum += entrance.Weight) <= score)
                    .DefaultIfEmpty(Models.First())
                    .First().Model;
            }
        }

        public byte RandomModelIndex
        {
            get
            {
                var score = _random.Next(Models.Sum(entrance => entrance.Weight));
                var sum = 0;
                // Same draw as RandomModel, returning the chosen entry's position as a byte.
                return (byte)Models
                    .IndexOf(Models
                    .SkipWhile((entrance, i) => (sum += entrance.Weight) <= score)
                    .DefaultIfEmpty(Models.First())
                    .First());
            }
        }

        internal override int GridId()
        {
            // Names containing "Cluster" use grid 3, all others grid 1.
            return Name.Contains("Cluster") ? 3 : 1;
        }

        internal PropGrid Grid
        {
            get { return GridHelper.PropGrids[GridId()]; }
        }


        /// <summary>
        /// A null model maps to index 0, and a model not in the list throws with the list in the
        /// message.
        /// </summary>
        internal byte GetModelId(Blueprint model)
        {
            if (model == null)
            {
                return 0;
            }

            var id = Models.FindIndex(tuple => tuple.Model == model);
            if (id == -1)
                throw new Exception(Name + " does not contain model " + model + ", " + Models.DebugString(","));

            return (byte)id;
        }

        public bool LogicTransferredOverNetwork
        {
            get
            {
                // Only these two types report their logic as sent over the network.
                return this == ConstructionSite || this == ItemContainer;
            }
        }

        public EpicProp CreatePropLogic()
        {
            if (this == ConstructionSite) return new ConstructionSiteProp();
            if (this == ItemContainer) return new ItemProp();
            // Other types get no logic object.
            return null;
        }
    }
}
