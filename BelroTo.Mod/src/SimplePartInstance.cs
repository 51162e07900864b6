/*
 * Attaches one item part to an agent's entity as an animated model and, when the part has one, a
 * physics body, and can remove them again. Spawn builds the model in steps: base model, clan
 * emblem variant from a shared cache, optional copy, body morph, then attachment. The ids it
 * stores are what Despawn, SetColor, SetPhysics and HasBody act on. The Spawned flag turns most of
 * those calls into no-ops before Spawn or after Despawn.
 */
using System;
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Logging;

namespace BelroTo.Mod
{
    internal class SimplePartInstance : AbstractPartInstance<SimpleItemPart>
    {
        private static EpicLogger _logger = new EpicLogger(typeof(SimplePartInstance));

        /// <summary>
        /// Shared by all instances and never cleared; a model with no emblem parts is cached as
        /// itself, so each key is scanned only once.
        /// </summary>
        private static Dictionary<Tuple<Model, string, Color>, Model> ClanModelsCache = new Dictionary<Tuple<Model, string, Color>, Model>();
        public EntityModelId ModelId;

        public EntityBodyId BodyId;

        public override bool Tintable
        {
            get { return BasePart.Styles[StyleId].Tintable; }
        }

        public SimplePartInstance(SimpleItemPart parent, int styleId) : base(parent, styleId)
        {
            ModelId = EntityModelId.Invalid;
            BodyId = EntityBodyId.Invalid;
        }

        /// <summary>
        /// Only LOD 0 meshes are changed. A model or mesh marked IsReference is swapped for a copy
        /// first, and the copy is set back on the entity, so the time applies to this agent's
        /// instance.
        /// </summary>
        public void SetVertexAnimationTime(Agent agent, float time)
        {
            int modelInstance = agent.Entity.FindModelInstance(ModelId);
            Model model = agent.Entity.GetModelInstanceModel(modelInstance);
            if (model.IsReference)
            {
                model = Assets.GetCopy<Model>(model);
                agent.Entity.SetModelInstanceModel(modelInstance, model);
            }
           
            for (int meshIndex = 0; meshIndex < model.GetPartCount(0); ++meshIndex)
            {
                Mesh mesh = model.GetMesh(0, meshIndex);

                if (mesh.IsReference)
                {
                    mesh = Assets.GetCopy<Mesh>(model.GetMesh(0, meshIndex));
                    _logger.Debug("Created mesh: vertex animation");
                    model.SetMesh(0, meshIndex, mesh);
                }

                mesh.VertexAnimationTime = time;
            }
        }

        /// <summary>
        /// Only meshes whose path contains "_emblem", in any case, are touched, and the model is
        /// copied once at the first such mesh. An empty emblem drops those parts; otherwise each
        /// gets the heraldry material for the emblem and the colour as its tint.
        /// </summary>
        public static Model GetClanModel(Model basicModel, string clanEmblem, Color colour)
        {
            var pair = new Tuple<Model, string, Color>(basicModel, clanEmblem, colour);
            Model variantModel = null;
            if (ClanModelsCache.TryGetValue(pair, out variantModel))
            {
                return variantModel;
            }

            for (int lod = 0; lod < basicModel.LodCount; lod++)
            {
                List<int> toRemove = new List<int>();
                for (int part = 0; part < basicModel.GetPartCount(lod); part++)
                {
                    if (basicModel.GetMesh(lod, part).Path.ToLower().Contains("_emblem"))
                    {
                        if (variantModel == null)
                            variantModel = Assets.GetCopy<Model>(basicModel);

                        if (string.IsNullOrEmpty(clanEmblem))
                        {
                            toRemove.Add(part);
                            continue;
                        }

                        variantModel.SetMaterial(lod, part, Assets.Get<Material>("/mod/ui/heraldry/" + clanEmblem));
                        variantModel.SetTint(lod, part, colour.Value);
                    }
                }

                // Removing from the highest part index down keeps the lower indices valid.
                // Example: emblem parts 1 and 3 are removed as 3, then 1.
                toRemove.Reverse();
                toRemove.ForEach(part => variantModel.RemovePart(lod, part));
            }

            if (variantModel == null)
            {
                ClanModelsCache[pair] = basicModel;
                return basicModel;
            }

            ClanModelsCache[pair] = variantModel;
            return variantModel;
        }

        /// <summary>
        /// A dedicated server never attaches the model, so a part without a body has nothing to
        /// spawn there.
        /// </summary>
        public override void Spawn(Agent agent)
        {
            if (Game.IsDedicatedServer && BasePart.Body == null)
                return;
            

            // Always takes the variation for quality 100 of 100.
            Model model = BasePart.GetModel(StyleId, 100, 100);

            var humanAgentData = agent.Get<HumanAgentData>();
            if (humanAgentData != null)
                model = GetClanModel(model, humanAgentData.ClanEmblem, humanAgentData.ClanEmblemColour);

            // Cached clan models are handed to every caller with the same key, so CreateCopy gives
            // this agent a model of its own.
            if (BasePart.CreateCopy)
                model = Assets.GetCopy<Model>(model);

            if (!Game.IsDedicatedServer)
            {
                if (BasePart.NeedBodyAdjustment && humanAgentData.BodyMorph != null)
                    model = humanAgentData.BodyMorph.GetBodyMorphModel(model);
            }

            if (model != null && !Game.IsDedicatedServer)
                ModelId = agent.Entity.AddAnimatedModelInstance(model, BasePart.AttachmentBone,
                    Transform.Identity);

            if (BasePart.Body != null)
            {
                BodyId = agent.Entity.AddAnimatedBodyInstance(BasePart.Body, BasePart.AttachmentBone,
                    Transform.Identity, EntityBodyPhysicsMode.Replace,
                    new PhysicsObjectInteractions());
                // Records the body in the entity's AgentEntityData.Bodies under its id; Despawn
                // removes the entry again.
                agent.Entity.Get<AgentEntityData>().Bodies.Add(BodyId, AgentEntityData.EncodeBodyData(false, BasePart.AttachmentBone));
            }
            

            // A single EndUpdate flushes both attachments.
            agent.Entity.EndUpdate(EntityUpdateFlags.AnimationChange | EntityUpdateFlags.BoundingVolumeChange);
            Spawned = true;
        }

        /// <summary>
        /// Reverses Spawn: each id is removed only if it was set, then all ids are reset so that a
        /// later Spawn starts fresh.
        /// </summary>
        public override void Despawn(Agent agent)
        {
            if (!Spawned)
                return;

            if (ModelId != EntityModelId.Invalid)
                agent.Entity.RemoveModelInstance(agent.Entity.FindModelInstance(ModelId));

            if (BodyId != EntityBodyId.Invalid)
            {
                agent.Entity.RemoveBodyInstance(agent.Entity.FindBodyInstance(BodyId));

                agent.Entity.Get<AgentEntityData>().Bodies.Remove(BodyId);

                agent.Entity.EndUpdate(EntityUpdateFlags.BoundingVolumeChange);
            }

            ModelId = EntityModelId.Invalid;
            BodyId = EntityBodyId.Invalid;
            Spawned = false;
        }

        public override void SetColor(Agent agent, uint color)
        {
            if (Spawned)
                Helper.SetAttachmentColor(agent, ModelId, color);
        }

        public override void SetPhysics(Agent agent, bool passive, PhysicsObjectFlags objectFlags = PhysicsObjectFlags.Static)
        {
            if (!Spawned || BodyId == EntityBodyId.Invalid)
                return;

            var bodyInstance = agent.Entity.FindBodyInstance(BodyId);

            // Passive bodies get the Hitbox flag and active ones get no flags; both pass the agent
            // id plus one to GetObjectInteractions.
            if (passive)
            {
                agent.Entity.SetBodyInstancePhysicsInteractions(bodyInstance, PhysicsHelper.GetObjectInteractions(
                    PhysicsObjectFlags.Hitbox,
                    (uint) (agent.Id + 1), false));
            }
            else
            {
                agent.Entity.SetBodyInstancePhysicsInteractions(bodyInstance,
                    PhysicsHelper.GetObjectInteractions(PhysicsObjectFlags.None, (uint) (agent.Id + 1), false));
            }

            agent.Entity.EndUpdate(EntityUpdateFlags.PhysicsChange);
        }

        /// <summary>
        /// True only when bodyId matches the body id stored by Spawn.
        /// </summary>
        public override bool HasBody(EntityBodyId bodyId)
        {
            return BodyId == bodyId;
        }
    }
}
