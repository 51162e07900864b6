/*
 * Runs the barracks scene as a game mode, showing one dressed character at a spawn point.
 * Battle_Started builds the logic objects, takes the spawn transform from a world prop, places a
 * fixed camera and a point light, and subscribes to the barracks equipment and rotation events.
 * Each equipment change removes and respawns the display agent, fills its data from the General
 * character, and rebuilds its inventory from the current barracks equipment. Battle_Frame_Ended
 * re-applies the camera each frame, Battle_Ended unsubscribes and frees the agent, data and light,
 * and the static EnterBarracks tears down the running session and opens this mode.
 */
using System;
using System.Linq;
using BelroTo.Common.Battlegrounds;
using BelroTo.Mod.Systems;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.Barracks
{
    class BarracksGameMode : Gamemode
    {
        public BarracksGameMode()
        {
            Name = "Barracks";
        }

        /// <summary>
        /// Returns the ground-aligned spawn transform set in Battle_Started; before that call it is
        /// the field's default value.
        /// </summary>
        public Transform GetSpawnPosition()
        {
            return _spawnPointPos;
        }

        public Agent GetAgent()
        {
            return _agent;
        }

        /// <summary>
        /// Data for the displayed character, created in SpawnAgent; null means no character exists,
        /// which RotateCharacter and Battle_Ended check before using it.
        /// </summary>
        HumanAgentData _manekenData;

        /// <summary>
        /// An Id of -1 is treated as an agent already gone, so Remove is skipped for it.
        /// </summary>
        Agent _agent;

        public override void Battle_Started()
        {
            base.Battle_Started();

            SoundSystem.PlayBarracksMusic();

            // Reuses the Items instance that EnterBarracks creates just before switching to this
            // mode.
            LogicItems = My.HACK_Items;
            LogicDayNightCycle = new DayNightCycle();
            LogicCombat = new Combat();
            LogicWeaponData = new WeaponData();

            DebugMessagesManager = new DebugMessage(0.0f, 5.0f, 40, 15.0d, 2.3f, 90.0f, 1.3f);

            // First throws if no prop name contains "spawn_point", so the map must hold one; the
            // transform is turned a quarter of pi radians about Z and then aligned to the ground.
            _spawnPointPos = World.Props.First(prop => prop.Name().Contains("spawn_point")).Position.RotateZ(0.7853981633974483f);
            _spawnPointPos = TransformHelper.GetAlignedToGround(_spawnPointPos, false);

            var cameraPosProp = World.Props.FirstOrDefault(prop => prop.Name().Contains("CameraPosition"));
            if (cameraPosProp != null)
            {
                _cameraPos = cameraPosProp.Position;
            }
            else
            {
                // Fallback camera: start 3.5 units forward, 2 units left and 1.6 up from the spawn
                // point, aim at a point 1.5 above the spawn point, then shift 0.1 down and 1.2
                // left along the camera's own axes.
                var cameraPos = _spawnPointPos.Translation + _spawnPointPos.Forward * 3.5f + _spawnPointPos.Right * -2.0f +
                                new Vector3(0.0f, 0.0f, 1.6f);
                _cameraPos = new Transform(cameraPos);
                _cameraPos = _cameraPos.LookAt(_spawnPointPos.Translation + new Vector3(0.0f, 0.0f, 1.5f));
                _cameraPos = _cameraPos.Translate(-_cameraPos.Up * 0.1f + _cameraPos.Right * -1.2f);
            }

            _lightEntity = new Entity();
            
            var light = new Light
            {
                Type = LightType.Point,
                Falloff = new Vector2(1, 5)
            };
            
            // The white light instance is added and committed with the Light flag before the
            // entity is placed and attached to the scene.
            _lightEntity.AddLightInstance(light, Transform.Identity, new Rgb(255, 255, 255).ToVector4());
            _lightEntity.EndUpdate(EntityUpdateFlags.Light);
            // Places the light half a unit forward, half a unit left and 1.5 up from the spawn
            // point.
            _lightEntity.Position = _spawnPointPos.TranslateForward(0.5f).TranslateRight(-0.5f).TranslateUp(1.5f);
            _lightEntity.Scene = World.Scene;

            My.Barracks.Items.EquipmentChanged += ItemsEquipmentChanged;
            My.Barracks.RotateCharacter += RotateCharacter;
            // If items were ready before the subscription, no event will arrive, so the handler is
            // called directly to show the character at once.
            if (My.Barracks.Items.Initialized)
            {
                ItemsEquipmentChanged(this, null);
            }

        }

        public override void Battle_Ended()
        {
            Game.Message("**** >>>>>>>>>>>>>>>>>> Barracks Battle_Ended");

            // Handlers are detached first so no event can respawn an agent while teardown runs.
            My.Barracks.Items.EquipmentChanged -= ItemsEquipmentChanged;
            My.Barracks.RotateCharacter -= RotateCharacter;

            My.Barracks.Hide();

            if (_manekenData != null)
            {
                _manekenData.Remove();
                _manekenData = null;
            }

            if (_lightEntity != null)
            {
                _lightEntity.ClearLightInstances();
                _lightEntity.Dispose();
                _lightEntity = null;
            }

            if (_agent != null && _agent.Id != -1)
            {
                _agent.Remove();
                _agent = null;
            }
            
            base.Battle_Ended();
        }

        /// <summary>
        /// The angle e is applied to the agent's current position, so rotations add up across
        /// calls; it acts on the agent held by _manekenData.
        /// </summary>
        void RotateCharacter(object sender, float e)
        {


            if (_manekenData == null)
                return;

            _manekenData.Agent.Position = _manekenData.Agent.Position.RotateUp(e);
        }

        /// <summary>
        /// Sender and arguments are ignored; SpawnAgent then also removes the old data and any
        /// agent whose Id is not -1 before rebuilding the equipment.
        /// </summary>
        void ItemsEquipmentChanged(object sender, EventArgs e)
        {
            if (_manekenData != null && _agent.Valid)
            {
                _agent.Remove();
            }

            SpawnAgent(_spawnPointPos);

            ResetVisualEquipment();
        }

        public void ReSpawnAgent()
        {
            SpawnAgent(_spawnPointPos);

            ResetVisualEquipment();
        }

        /// <summary>
        /// The new data gets emblem, colour, morph and visual features from the General character
        /// before Spawn is called, so the agent appears with those values.
        /// </summary>
        void SpawnAgent(Transform pos)
        {
            if (_manekenData != null)
            {
                _manekenData.Remove();
            }
            if (_agent != null && _agent.Id != -1)
            {
                _agent.Remove();
            }

            _agent = SuperKludge.SpawnFighter(pos);

            var manekenData = _agent.CreateAndGet<HumanAgentData>();

            manekenData.ClanEmblem = My.Barracks.Characters.General.ClanEmblem;
            manekenData.ClanEmblemColour = My.Barracks.Characters.General.ClanEmblemColour;
            _manekenData = manekenData;

            manekenData.BodyMorph = new AgentBodyMorph(My.Barracks.Characters.General.Morph);
            manekenData.FeatureReferences =
                BattlegroundsPlayerData.GetDataSourceFeatures(My.Barracks.Characters.General.VisualFeatures);

            _manekenData.Spawn();
        }

        public override void BattleFirstFrame(float time)
        {
            base.BattleFirstFrame(time);

            // A new GuiManager is made on the first frame and its button clicks are routed to
            // PlaySoundEvent.
            My.Gamemode.NewGui = new GuiManager(World.Window);
            My.Gamemode.NewGui.OnButtonClickedHACK += SoundSystem.PlaySoundEvent;
        }

        public override void Battle_Frame_Ended(float time)
        {
            // Set on every frame end so the view stays pinned to _cameraPos, with depth of field
            // zeroed just after.
            Camera.ViewerPosition = _cameraPos;
            World.View?.SetCamera(_cameraPos, 50.0f, 0.05f, ManualConfig.MyConfig.CameraViewDistanceFar);

            var view = World.View;
            if (view != null)
            {
                Helper.SetDepthOfField(view, 0.0f, 0.0f, 0.0f);
            }
        }

        void ResetVisualEquipment()
        {
            // The weapon is unequipped before Clear, and IsSpawned is read before Clear so the
            // final step knows whether to show the rebuilt result.
            var inventory = _manekenData.Inventory;
            if (inventory.WeaponEquipped != null)
            {
                inventory.UnequipItem(inventory.WeaponEquipped);
            }

            var wasSpawned = inventory.IsSpawned;

            inventory.Clear();

            // Distinct stops enum members sharing a value from filling one slot twice; slots with
            // no item are skipped.
            foreach (var value in
                Enum.GetValues(typeof(EquipmentSlot)).Cast<EquipmentSlot>().Distinct())
            {
                var itemModel = My.Barracks.Items.Equipment[value];
                var item = itemModel.Item;
                if (item == null)
                    continue;

                var unlockable = item.UnlockableItem;

                var blueprint = ItemsHelper.CreateBlueprint(item.Type);
                foreach (var part in item.Parts)
                {
                    // Each part gets a random style index from Next(StylesCount - 1); for example
                    // StylesCount 4 gives 0, 1 or 2.
                    blueprint.Parts.Add(part.Iso.Part, Tuple.Create(part.Iso, _random.Next(part.Iso.StylesCount - 1)));
                }

                blueprint.CalculateItemStats();

                _manekenData.Inventory.AddItem(blueprint.CreateInstance());
            }

            // Only a character that was already visible is refreshed: each body part is despawned
            // and respawned on the agent, then the inventory is spawned.
            if (wasSpawned)
            {
                foreach (var part in _manekenData.AgentBodyParts.Values)
                {
                    part.Despawn(_manekenData.Agent);
                    part.Spawn(_manekenData.Agent);
                }
                inventory.Spawn();
            }
        }

        /// <summary>
        /// The float parameter lets this be hooked to FrameStarted, and it unhooks itself at once
        /// so it runs one time; cleanup and End come before the mode switch and map start.
        /// </summary>
        public static void EnterBarracks(float time = 00)
        {
            Game.Message("EnterBarracks");

            Game.FrameStarted -= EnterBarracks;
            BelroTo.Game.ClientCleanupOnQuit();
            BelroTo.End(false);
            My.HACK_Items = new Items();
            Gamemode.SwitchGamemode(typeof(BarracksGameMode));
            BelroTo.StartSingleplayer("MainMenu_2017");
            
            // Any stored disconnect error is formatted as "first, second" and cleared, so it is
            // shown only once.
            string errorMessage = "";
            if (BelroTo.LastNetworkDisconnectedError != null)
            {
                errorMessage = $"{BelroTo.LastNetworkDisconnectedError.Item1}, {BelroTo.LastNetworkDisconnectedError.Item2}";
                BelroTo.LastNetworkDisconnectedError = null;
            }

            // The counter rises only after onboarding was shown; OnMembershipStatusRefreshed needs
            // it to reach at least 2.
            if (ManualConfig.MyConfig.ToBattleOnboardShown)
            {
                ManualConfig.MyConfig.TimesBarracksEntered += 1;
                ManualConfig.SaveConfig();
            }

            My.Barracks.Show(errorMessage);
            
            if (ManualConfig.MyConfig.ToBattleOnboardShown)
            {
                // Checks status of battle scheduler as soon as possible so menu
                // won't show on startup if it will eventually show because of the
                // network trigger.
                My.Barracks.ClanController.RefreshMembershipStatus(OnMembershipStatusRefreshed);
            }

            // workaround for read access violation exception when previously joined military national battle
            MapLoader.SuppressUnload = false;

            if (My.Barracks.BattleSchedulerController.IsOpen() || My.Barracks.ClanController.IsOpen())
            {
                My.Barracks.ShowCharacterScreen();
            }
            
            // Users who have not seen onboarding get the matchmaking tutorial if characters are
            // ready, or a darkened screen otherwise.
            if (!ManualConfig.MyConfig.ToBattleOnboardShown)
            {
                if (My.Barracks.Characters.Initialized)
                {
                    My.Barracks.OpenMatchmakingTutorial();
                }
                else
                {
                    My.Barracks.DarkenForOnboarding();
                }
            }
        }

        /// <summary>
        /// Callback for the membership refresh; the battles screen opens only when no notification
        /// showed, the status is known, the intro was not shown and the barracks were entered at
        /// least twice.
        /// </summary>
        private static void OnMembershipStatusRefreshed()
        {
            if (My.Barracks.ClanController.CheckForNotification())
            {
                // Notification showed, so do not use it or we'll get a double,
                // blinking, hideous mess on the screen.
                return;
            }

            if (My.Barracks.ClanController.membershipStatus == null)
            {
                // Means we couldn't refresh, so we don't know whether we should
                // show or not. We'll skip it for now.
                return;
            }

            if (ManualConfig.MyConfig.BattleSchedulerIntroShown)
            {
                // User has now seen the intro scheduler
                return;
            }

            if (ManualConfig.MyConfig.TimesBarracksEntered < 2)
            {
                // Haven't gone around the loop at least twice
                return;
            }

            // OK! We should now be able to get here. Show the scheduler
            My.Barracks.ShowBattlesScreen(false);
        }

        /// <summary>
        /// One Random shared by all instances picks the part styles.
        /// </summary>
        private static readonly Random _random = new Random();
        private Transform _cameraPos;
        private Transform _spawnPointPos;
        private Entity _lightEntity;
    }
}
