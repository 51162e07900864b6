/*
 * Describes a buildable structure, with its blueprint, wood and stone costs, construction time and
 * scaffolding pieces, and plays its construction as prop animations. Both construct methods spawn
 * the main prop and sink it below its final transform. They then animate it back up while
 * scaffolding pieces rise in turn. RemoveScaffolding and RemoveEntity later push the scaffolding
 * down out of sight. Construct also adds a wireframe copy that lasts the whole construction time.
 * ConstructByServer spawns scaffolding as animated entities and records them in the server's
 * EpicConstruction.Scaffolds, and RemoveEntity drops them from that list.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Server;
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
    using global::BelroTo.Sdk.Internals;
    using global::BelroTo.Sdk.Logging;

    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class EpicBlueprint
    {
        /// <summary>
        /// Read through the static EpicMode server on every access, so any caller of this needs
        /// that server object to exist.
        /// </summary>
        private static EpicConstruction EpicConstruction => BelroTo.EpicMode.Server.EpicConstruction;
        private static PropAnimation LogicPropAnimation => BelroTo.Game.LogicPropAnimation;
        public int Group;

        public int UpgradeTo;

        public List<EpicBlueprintScaffolding> Scaffoldings = new List<EpicBlueprintScaffolding>();

        public Blueprint Blueprint;

        public int WoodCost;

        public int StoneCost;

        public float ConstructionTime;

        /// <summary>
        /// The given transform is the finished placement; the prop is moved below it at once and
        /// animated up to it.
        /// </summary>
        internal Prop Construct(Transform transform)
        {
            Prop mainProp = SuperKludge.SpawnProp(transform, Blueprint);
            Transform basePos = mainProp.Position;
            Transform mainPos = basePos;
            // Sinks the prop by 1.5 times the top of its physics bounds, e.g. a Max.Z of 4 puts it
            // 6 units below its final place.
            basePos = basePos.TranslateZ(-mainProp.Blueprint.PhysicsBoundingVolume.Max.Z * 1.5f);
            mainProp.Position = basePos;

            if (this.Scaffoldings != null)
            {
                List<EpicBlueprintScaffolding> epicBlueprintScaffoldings = this.Scaffoldings;
                int count = epicBlueprintScaffoldings.Count();
                for (int index = 0; index < count; index++)
                {
                    Transform offset = epicBlueprintScaffoldings[index].Offset;
                    Prop scaffoldingProp = SuperKludge.SpawnProp(basePos.Parent(offset), epicBlueprintScaffoldings[index].Name);
                    // Each piece rises over half the construction time split evenly between
                    // pieces; with 30 s and 3 pieces each takes 5 s, delays are 0, 5 and 10, and
                    // the last delays are 25, 20 and 15, so every piece's delays plus rise sum to
                    // 30.
                    float scaffoldingAnimationTime = (ConstructionTime) * 0.5f / count;
                    float scaffoldingDelay = index * (scaffoldingAnimationTime);
                    float scaffolding2Delay = ConstructionTime - scaffoldingDelay - scaffoldingAnimationTime;
                    // Each piece starts at its offset from the sunken base and moves to the same
                    // offset from the final position; RemoveScaffolding runs when it finishes.
                    LogicPropAnimation.SetAnimation(scaffoldingProp, scaffoldingAnimationTime, mainPos.Parent(offset), 0.5f, null, 0f, true, this.RemoveScaffolding, scaffoldingDelay, scaffolding2Delay);
                }

                // The main prop waits 30% of the time and then rises over the next 60%; with 30 s
                // it moves from 9 s to 27 s.
                LogicPropAnimation.SetAnimation(mainProp, ConstructionTime * 0.6f, mainPos, 1, null, 0f, true, null, ConstructionTime * 0.3f, 0f);
                Engine.Log(LogType.Message, $"{mainPos.Translation} {Helper.Name(mainProp)}");
            }
            else
            {
                // Without scaffolding, ConstructionTime is forced to 30. Matching prop names get a
                // zero-length move after a 30 s delay and return before any wireframe copy is
                // made.
                if (Helper.Name(mainProp).Contains("pole") || Helper.Name(mainProp).Contains("barrel") || Helper.Name(mainProp).Contains("tradegood") || Helper.Name(mainProp).Contains("barrel") || Helper.Name(mainProp).Contains("rock_pile"))
                {
                    this.ConstructionTime = 30f;
                    LogicPropAnimation.SetAnimation(mainProp, 0, mainPos, 1, null, 0f, true, null, this.ConstructionTime, 0f);
                    return mainProp;
                }
                this.ConstructionTime = 30f;
                LogicPropAnimation.SetAnimation(mainProp, this.ConstructionTime * 0.6f, mainPos, 1, null, 0f, true, null, this.ConstructionTime * 0.3f, 0f);
            }

            // A wireframe-coloured copy sits at the final position for the full construction time,
            // then RemoveEntity moves it away.
            Prop copyProp = SuperKludge.SpawnProp(mainPos, Helper.Name(mainProp));
            Helper.GetAllMeshes(copyProp.Entity);
            Helper.SetMaterial(copyProp.Entity, Assets.Get<Material>("wireframe"));
            Helper.SetColor(copyProp.Entity, 0x01D1F4FF, -1);
            LogicPropAnimation.SetAnimation(copyProp, this.ConstructionTime, mainPos, 1, null, 0f, true, this.RemoveEntity, 0f, 0f);
            
            return mainProp;
        }

        /// <summary>
        /// Server counterpart of Construct: it reads bounds and names from Blueprint directly,
        /// creates scaffolding as animated-physics entities and makes no wireframe copy.
        /// </summary>
        internal Prop ConstructByServer(Transform transform)
        {
            Prop mainProp = SuperKludge.SpawnProp(transform, Blueprint);
            Transform basePos = mainProp.Position;
            Transform mainPos = basePos;
            basePos = basePos.TranslateZ(-Blueprint.PhysicsBoundingVolume.Max.Z * 1.5f);
            mainProp.Position = basePos;

            if (Scaffoldings != null)
            {
                List<EpicBlueprintScaffolding> epicBlueprintScaffoldings = this.Scaffoldings;
                int count = epicBlueprintScaffoldings.Count();
                for (int index = 0; index < count; index++)
                {
                    Transform offset = epicBlueprintScaffoldings[index].Offset;
                    Entity scaffoldingEntity = SuperKludge.CreateEntityFromPropTemplate(epicBlueprintScaffoldings[index].Name, basePos.Parent(offset), EntityBodyPhysicsMode.Animated);
                    // Tracked so that RemoveEntity can drop each piece from the list once its
                    // removal animation ends.
                    EpicConstruction.Scaffolds.Add(scaffoldingEntity);
                    float scaffoldingAnimationTime = (ConstructionTime) * 0.5f / count;
                    float scaffoldingDelay = index * (scaffoldingAnimationTime);
                    float scaffolding2Delay = ConstructionTime - scaffoldingDelay - scaffoldingAnimationTime;
                    LogicPropAnimation.SetAnimation(scaffoldingEntity, scaffoldingAnimationTime, mainPos.Parent(offset), 0.5f, null, 0f, true, this.RemoveScaffolding, scaffoldingDelay, scaffolding2Delay);
                }

                LogicPropAnimation.SetAnimation(mainProp, ConstructionTime * 0.6f, mainPos, 1, null, 0f, true, null, ConstructionTime * 0.3f, 0f);
                Engine.Log(LogType.Message, $"{mainPos.Translation} {Blueprint.Path}");
            }
            else
            {
                if (Blueprint.Path.Contains("pole") || Blueprint.Path.Contains("barrel") || Blueprint.Path.Contains("tradegood") || Blueprint.Path.Contains("barrel") || Blueprint.Path.Contains("rock_pile"))
                {
                    this.ConstructionTime = 30f;
                    LogicPropAnimation.SetAnimation(mainProp, 0, mainPos, 1, null, 0f, true, null, this.ConstructionTime, 0f);
                    return mainProp;
                }
                this.ConstructionTime = 30f;
                LogicPropAnimation.SetAnimation(mainProp, this.ConstructionTime * 0.6f, mainPos, 1, null, 0f, true, null, this.ConstructionTime * 0.3f, 0f);
            }

            return mainProp;
        }

        /// <summary>
        /// Runs after a scaffold finishes. It lowers the scaffold over 3 s to 15 units below its
        /// ground-aligned position, then hands it to RemoveEntity.
        /// </summary>
        private void RemoveScaffolding(Entity entity, bool arg2)
        {
            Transform pos = TransformHelper.GetAlignedToGround(entity.Position, true).TranslateZ(-15);
            LogicPropAnimation.SetAnimation(entity, 3, pos, 1, null, 0f, true, this.RemoveEntity, 0f, 0);
        }

        /// <summary>
        /// Moves the entity another 15 units down rather than destroying it. It also forgets it if
        /// it is a tracked scaffold.
        /// </summary>
        private void RemoveEntity(Entity e, bool arg2)
        {
            e.Position = e.Position.TranslateZ(-15);

            if(EpicConstruction.Scaffolds.Contains(e))
            {
                EpicConstruction.Scaffolds.Remove(e);
            }
        }
    }
}
