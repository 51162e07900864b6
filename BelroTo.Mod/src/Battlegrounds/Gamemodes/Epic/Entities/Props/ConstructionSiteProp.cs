/*
 * Models a construction site prop whose model comes from the current stage of its BuildingAction
 * and whose build state is synced and animated. PutNetmsg and GetFromNetmsg write and read the
 * action, stage, status and progress in the same order and widths, and reading resets the
 * initialized flag. CreateEntity rebuilds the site entity. The first time it runs while the status
 * is ConstructionInProgress, it also records a start position sunk by the model's height and
 * places scaffolding entities around it. UpdateConstructionAnimation stores the progress and posts
 * it to the master server on a dedicated server. Elsewhere it recreates the site entity, then
 * moves either the scaffoldings or the site itself along Z.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;

using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Containers;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.SettingUp;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using Entity = BelroTo.Sdk.Internals.Entity;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities.Props
{
    internal class ConstructionSiteProp : EpicProp
    {
        /// <summary>
        /// _scaffoldings, _scaffoldingModels and _initialScaffoldingPosition are parallel lists
        /// filled together in CreateScaffoldings; index i of each refers to the same scaffolding.
        /// </summary>
        private readonly List<Entity> _scaffoldings = new List<Entity>();
        private readonly List<Blueprint> _scaffoldingModels = new List<Blueprint>();
        private readonly List<Vector3> _initialScaffoldingPosition = new List<Vector3>();
        /// <summary>
        /// Progress thresholds: below 0.4 scaffoldings rise, from 0.4 up to 1.0 they sink, and
        /// above 1.0 neither branch moves them.
        /// </summary>
        private readonly float _scaffoldingDescentPhaseEnd = 1.0f;
        private readonly float _scaffoldingGrowthPhaseEnd = 0.4f;

        /// <summary>
        /// Set by Initialize and cleared by GetFromNetmsg, so the next CreateEntity after a network
        /// read runs Initialize again.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// The site position lowered by the stage model's height; all progress is measured upward
        /// from here.
        /// </summary>
        private Vector3 _initialSitePosition;
        private Entity _siteEntity;
        private Blueprint _siteModel;

        public ConstructionSitePropStatus Status;

        public BuildingAction BuildingAction { get; set; }

        public byte Stage { get; set; }

        public EpicConstructionPropContainer Container { get; set; }

        public float ConstructionProgress { get; set; }

        public override PropLogicType Type => PropLogicType.ConstructionSite;

        public override bool IsSynced => true;

        public override bool IsCustomModel => true;

        /// <summary>
        /// Stage indexes BuildingAction.Stages here and in every entity method, so it must be a
        /// valid index of that list.
        /// </summary>
        public override Blueprint Blueprint => BuildingAction.Stages[Stage].Model;

        private static bool CanTransferItem(EpicCharacter character, EpicItem item)
        {
            return false;
        }

        /// <summary>
        /// Needs Container and BuildingAction to be set; resources are mapped from the container's
        /// current contents.
        /// </summary>
        public override AbstractPropDto MapDto()
        {
            return new ConstructionSitePropDto
            {
                ContainedResources = Container.Resources.Select(resource => ResourceMapper.Map(resource)).ToList(),
                Stage = Stage,
                ActionId = BuildingAction.Id,
                Progress = ConstructionProgress,
            };
        }

        /// <summary>
        /// Reads the fields in the order PutNetmsg writes them, with the same width and float-range
        /// arguments; the action is looked up in BuildingActions by the local id that was read. Any
        /// change to one method must be made in the other.
        /// </summary>
        public override void GetFromNetmsg(Message message)
        {
            BuildingAction = EpicTypesClasses.Self.BuildingActions[message.TakeInt(16)];
            Stage = message.TakeByte(4);
            Status = (ConstructionSitePropStatus) message.TakeInt(3);
            ConstructionProgress = message.TakeFloat(32, 0f, 0.01f);
            _initialized = false;
        }

        public override void PutNetmsg(Message message)
        {
            message.PutInt(BuildingAction.LocalId, 16);
            message.PutByte(Stage, 4);
            message.PutInt((int) Status, 3);
            message.PutFloat(ConstructionProgress, 32, 0f, 0.01f);
        }

        public override Entity CreateVisualEntity(Transform transform)
        {
            return SuperKludge.CreateVisualEntityFromBlueprint(BuildingAction.Stages[Stage].Model, transform);
        }

        /// <summary>
        /// Always recreates the site entity. Initialize runs only when not yet initialized and the
        /// status is ConstructionInProgress, so a site in any other status gets no start position
        /// and no scaffoldings.
        /// </summary>
        public override Entity CreateEntity(Transform transform)
        {
            var site = CreateEntityInternal(transform);
            if (!_initialized &&
                Status == ConstructionSitePropStatus.ConstructionInProgress)
            {
                Initialize(site, BuildingAction.Stages[Stage].Model);
            }

            return site;
        }

        /// <summary>
        /// Removes the previously tracked site entity before creating a kinematic one from the
        /// current stage model, so at most one site entity is tracked.
        /// </summary>
        private Entity CreateEntityInternal(Transform transform)
        {
            if (_siteEntity != null)
            {
                SuperKludge.RemoveEntity(_siteEntity);
                _siteEntity = null;
            }

            var site = SuperKludge.CreateEntityFromPropBlueprint(
                BuildingAction.Stages[Stage].Model,
                transform,
                EntityBodyPhysicsMode.Kinematic);

            // On a non-dedicated game, a null result is retried once with the same arguments;
            // whatever comes back, even null, is stored.
            if (!Game.IsDedicatedServer && site == null)
            {
                site = SuperKludge.CreateEntityFromPropBlueprint(
                    BuildingAction.Stages[Stage].Model,
                    transform,
                    EntityBodyPhysicsMode.Kinematic);
            }

            _siteEntity = site;

            return site;
        }

        private void Initialize(Entity site, Blueprint model)
        {
            _initialized = true;
            _siteEntity = site;
            _siteModel = model;

            // For an unrotated site with model height 4 at Z 10, the start Z is 6; progress 0 then
            // shows the site fully sunk and progress 1 brings it back to Z 10.
            _initialSitePosition = site.Position.TranslateZ(-model.PhysicsBoundingVolume.Size.Z).Translation;
            // Scaffoldings are built only when none exist, so re-running Initialize after
            // GetFromNetmsg does not duplicate them.
            if (_scaffoldings.Count == 0)
            {
                CreateScaffoldings();
            }
        }

        /// <summary>
        /// For each entry, offsets the start site position, aligns that point to the ground and
        /// creates a kinematic entity from the named blueprint. It then lowers the entity by its
        /// own model height and records that lowered position as its zero point.
        /// </summary>
        private void CreateScaffoldings()
        {
            Game.Message("CreateScaffoldings");
            var scaffoldings = FakeScaffolding();
            foreach (var scaffolding in scaffoldings)
            {
                var scaffoldingPosition =
                    new Transform(_initialSitePosition).Translate(scaffolding.Offset.Translation);

                var blueprint = Assets.Get<Blueprint>(scaffolding.Name);

                var entity = SuperKludge.CreateEntityFromPropBlueprint(
                    blueprint,
                    TransformHelper.GetAlignedToGround(scaffoldingPosition),
                    EntityBodyPhysicsMode.Kinematic
                );

                _scaffoldings.Add(entity);
                _scaffoldingModels.Add(blueprint);

                var transform = entity.Position.TranslateZ(-blueprint.PhysicsBoundingVolume.Size.Z);
                entity.Position = transform;
                _initialScaffoldingPosition.Add(transform.Translation);
            }
        }

        /// <summary>
        /// Returns six fixed entries that share one blueprint and differ only in offset.
        /// </summary>
        private List<EpicScaffolding> FakeScaffolding()
        {
            var scaffoldings = new List<EpicScaffolding>
            {
                new EpicScaffolding
                {
                    Name = "/mod/props/scaffolding_2/scaffolding_1_5",
                    Offset = new Transform(new Vector3(-1, -1, 0))
                },
                new EpicScaffolding
                {
                    Name = "/mod/props/scaffolding_2/scaffolding_1_5",
                    Offset = new Transform(new Vector3(2, 5, 0))
                },
                new EpicScaffolding
                {
                    Name = "/mod/props/scaffolding_2/scaffolding_1_5",
                    Offset = new Transform(new Vector3(0, -5, 0))
                },
                new EpicScaffolding
                {
                    Name = "/mod/props/scaffolding_2/scaffolding_1_5",
                    Offset = new Transform(new Vector3(5, 0, 0))
                },
                new EpicScaffolding
                {
                    Name = "/mod/props/scaffolding_2/scaffolding_1_5",
                    Offset = new Transform(new Vector3(1, -15, 0))
                },
                new EpicScaffolding
                {
                    Name = "/mod/props/scaffolding_2/scaffolding_1_5",
                    Offset = new Transform(new Vector3(10, -5, 0))
                }
            };

            return scaffoldings;
        }

        private void ProcessSiteWithScaffoldings(float progress, bool isFinished)
        {
            // Growth: Z becomes start Z plus height times k, with k capped at 1. For progress 0.2
            // and i 0, k is 0.2/0.4*1 + e^(0.2-1), about 0.5 + 0.449 = 0.949. For i 1 the first
            // term alone is 1, so later scaffoldings reach full height sooner.
            if (progress < _scaffoldingGrowthPhaseEnd)
                for (int i = 0; i < _scaffoldings.Count; i++)
                {
                    var transform = _scaffoldings[i].Position;
                    var height = _scaffoldingModels[i].PhysicsBoundingVolume.Size.Z;

                    double k = Math.Min(1, progress / _scaffoldingGrowthPhaseEnd * (i + 1) + Math.Exp(progress - 1.0f));
                    Game.Message(
                        $" h for {i} scaff is {height}");
                    Game.Message($" k for {i} scaff is {k}");

                    var newTranslation = transform.Translation;
                    newTranslation.Z = _initialScaffoldingPosition[i].Z + _scaffoldingModels[i].PhysicsBoundingVolume.Size.Z * (float) k;
                    _scaffoldings[i].Position = transform.ReplaceTranslation(newTranslation);
                }
            else if (progress <= _scaffoldingDescentPhaseEnd)
            {
                // Descent: k averages the linear falloff 1 - progress with e^(-progress/(i+1)). At
                // progress 1.0, i 0 gives (0 + 0.368)/2 ≈ 0.18 and i 1 gives (0 + 0.607)/2 ≈ 0.30,
                // so earlier scaffoldings sink further.
                for (int i = 0; i < _scaffoldings.Count; i++)
                {
                    var transform = _scaffoldings[i].Position;
                    var height = _scaffoldingModels[i].PhysicsBoundingVolume.Size.Z;
                    double k = Math.Min(1,
                        ((-progress / _scaffoldingDescentPhaseEnd + 1.0f) + Math.Exp(-progress / (i + 1))) / 2f);
                    Game.Message(
                        $" h for {i} scaff is {height}");
                    Game.Message($" k for {i} scaff is {k}");

                    var newTranslation = transform.Translation;
                    newTranslation.Z = _initialScaffoldingPosition[i].Z + _scaffoldingModels[i].PhysicsBoundingVolume.Size.Z * (float) k;
                    _scaffoldings[i].Position = transform.ReplaceTranslation(newTranslation);
                }
            }

            // When finished, removes every scaffolding entity and the site entity and empties
            // _scaffoldings. Later updates therefore take the path without scaffoldings, which
            // returns early because _siteEntity is now null.
            if (isFinished)
            {
                Game.Message("RemoveEntity Scaffoldings");
                for (int i = 0; i < _scaffoldings.Count; i++)
                {
                    SuperKludge.RemoveEntity(_scaffoldings[i]);
                    _scaffoldings[i] = null;
                }

                _scaffoldings.Clear();
                SuperKludge.RemoveEntity(_siteEntity);
                _siteEntity = null;
            }
        }

        /// <summary>
        /// Raises the site from the start Z by model height times progress; for example, height 4
        /// and progress 0.25 puts it 1 above the start. Does nothing until Initialize has set both
        /// fields.
        /// </summary>
        private void ProcessSiteWithoutScaffoldings(float progress, bool isFinished)
        {
            if (_siteEntity == null || _siteModel == null)
            {
                return;
            }
            var transform = _siteEntity.Position.Translation;
            transform.Z = _initialSitePosition.Z + _siteModel.PhysicsBoundingVolume.Size.Z * progress;
            _siteEntity.Position = _siteEntity.Position.ReplaceTranslation(transform);
        }

        public void UpdateConstructionAnimation(float progress, bool isFinished = false)
        {
            Game.Message($"UpdateConstructionAnimation progress {progress}");
            // Stored first so that MapDto and PutNetmsg carry the new value.
            ConstructionProgress = progress;
            // Only a dedicated server reports progress to the master server, keyed by the prop's
            // grid tile id.
            if (Game.IsDedicatedServer)
            {
                var dto = new ConstructionSiteProgressUpdateDto
                {
                    PropId = PropObjectMapper.GridTileId(PropObject),
                    Progress = progress
                };
                My.Gamemode.MasterServer.SerializeAndPost("api/Construction/UpdateConstructionSiteProgress", dto,
                    null, null);
            }

            // On other games the site entity is rebuilt from the current stage at its current,
            // already animated position, replacing the old one.
            if (!Game.IsDedicatedServer && _siteEntity != null)
            {
                CreateEntityInternal(_siteEntity.Position);
            }

            // Scaffoldings, when any exist, take over the animation; otherwise the site itself is
            // moved.
            if (_scaffoldings.Count != 0)
            {
                ProcessSiteWithScaffoldings(progress, isFinished);
                return;
            }

            ProcessSiteWithoutScaffoldings(progress, isFinished);
        }
    }
}
