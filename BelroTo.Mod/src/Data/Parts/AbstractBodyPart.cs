/*
 * Attaches one animated model per body part to an agent's entity and later removes it. ModelId and
 * the Spawned flag are shared by Spawn and Despawn, which check and flip the flag so that the two
 * calls alternate. Subclasses choose the model through GetModel and list it through GetModels.
 */
using BelroTo.Sdk.Internals;
using System.Collections.Generic;

namespace BelroTo.Mod.Data.Parts
{
    abstract class AbstractBodyPart 
    {
        public enum Feature
        {
            Hair,
            Beard,
            Moustache,
        }

        /// <summary>
        /// Holds the id returned by AddAnimatedModelInstance. Despawn looks the instance up by this
        /// id, so it is only meaningful while Spawned is true.
        /// </summary>
        public EntityModelId ModelId;
        public bool Spawned;

        public abstract Model GetModel { get; }

        /// <summary>
        /// Spawns at most once; when the agent has a body morph, the morphed model is attached
        /// instead of the base one.
        /// </summary>
        public virtual void Spawn(Agent agent)
        {
            if(!Spawned)
            {
                ModelId = agent.Entity.AddAnimatedModelInstance(agent.Get<HumanAgentData>().BodyMorph == null ? GetModel : agent.Get<HumanAgentData>().BodyMorph.GetBodyMorphModel(GetModel), 
                                               -1,
                                               Transform.Identity);
                Spawned = true;
            }
        }
        public virtual List<Model> GetModels()
        {
            return new List<Model>() { };
        }
        /// <summary>
        /// The base version returns an empty list, and neither FeetBodyPart nor HandsBodyPart
        /// overrides it, so both return no feature models.
        /// </summary>
        public virtual List<Model> GetFeatureModels(Dictionary<string, KeyValuePair<string, string>> feature_refs)
        {
            return new List<Model>() { };
        }
        public virtual void Despawn(Agent agent)
        {
            // Despawn does nothing unless the part was spawned, so repeated calls are harmless.
            if (Spawned)
            {
                agent.Entity.RemoveModelInstance(agent.Entity.FindModelInstance(ModelId));
                Spawned = false;
            }
        }

    }
    class FeetBodyPart : AbstractBodyPart
    {
        /// <summary>
        /// This model is loaded once, when the class is initialized, and every feet part uses it.
        /// </summary>
        static readonly Model Model = Assets.Get<Model>("/mod/characters/newmale/guy_rigged/dude/dude_Feet");
        public override Model GetModel => Model;
        /// <summary>
        /// Returns a list holding just the model that Spawn would attach when there is no body
        /// morph.
        /// </summary>
        public override List<Model> GetModels()
        {
            return new List<Model>(){GetModel};
        }

        public override void Spawn(Agent agent)
        {
            // Feet are not spawned while leg armor with boots is worn.
            if (agent.Get<HumanAgentData>().Inventory.HasArmorPart(ArmorSlot.LegArmor, ItemPartEnum.Boots))
                return;
            base.Spawn(agent);
        }
    }

    class HandsBodyPart : AbstractBodyPart
    {
        static readonly Model Model = Assets.Get<Model>("/mod/characters/newmale/guy_rigged/dude_upper_body/dude_hands");
        public override List<Model> GetModels()
        {
            return new List<Model>() { GetModel };
        }
        public override Model GetModel => Model;
    }

}
