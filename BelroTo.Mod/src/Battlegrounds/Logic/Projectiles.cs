/*
 * Handles choosing and counting arrows or bolts for bow and crossbow users. On a client with a
 * window, it builds a HUD widget and runs two per-frame callbacks. One keeps the widget showing
 * the current pack. The other turns the four mapped arrow-type keys into a projectile-group index
 * and asks the server to select it. The server checks the index, applies it and replies with the
 * selected index and per-group counts; ShootProjectile sends that same sync after taking one
 * projectile away. The client's reply handler overwrites its counts and selection, so the local
 * choice changes only when the server answers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Gui;
using BelroTo.Mod;
using BelroTo.Mod.Gui1.Controls.Hud;

namespace BelroTo.Mod.Battlegrounds.Logic
{
    using MyPlayer = Sdk.Internals.Network.Network;
    using MyAgent = Sdk.Internals.Agent;

    public class Projectiles
    {
        /// <summary>
        /// Stays null on dedicated servers and hidden windows, where the constructor returns before
        /// building it. The frame callbacks that use it are registered only after it exists.
        /// </summary>
        private readonly ProjectilesWidget _projectiles;

        /// <summary>
        /// Both actions are static and reassigned by every construction. The nested handlers read
        /// SynchronizeProjectiles, so a Projectiles must be constructed before any message arrives.
        /// </summary>
        private static AbstractNetmsgAction SelectProjectile;
        public static AbstractNetmsgAction SynchronizeProjectiles;

        public Projectiles()
        {
            // Created before the early return so that server-side instances have the actions too.
            SelectProjectile = new SelectProjectileNetworkAction();
            SynchronizeProjectiles = new SynchronizeProjectilesNetworkAction();

            if (Sdk.Internals.Game.IsDedicatedServer || BelroTo.HiddenWindow)
                return;

            _projectiles = new ProjectilesWidget();
            _projectiles.Visible = false;
            _projectiles.Position = new Point(50, 150);
            _projectiles.Anchor = AnchorStyle.Left | AnchorStyle.Top;
            // In tutorial mode the widget is built but never added to the GUI, though the frame
            // callbacks still update it.
            if (!Gamemode.ModeIsTutorial())
                My.Gamemode.NewGui.Add(_projectiles);

            // Make sure we always update our widget
            BattleEvent.BattleFrameStarted(ClientInput);
            BattleEvent.BattleFrameStarted(UpdateProjectilesWidget);
        }
        
        /// <summary>
        /// Hides the widget unless the local agent is valid, alive, has a pack equipped and is in
        /// bow or crossbow combat. Because &amp;&amp; binds tighter than ||, the two type tests
        /// together mean "neither bow nor crossbow".
        /// </summary>
        public void UpdateProjectilesWidget(float time)
        {
            if (MyPlayer.MyPlayer == null)
                return;

            MyAgent agent = MyPlayer.MyPlayer.Agent;
            if (agent == null || !agent.Valid || agent.IsDead || agent.Get<HumanAgentData>().Inventory.ProjectilePackEquipped == null || 
                agent.Get<HumanAgentData>().Combat.SpecificCombat.GetType() != typeof(Combat.Ranged.BowCombat.BowAgentCombat) 
                && agent.Get<HumanAgentData>().Combat.SpecificCombat.GetType() != typeof(Combat.Ranged.CrossbowCombat.CrossbowAgentCombat))
            {
                _projectiles.Visible = false;
                return;
            }

            // Bow combat shows arrows. The only other combat that reaches here is crossbow, which
            // shows bolts.
            _projectiles.Update(agent.Get<HumanAgentData>().Inventory.ProjectilePackEquipped,
                agent.Get<HumanAgentData>().Inventory.SelectedProjectile,
                agent.Get<HumanAgentData>().Combat.SpecificCombat.GetType() == typeof(Combat.Ranged.BowCombat.BowAgentCombat)
                    ? ProjectileType.Arrows
                    : ProjectileType.Bolts,
                agent.Get<HumanAgentData>().Inventory);
            _projectiles.Visible = true;
        }

        /// <summary>
        /// Runs every frame on the client and turns a slot key press into a selection request. It
        /// applies nothing locally except an idle reset.
        /// </summary>
        private void ClientInput(float time)
        {
            if (MyPlayer.MyPlayer == null)
                return;

            // Key presses are ignored while the voice or emote command menus are open.
            if (BelroTo.Game.VoiceCommands != null && BelroTo.Game.VoiceCommands.Open)
                return;
            if (BelroTo.Game.EmoteCommands != null && BelroTo.Game.EmoteCommands.Open)
                return;

            // If the healthbar logic is disabled, the widget is hidden and input is dropped.
            if (BelroTo.Game.LogicHealthbar?.Disabled ?? false)
            {
                _projectiles.Visible = false;
                return;
            }

            MyAgent agent = MyPlayer.MyPlayer.Agent;
            if (agent == null)
                return;

            if (agent.Get<HumanAgentData>().Inventory.ProjectilePackEquipped == null)
                return;

            if (agent.Get<HumanAgentData>().Combat.SpecificCombat.GetType() != typeof(Combat.Ranged.BowCombat.BowAgentCombat)
                && agent.Get<HumanAgentData>().Combat.SpecificCombat.GetType() != typeof(Combat.Ranged.CrossbowCombat.CrossbowAgentCombat))
                return;

            int slot = -1;
            // Holding either shift blocks selection. If several keys are clicked in one frame, the
            // later checks win, so the highest slot is kept.
            if (!InputHandler.KeyDown(Sdk.Internals.KeyCode.RShiftKey) && !InputHandler.KeyDown(Sdk.Internals.KeyCode.LShiftKey))
            {
                if (MappedInputHandler.KeyClicked(MappedInputKey.Arrow_Type_1))
                    slot = 1;
                if (MappedInputHandler.KeyClicked(MappedInputKey.Arrow_Type_2))
                    slot = 2;
                if (MappedInputHandler.KeyClicked(MappedInputKey.Arrow_Type_3))
                    slot = 3;
                if (MappedInputHandler.KeyClicked(MappedInputKey.Arrow_Type_4))
                    slot = 4;
            }

            if (slot == -1)
                return;

            Dictionary<int, ProjectileGroupInstance> projectiles = agent.Get<HumanAgentData>().Inventory.ProjectilePackEquipped
                .Projectiles;
            // Early out when the slot is beyond the pack size. Slots within the size can still
            // find nothing, because only groups of the matching type count; that case ends at
            // index == -1.
            if (slot > projectiles.Count)
                return;

            int index = -1;
            WeaponType weaponType = agent.Get<HumanAgentData>().WeaponType;
            // The type here comes from WeaponType, while the checks above use the combat class.
            ProjectileType pt = weaponType == WeaponType.Bow
                ? ProjectileType.Arrows
                : ProjectileType.Bolts;
            int leftSlot = 0;
            // Counts only groups of type pt, in dictionary enumeration order. Example: keys 0
            // arrows, 1 bolts, 2 arrows with a bow; slot 2 skips key 1 and lands on key 2.
            foreach (KeyValuePair<int, ProjectileGroupInstance> pair in projectiles)
            {
                if (pair.Value.Type.Type != pt)
                    continue;
                leftSlot++;
                if (leftSlot != slot)
                    continue;
                index = pair.Key;
                break;
            }
            if (index == -1)
                return;

            ProjectileGroupInstance item = agent.Get<HumanAgentData>().Inventory.ProjectilePackEquipped.Projectiles[index];
            // Picking the group already selected does nothing and plays no sound.
            if (agent.Get<HumanAgentData>().Inventory.SelectedProjectile == item)
                return;

            // The sound plays before the type check below. That check fails only when the weapon
            // is neither bow nor crossbow, since the loop already matched the group to pt.
            SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_player_switch_ammo_type"].GetSound());

            if ((item.Type.Type == ProjectileType.Arrows && weaponType != WeaponType.Bow) ||
                (item.Type.Type == ProjectileType.Bolts && weaponType != WeaponType.Crossbow))
                return;

            // Resets the ranged combat to idle on the client; the server does the same when it
            // applies the selection.
            agent.Get<HumanAgentData>().Combat.SpecificCombat.SetIdleAction(0, true);

            SelectProjectile.SendToServer(index);
        }

        /// <summary>
        /// Overwrites the count of each listed group. Each key must already exist in the pack, or
        /// the dictionary indexer throws.
        /// </summary>
        private static void UpdateProjectilesAmount(Dictionary<int, int> amount, ProjectilePackInstance projectiles)
        {
            foreach (KeyValuePair<int, int> pair in amount)
            {
                projectiles.Projectiles[pair.Key].Number = pair.Value;
            }
        }

        /// <summary>
        /// Called if an agent shoots a projectile. Decrements the selected projectile amount
        /// and sets the item to use.
        /// </summary>
        public void ShootProjectile(Sdk.Internals.Network.Player player)
        {
            // A null player or agent leaves inventory null, and the check below then skips
            // everything.
            MyAgent agent = player?.Agent;
            AgentItems inventory = agent?.Get<HumanAgentData>().Inventory;

            // Tutorial mode never uses up projectiles.
            if (Gamemode.ModeIsTutorial())
                return;

            if (inventory?.SelectedProjectile != null)
            {
                // Takes one from the selected group and marks it as in use on this side. The
                // client repeats the in-use step when the sync arrives with inUse true.
                inventory.SelectedProjectile.Number--;
                inventory.SetProjectileInUse(inventory.SelectedProjectile);

                // When the group runs out, it switches to the first group with stock of the type
                // given by the ranged weapon: bolts for a crossbow, otherwise arrows. If no group
                // has stock, the selection becomes null.
                if (inventory.SelectedProjectile.Number == 0)
                {
                    ProjectileType projType = ProjectileType.Arrows;
                    if (inventory.RangedWeapon != null && inventory.RangedWeapon.WeaponType == WeaponType.Crossbow)
                    {
                        projType = ProjectileType.Bolts;
                    }
                    
                    inventory.SelectedProjectile = agent.Get<HumanAgentData>().Inventory.ProjectilePackEquipped
                        .Projectiles.Values.FirstOrDefault(p => (p.Number > 0) && (p.Type.Type == projType));
                }
                
                // Sent only to the shooter's client. The index is worked out after any fallback
                // above, and true tells the client a shot was fired.
                SynchronizeProjectiles.SendToClient(player, Helper.ProjectilesIndex(inventory.ProjectilePackEquipped, agent.Get<HumanAgentData>()),
                    Helper.ProjectilesAmount(inventory.ProjectilePackEquipped), true);
            }
        }
        
        /// <summary>
        /// Client -> Server
        /// 
        /// This network message is used to change a projectile group type.
        /// </summary>
        private class SelectProjectileNetworkAction : AbstractNetmsgAction
        {
            /// <summary>
            /// Carries a dictionary key of the pack in 16 bits.
            /// </summary>
            private readonly IntNetworkElementBits _index;
            public override string Name { get { return "SelectProjectileNetworkAction"; } }

            public SelectProjectileNetworkAction()
            {
                this._index = new IntNetworkElementBits(this, 16);
            }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                MyAgent agent = sender.Agent;

                // The index must be a key in the sender's own equipped pack. Unknown indices are
                // dropped without a reply.
                if (agent?.Get<HumanAgentData>().Inventory.ProjectilePackEquipped != null && 
                    agent.Get<HumanAgentData>().Inventory.ProjectilePackEquipped.Projectiles.ContainsKey(_index.Value))
                {
                    agent.Get<HumanAgentData>().Inventory.SelectedProjectile =
                        agent.Get<HumanAgentData>().Inventory.ProjectilePackEquipped.Projectiles[_index.Value];
                    
                    agent.Get<HumanAgentData>().Combat.SpecificCombat.SetIdleAction(0, true);

                    // Passes false because nothing was shot, so the client only updates counts and
                    // selection.
                    SynchronizeProjectiles.SendToClient(sender,
                        Helper.ProjectilesIndex(agent.Get<HumanAgentData>().Inventory.ProjectilePackEquipped,
                            agent.Get<HumanAgentData>()),
                        Helper.ProjectilesAmount(agent.Get<HumanAgentData>().Inventory.ProjectilePackEquipped), false);
                }
            }
        }

        /// <summary>
        /// Server -> Client
        ///
        /// This network message is used to synchronize the number of projectiles on client side.
        /// </summary>
        private class SynchronizeProjectilesNetworkAction : AbstractNetmsgAction
        {
            /// <summary>
            /// Selected projectile
            /// </summary>
            private readonly IntNetworkElementBits _selected;
            
            /// <summary>
            /// Amount of projectiles
            /// </summary>
            private readonly DictionaryNetworkElement<int, int> _projectilesAmount;
            
            /// <summary>
            /// True if projectile was shot and must be added to inuse container
            /// </summary>
            private readonly BoolNetworkElement _inUse;

            public override string Name { get { return "SynchronizeProjectilesNetworkAction"; } }

            public SynchronizeProjectilesNetworkAction()
            {
                this._selected = new IntNetworkElementBits(this, 16);
                this._projectilesAmount = new DictionaryNetworkElement<int, int>(this, 6, new IntNetworkElementBits(null), new IntNetworkElementBits(null)); // All lengths in bits.
                this._inUse = new BoolNetworkElement(this);
            }

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                // Applies to the local player's agent, not the sender, since this runs on the
                // receiving client.
                AgentItems inventory = MyPlayer.MyPlayer.Agent?.Get<HumanAgentData>().Inventory;

                if (inventory?.ProjectilePackEquipped != null)
                {
                    // Uses the selection as it was before this message, so the shot counts against
                    // the group that fired.
                    if (_inUse.Value) // Remove one projectile from current projectile group to inuse container
                    {
                        inventory.SetProjectileInUse(inventory.SelectedProjectile);
                    }

                    UpdateProjectilesAmount(_projectilesAmount.Value, inventory.ProjectilePackEquipped);
                    // The indexer throws if the server's selected key is not in the local pack.
                    inventory.SelectedProjectile = inventory.ProjectilePackEquipped.Projectiles[_selected.Value];
                }
            }
        }
    }
}
