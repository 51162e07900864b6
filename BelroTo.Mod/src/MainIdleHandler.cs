/*
 * Keeps the agent idle and starts new actions from its intent each frame. SetIdle clears both
 * stances, turns weapon collisions off and shield collisions on, plays an idle animation and
 * resets every movement modifier to 1. In the barracks mode with suppressed animations, Update
 * swaps the equipped shield and polearm for model instances added to the agent entity, and SetIdle
 * moves the agent to the spawn position. The ids of those instances are kept so
 * OnActionChangedNetwork can remove them.
 */
using BelroTo.Mod.GameModes;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod {
    internal class MainIdleHandler : AbstractMainCombatActionHandler, IIdleActionHandler {
        /// <summary>
        /// Ids of the model instances added for the barracks, or Invalid when none is attached.
        /// </summary>
        public EntityModelId rotated_shield_id = EntityModelId.Invalid;
        public EntityModelId move_2h_id = EntityModelId.Invalid;        

        public MainIdleHandler(AbstractCombatSystem combatSystem) : base(combatSystem) {

        }

        public override void Update(float time) {
            var human = Agent.Get<HumanAgentData>();

            // The swaps only run while the equipped item is spawned, and each swap despawns it
            // first.
            if (Gamemode.SupressAnimationsForBarracks()) {

                if(human.Inventory.ShieldEquipped != null && human.Inventory.ShieldEquipped.Spawned) {
                    RotateShieldForBarracksAnimation(human);
                }

                if (human.Inventory.WeaponEquipped != null && human.Inventory.WeaponEquipped.Spawned && Combat.WeaponType == Mod.WeaponType.Polearm) {
                    MoveTwoHandBone(human);
                }
            }

            // Idle checks the intent on every frame, so any requested action starts as soon as it
            // is possible.
            CheckForActions();

        }

        public void SetIdle() {
            Stance = null;
            NextStance = null;
            SetCollisions(false, false);
            // Leaving any action re-enables shield collisions, so the shield blocks while idle.
            SetShieldCollisions(true);
            Action = CombatAction.Idle;

            // In the barracks a two-handed weapon keeps the normal idle and is placed at the spawn
            // position turned by a quarter of pi (45 degrees); other weapons use the barracks idle
            // with no turn.
            if(Gamemode.SupressAnimationsForBarracks() && Combat.WeaponType == WeaponType.TwoHand) {

                Agent.PlayAction(1, WeaponSystem.Idle);

                Agent.Position = ((BarracksGameMode)BelroTo.Game).GetSpawnPosition().RotateZ(-(float)System.Math.PI/4.0f);
            }else if (Gamemode.SupressAnimationsForBarracks() && Combat.WeaponType != WeaponType.TwoHand) {

                Agent.PlayAction(1, WeaponSystem.BarracksIdle);

                Agent.Position = ((BarracksGameMode)BelroTo.Game).GetSpawnPosition();


            }
            else {
                Agent.PlayAction(1, WeaponSystem.Idle);
            }
            // Undoes the 0.9 speed set by release and impact and any other modifiers, so idle
            // always moves at full rate.
            SetSpeedModifier(1f);
            SetAccelModifier(1f);
            SetRotationModifier(1f);
            SetJumpModifier(1f);
        }

        public void RotateShieldForBarracksAnimation(HumanAgentData data) {

            data.Inventory.ShieldEquipped.Despawn();

            Model model = data.Inventory.ShieldEquipped.Blueprint.CreateModel();
            // Adds the shield's model to the agent entity at index 13; the id is kept for
            // RemoveRotatedShield.
            rotated_shield_id = Agent.Entity.AddAnimatedModelInstance(model, 13, Transform.Identity);
        }
        public void RemoveRotatedShield() {
            // Does nothing if nothing was added or on a dedicated server; resetting the id
            // afterwards makes a second call harmless.
            if (rotated_shield_id == EntityModelId.Invalid || Game.IsDedicatedServer) return;
            Agent.Entity.RemoveModelInstance(Agent.Entity.FindModelInstance(rotated_shield_id));
            rotated_shield_id = EntityModelId.Invalid;
        }

        public void MoveTwoHandBone(HumanAgentData data) {

            data.Inventory.WeaponEquipped.Despawn();

            Model model = data.Inventory.WeaponEquipped.Blueprint.CreateModel();
            move_2h_id = Agent.Entity.AddAnimatedModelInstance(model, 13, Transform.Identity);            
        }
        public void RemoveMovedPolearm() {
            if (move_2h_id == EntityModelId.Invalid || Game.IsDedicatedServer) return;
            Agent.Entity.RemoveModelInstance(Agent.Entity.FindModelInstance(move_2h_id));
            move_2h_id = EntityModelId.Invalid;
        }

        /// <summary>
        /// Leaving the swapped models in place would keep them attached once the agent is no longer
        /// idle, so both are removed before the modifiers are reset.
        /// </summary>
        public override void OnActionChangedNetwork() {
            RemoveRotatedShield();
            RemoveMovedPolearm();

            SetSpeedModifier(1f);
            SetAccelModifier(1f);
            SetRotationModifier(1f);
            SetJumpModifier(1f);
        }

        /// <summary>
        /// Idle never has to finish, so any action may start from it.
        /// </summary>
        public override bool CanStartNewAction => true;
    }
}
