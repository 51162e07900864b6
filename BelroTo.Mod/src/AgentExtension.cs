/*
 * Gives agents typed per-agent data and a torch. The typed data is stored in Agent.UserData, which
 * Get reads back. CreateAndGet builds the data object, links it to its agent and stores it.
 * AddTorch adds a torch model and an enlarged flame model to the agent's entity, plus a point
 * light on a separate entity. It records all of these as one entry in Torches.AgentTorches, and
 * the agent's presence in that list stops a second torch being added.
 */
using BelroTo.Sdk.Internals;
using System;
using System.Linq;

namespace BelroTo.Mod
{
    /// <summary>
    /// Extensions to help get our agent specific user data from our Agent class.
    /// </summary>
    static class AgentExtension
    {
		/// <summary>
		/// Casts UserData to T with no type check, so a caller must ask for the type that was
		/// actually stored.
		/// </summary>
		public static T Get<T>(this Agent agent) where T : AgentData
		{
			return (T)agent.UserData;
		}

        /// <summary>
        /// Throws if data is already present, so each agent holds at most one data object, linked
        /// back to it through AssignAgent.
        /// </summary>
        public static T CreateAndGet<T>(this Agent agent) where T : AgentData, new()
        {
            if (agent.UserData != null)
                throw new Exception("User data already exists");

			T agentData = new T();
			agentData.AssignAgent(agent);
			agent.UserData = agentData;
			return agentData;
		}

        public static void AddTorch(this Agent agent)
        {
            // Item3 of each entry is the agent, so a second call for the same agent adds nothing.
            if (Torches.AgentTorches.Any(x => x.Item3 == agent))
                return;

            var equipmentMaterial = Assets.Get<Material>("/core/default");

            Model modelTorch = Assets.Get<Model>("/mod/equipment/tools/torch/torch");
            // The vertices scaled below belong to the mesh returned by GetCopy, not to the asset
            // fetched inside the call.
            Mesh meshTorchFlame = Assets.GetCopy<Mesh>(Assets.Get<Mesh>("/mod/props/torch/torch_flame2"));
            EntityModelId flameId = EntityModelId.Invalid;
            // Each vertex is read, scaled by 1.3 about the mesh origin and stored back at the same
            // index; for example, (1, 2, 0) becomes (1.3, 2.6, 0).
            for (int j = 0; j < meshTorchFlame.Vertices.Count; j++)
            {
                var vertice = meshTorchFlame.Vertices[j];
                vertice.Position.X *= 1.3f;
                vertice.Position.Y *= 1.3f;
                vertice.Position.Z *= 1.3f;
                meshTorchFlame.Vertices[j] = vertice;
            }
            meshTorchFlame.EndUpdate();
            Model modelFlame = new Model();
            modelFlame.AddLod(new Vector2(0, 1000000));
            modelFlame.AddPart(0, meshTorchFlame, equipmentMaterial, 4294967295);
            meshTorchFlame.EndUpdate(MeshUpdateFlags.WeightsChanged);
            modelFlame.EndUpdate();

            // The light sits on its own entity placed at the logic camera's position, not on the
            // agent, with a falloff of 0 to 30.
            Entity _torchEntity = new Entity();
            var _torchLight = new Light
            {
                Type = LightType.Point,
                Falloff = new Vector2(0, 30),
            };
            var _torchLigthInstanceId = _torchEntity.AddLightInstance(_torchLight, Transform.Identity, new Rgb(9, 8, 6).ToVector4());
            _torchEntity.EndUpdate(EntityUpdateFlags.AttributeLight);
            _torchEntity.Position = BelroTo.Game.LogicCamera.Position();
            _torchEntity.Scene = World.Scene;

            // Both models attach to the agent's entity with the same second argument, 13, raised
            // 0.55 on Y; the flame is also rotated by -π/2.
            flameId = agent.Entity.AddAnimatedModelInstance(modelTorch, 13, new Transform(new Vector3(0f, 0.55f, 0f)));
            var torchId = agent.Entity.AddAnimatedModelInstance(modelFlame, 13,
                Transform.Identity.RotateRight(-Mathf.PI / 2).TranslateY(0.55f));

            // Code reading AgentTorches depends on this element order: light entity, light id,
            // agent, flame model, then the two model instance ids.
            Torches.AgentTorches.Add(new Tuple<Entity, EntityLightId, Agent, Model, EntityModelId, EntityModelId>(_torchEntity, _torchLigthInstanceId, agent, modelFlame, flameId, torchId));
        }
    }


}
