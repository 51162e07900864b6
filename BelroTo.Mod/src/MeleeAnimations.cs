/*
 * Defines two hit reactions that stagger their target through its SpecificCombat with a stored
 * strength and direction: one for a kick and one for a bash, each with priority 6. It also
 * provides helpers that look up a weapon's animation by name and compute per-bone rotation
 * differences between two animations over the upper-body bones.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using Wb = BelroTo.Common.Common.Bones;
using Vector3 = BelroTo.Sdk.Internals.Vector3;
using BelroTo.Sdk.Logging;
using BelroTo.Common.Common;
using BelroTo.Mod.Battlegrounds.Logic.Combat.Melee;

namespace BelroTo.Mod
{
    internal class KickedHitResult : AgentHitResultAction
    {
        private float _strength;
        private Vector3 _direction;

        public KickedHitResult(HumanAgentData targetData, float strength, Vector3 direction) : base(targetData)
        {
            _strength = strength;
            _direction = direction;
        }

        public override void Execute()
        {
            AgentData.Combat.SpecificCombat.ReceiveStartKickStaggering(0, _strength, _direction);
        }
        /// <summary>
        /// Kick and bash share priority 6, so when both hit one target in a frame, ApplyHitResults
        /// runs whichever was added last.
        /// </summary>
        public override int Priority
        {
            get { return 6; }
        }
    }

    internal class BashedHitResult : AgentHitResultAction
    {
        private float _strength;
        private Vector3 _direction;

        public BashedHitResult(HumanAgentData targetData, float strength, Vector3 direction) : base(targetData)
        {
            _strength = strength;
            _direction = direction;
        }
        
        public override void Execute()
        {
            AgentData.Combat.SpecificCombat.ReceiveStartBashStaggering(0, _strength,_direction);
        }
        public override int Priority
        {
            get { return 6; }
        }
    }

    internal class AnimationsHelper
    {
        /// <summary>
        /// Returns null and shows a GUI message when the name is missing from the weapon's
        /// MovementReference, so callers must handle null.
        /// </summary>
        public static AgentAction GetAnim (WeaponType combatType, string name)
        {

            if (WeaponData.Weapons[combatType].MovementReference.ContainsKey(name))
            {
                return (WeaponData.Weapons[combatType].MovementReference[name]);
            }
            else
            {
                Gui.Message("Error: animation not found: " + name);
                return null;
            }
        }
        /// <summary>
        /// A negative time1 defaults to normal.StartTime, and a negative time2 defaults to time1.
        /// Calling with (a, b) samples both animations at a.StartTime, while (a, b, 0.5f) samples
        /// both at 0.5. The map is keyed by bone index and holds the rotation of
        /// normalTransform.Local(diffTransform).
        /// </summary>
        public static Dictionary<int, Sdk.Internals.Quaternion> GetBonesUpperBonesDifference(AgentAction normal, AgentAction diff, float time1 = -1, float time2 = -1)
        {
            if (time1 < 0) time1 = normal.StartTime;
            if (time2 < 0) time2 = time1;

            var bones = new Dictionary<int, Sdk.Internals.Quaternion>();

            foreach (Wb bone in AssetsHelper.UpperBodyBones)
            {
                var boneI = (int)bone;
                var normalTransform = normal.Animation.CalculateBoneLocalTransform(normal.Skeleton, boneI, time1);
                var diffTransform = diff.Animation.CalculateBoneLocalTransform(diff.Skeleton, boneI, time2);

                bones.Add(boneI, normalTransform.Local(diffTransform).Rotation);
            }
            return bones;
        }
    }
}
