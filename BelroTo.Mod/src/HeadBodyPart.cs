/*
 * Builds the head of a human agent: the head model itself, plus separate animated instances for
 * eyes, teeth and the optional beard, hair and moustache chosen in the agent's data. Spawn adds
 * those extra instances after the base part spawns and keeps each returned id in a public field.
 * Despawn uses the same ids to remove them before handing control back to the base. Feature models
 * are loaded from one shared folder by appending the stored file name, and Spawn passes every
 * model through the agent's body morph when one is set.
 */
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using BelroTo.Sdk.Internals;
using BelroTo.Mod.Data.Parts;

namespace BelroTo.Mod
{
    class HeadBodyPart : AbstractBodyPart
    {
        static readonly Model Model = Assets.Get<Model>("/mod/characters/newmale/guy_rigged/dude_upper_body/dude_head");
        static readonly Model EyesModel = Assets.Get<Model>("/mod/characters/newmale/guy_rigged/dude_upper_body/dude_eyes");
        static readonly Model TeethModel = Assets.Get<Model>("/mod/characters/newmale/guy_rigged/dude/dude_Pants");

        /// <summary>
        /// Each id starts as Invalid and is replaced only when Spawn adds that instance; Despawn
        /// skips a feature whose id is still Invalid.
        /// </summary>
        public EntityModelId EyesModelId = EntityModelId.Invalid;
        public EntityModelId TeethModelId = EntityModelId.Invalid;
        public EntityModelId BeardModelId = EntityModelId.Invalid;
        public EntityModelId HairModelId = EntityModelId.Invalid;
        public EntityModelId MoustacheModelId = EntityModelId.Invalid;

        /// <summary>
        /// Feature references are file names relative to this folder, so a stored value "beard_a"
        /// resolves to this prefix followed by "beard_a".
        /// </summary>
        const string FeaturesBasePath = "/mod/characters/newmale/hair_moustaches_beard/";
        
        public override void Spawn(Agent agent)
        {
            base.Spawn(agent);

            // Any specifics past that point have to be handled manually by each module.
            var humanData = agent.Get<HumanAgentData>();

            // With no body morph the shared unmorphed model is used as is; otherwise the morph
            // derives a fitted version. The same rule and the same -1 and identity transform
            // arguments apply to every instance below.
            Model eyes_model = humanData.BodyMorph == null ? EyesModel : humanData.BodyMorph.GetBodyMorphModel(EyesModel);
            EyesModelId = agent.Entity.AddAnimatedModelInstance(eyes_model, -1, Transform.Identity);

            Model teeth_model = humanData.BodyMorph == null ? TeethModel : humanData.BodyMorph.GetBodyMorphModel(TeethModel);
            TeethModelId = agent.Entity.AddAnimatedModelInstance(teeth_model, -1, Transform.Identity);

            // Features are optional at two levels: the whole dictionary may be null, or a key may
            // be missing or map to an empty string. In any of these cases that feature's id stays
            // Invalid.
            if (humanData.FeatureReferences != null)
            {
                // Keys are the enum member names, so Feature.Beard looks up "Beard".
                if (humanData.FeatureReferences.ContainsKey(Feature.Beard.ToString()))
                {
                    if (humanData.FeatureReferences[Feature.Beard.ToString()] != "")
                    {
                        var beard_model_abs = Assets.Get<Model>(FeaturesBasePath + humanData.FeatureReferences[Feature.Beard.ToString()]);
                        Model beard_model = humanData.BodyMorph == null ? beard_model_abs : humanData.BodyMorph.GetBodyMorphModel(beard_model_abs);
                        BeardModelId = agent.Entity.AddAnimatedModelInstance(beard_model, -1, Transform.Identity);
                    }
                }
                if (humanData.FeatureReferences.ContainsKey(Feature.Hair.ToString()))
                {
                    if (humanData.FeatureReferences[Feature.Hair.ToString()] != "")
                    {
                        var hair_model_abs = Assets.Get<Model>(FeaturesBasePath + humanData.FeatureReferences[Feature.Hair.ToString()]);
                        Model hair_model = humanData.BodyMorph == null ? hair_model_abs : humanData.BodyMorph.GetBodyMorphModel(hair_model_abs);
                        HairModelId = agent.Entity.AddAnimatedModelInstance(hair_model, -1, Transform.Identity);
                    }
                }

                if (humanData.FeatureReferences.ContainsKey(Feature.Moustache.ToString()))
                {
                    if (humanData.FeatureReferences[Feature.Moustache.ToString()] != "")
                    {
                        var moustache_model_abs = Assets.Get<Model>(FeaturesBasePath + humanData.FeatureReferences[Feature.Moustache.ToString()]);
                        Model moustache_model = humanData.BodyMorph == null ? moustache_model_abs : humanData.BodyMorph.GetBodyMorphModel(moustache_model_abs);
                        MoustacheModelId = agent.Entity.AddAnimatedModelInstance(moustache_model, -1, Transform.Identity);
                    }
                }
            }
        }

        public override List<Model> GetModels()
        {
            return new List<Model>{ Model, EyesModel, TeethModel };
        }

        public override List<Model> GetFeatureModels(Dictionary<string, KeyValuePair<string, string>> feature_refs)
        {
            var models = new List<Model>();
            // Unlike Spawn, this indexes the dictionary directly, so all three keys must be
            // present or a KeyNotFoundException is thrown. Only each pair's Value is used as the
            // file name, an empty Value leaves that model out, and the list comes out in beard,
            // hair, moustache order with no body morph applied.
            if (feature_refs[Feature.Beard.ToString()].Value != "")
            {
                var model = Assets.Get<Model>(FeaturesBasePath + feature_refs[Feature.Beard.ToString()].Value);
                models.Add(model);
            }
            if (feature_refs[Feature.Hair.ToString()].Value != "")
            {
                var model = Assets.Get<Model>(FeaturesBasePath + feature_refs[Feature.Hair.ToString()].Value);
                models.Add(model);
            }
            if (feature_refs[Feature.Moustache.ToString()].Value != "")
            {
                var model = Assets.Get<Model>(FeaturesBasePath + feature_refs[Feature.Moustache.ToString()].Value);
                models.Add(model);
            }
            return models;
        }

        public override void Despawn(Agent agent)
        {
            // Despawn all Head-specific instances.
            if (Spawned)
            {
                // Eyes and teeth are removed without an Invalid check because Spawn adds both
                // whenever it reaches this point; nothing is removed unless Spawned is true.
                agent.Entity.RemoveModelInstance(agent.Entity.FindModelInstance(EyesModelId));
                agent.Entity.RemoveModelInstance(agent.Entity.FindModelInstance(TeethModelId));
                if (BeardModelId != EntityModelId.Invalid)
                {
                    agent.Entity.RemoveModelInstance(agent.Entity.FindModelInstance(BeardModelId));
                }
                if (HairModelId != EntityModelId.Invalid)
                {
                    agent.Entity.RemoveModelInstance(agent.Entity.FindModelInstance(HairModelId));
                }
                if(MoustacheModelId != EntityModelId.Invalid)
                {
                    agent.Entity.RemoveModelInstance(agent.Entity.FindModelInstance(MoustacheModelId));
                }
            }

            // The base cleanup runs after the head-specific instances are gone, and it runs even
            // when Spawned is false.
            base.Despawn(agent);
        }

        public override Model GetModel
        {
            get
            {
                return Model;
            }
        }
    }
}
