/*
 * Keeps a prop's models in step with an interactable object's cooldown on the client. Each game
 * frame it compares CooldownTime, an absolute world time, with World.Time. Only when the state
 * flips does it replace the prop entity's model instances with those from the cooldown or
 * off-cooldown blueprint. The private flag makes each swap happen once per transition rather than
 * on every frame.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class InteractableObjectClient
    {
        public int Id;
        public Prop Prop;
        public string InteractMessage;
        public float CooldownTime;
        public string CooldownMessage;
        public string CooldownBlueprintPath = "";
        public string OffCooldownBlueprintPath = "";
        /// <summary>
        /// Tracks which state was last applied. An empty blueprint path still flips this flag, so
        /// the two transitions stay paired even when no models are swapped.
        /// </summary>
        private bool _onCooldown = false;
        /// <summary>
        /// A negative value lets any team use the object; otherwise the manager requires the
        /// player's team id to match.
        /// </summary>
        public int OwningTeamId = -1;

        public InteractableObjectClient()
        {
            BattleEvent.GameFrameStarted(Update);
        }

        private void Update(float time)
        {
            if (!_onCooldown && CooldownTime > World.Time)
            {
                if (CooldownBlueprintPath != "")
                {
                    Prop.Entity.ClearModelInstances();
                    Blueprint blueprint = AssetsHelper.Blueprint(CooldownBlueprintPath);
                    for (int i = 0; i < blueprint.ModelCount; i++)
                    {
                        Prop.Entity.AddModelInstance(blueprint.GetModel(i), blueprint.GetModelTransform(i));
                    }
                    Prop.Entity.EndUpdate(EntityUpdateFlags.Static);
                }
                _onCooldown = true;
            }
            if (_onCooldown && CooldownTime <= World.Time)
            {
                if (OffCooldownBlueprintPath != "")
                {
                    Prop.Entity.ClearModelInstances();
                    Blueprint blueprint = AssetsHelper.Blueprint(OffCooldownBlueprintPath);
                    for (int i = 0; i < blueprint.ModelCount; i++)
                    {
                        Prop.Entity.AddModelInstance(blueprint.GetModel(i), blueprint.GetModelTransform(i));
                    }
                    Prop.Entity.EndUpdate(EntityUpdateFlags.Static);
                }
                _onCooldown = false;
            }
        }
    }
}
