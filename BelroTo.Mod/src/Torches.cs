using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Torches lit in the scene: the ones agents carry (added by AgentExtension.AddTorch) and
    /// standing torches placed at a position (the movie tool's torch rows).
    /// </summary>
    internal static class Torches
    {
        /// <summary>
        /// Light entity, its light id, the carrying agent, the flame model and the two model ids
        /// on the agent's entity.
        /// </summary>
        public static List<Tuple<Entity, EntityLightId, Agent, Model, EntityModelId, EntityModelId>> AgentTorches =
            new List<Tuple<Entity, EntityLightId, Agent, Model, EntityModelId, EntityModelId>>();

        private static readonly List<Entity> _placedTorches = new List<Entity>();

        /// <summary>
        /// Places a torch with the same point light as a carried one; returns its entity.
        /// </summary>
        public static Entity AddTorch(Transform position)
        {
            Entity torch = new Entity();
            torch.AddModelInstance(Assets.Get<Model>("/mod/equipment/tools/torch/torch"), Transform.Identity);
            var light = new Light
            {
                Type = LightType.Point,
                Falloff = new Vector2(0, 30),
            };
            torch.AddLightInstance(light, new Transform(new Vector3(0f, 0f, 0.55f)), new Rgb(9, 8, 6).ToVector4());
            torch.EndUpdate(EntityUpdateFlags.AttributeLight);
            torch.Position = position;
            torch.Scene = World.Scene;
            _placedTorches.Add(torch);
            return torch;
        }

        /// <summary>
        /// Puts out every torch: the placed ones and the ones agents carry.
        /// </summary>
        public static void RemoveTorches()
        {
            foreach (var torch in _placedTorches.ToList())
            {
                RemoveTorches(torch);
            }
            foreach (var torch in AgentTorches.ToList())
            {
                RemoveTorches(torch.Item3);
            }
        }

        /// <summary>
        /// Takes the torch away from the agent: its light entity and both models.
        /// </summary>
        public static void RemoveTorches(Agent agent)
        {
            foreach (var torch in AgentTorches.Where(x => x.Item3 == agent).ToList())
            {
                torch.Item1.Scene = null;
                if (agent.Valid)
                {
                    // Later instances first, so the index of the other one stays valid.
                    foreach (var index in new[] { agent.Entity.FindModelInstance(torch.Item5), agent.Entity.FindModelInstance(torch.Item6) }.OrderByDescending(i => i))
                    {
                        if (index >= 0)
                        {
                            agent.Entity.RemoveModelInstance(index);
                        }
                    }
                }
                AgentTorches.Remove(torch);
            }
        }

        public static void RemoveTorches(Entity torch)
        {
            torch.Scene = null;
            _placedTorches.Remove(torch);
        }
    }
}
