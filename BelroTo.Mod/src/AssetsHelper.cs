/*
 * Extension methods that load typed assets from a path string through Assets.Get, and that set
 * per-bone animation weights on an AgentAction from fixed bone lists. AllAnimBones is rebuilt from
 * the Bones enum on every read, leaving out IgnoredBones. Each Set method walks that set and
 * writes weight 1 or 0 per bone. The lists are public static fields, so edits to them change every
 * later call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public static class AssetsHelper
    {
        /// <summary>
        /// Called as path.Material(); each of these helpers only fixes the type argument of
        /// Assets.Get.
        /// </summary>
        public static Material Material(this string path)
        {
            return Assets.Get<Material>(path);
        }

        public static Mesh Mesh(this string path)
        {
            return Assets.Get<Mesh>(path);
        }

        public static Model Model(this string path)
        {
            return Assets.Get<Model>(path);
        }

        public static Blueprint Blueprint(this string path)
        {
            return Assets.Get<Blueprint>(path);
        }

        /// <summary>
        /// Every enum value apart from IgnoredBones; the part masks below weight bones only over
        /// this set.
        /// </summary>
        public static IEnumerable<Bones> AllAnimBones
        {
            get
            {
                // The query is lazy, so a change to IgnoredBones shows up the next time the
                // property is enumerated; Contains scans the list once per enum value.
                return ((Bones[]) Enum.GetValues(typeof(Bones)))
                    .Cast<Bones>()
                    .Where(bones => !IgnoredBones.Contains(bones));
            }
        }

        public static List<Bones> IgnoredBones = new List<Bones>()
        {
            Bones.SportSphere,
            Bones.Stub,
        };

        public static List<Bones> LowerBodyBones = new List<Bones>()
        {
            Bones.RightToe,
            Bones.LeftToe,
            Bones.RightCalf,
            Bones.LeftCalf,
            Bones.RightThigh,
            Bones.LeftThigh,
        };

        public static List<Bones> UpperBodyBones = new List<Bones>()
        {
            Bones.LeftArmSide,
            Bones.LeftRoot,
            Bones.RightArmSide,
            Bones.Spine2Arm,
            Bones.RightArmFront,
            Bones.Spine3,
            Bones.Spine1,
            Bones.Spine,
            Bones.RightFootCenter,
            Bones.RightHand,
            Bones.RightHandCenter,
            Bones.RightHandEnd,
            Bones.RightFoot,
            Bones.LeftHand,
            Bones.LeftHandCenter
        };

        /// <summary>
        /// Bones in IgnoredBones get no weight written here, so they keep whatever weight they
        /// already had.
        /// </summary>
        public static void SetFullBody(this AgentAction action)
        {
            foreach (Bones bone in AllAnimBones)
                action.SetBoneWeight((int) bone, 1);
        }

        /// <summary>
        /// Bones outside UpperBodyBones get weight 0, so the action only drives the listed bones.
        /// </summary>
        public static void SetUpperBody(this AgentAction action)
        {
            foreach (Bones bone in AllAnimBones)
                action.SetBoneWeight((int) bone, UpperBodyBones.Contains(bone) ? 1f : 0f);
        }

        public static void SetLowerBody(this AgentAction action)
        {
            // Every mask writes a weight to all of AllAnimBones, so the last mask applied wins;
            // the upper and lower lists share no bone.
            foreach (Bones bone in AllAnimBones)
                action.SetBoneWeight((int) bone, LowerBodyBones.Contains(bone) ? 1 : 0);
        }

        /// <summary>
        /// Zero on every bone, so the action drives no bone.
        /// </summary>
        public static void SetStub(this AgentAction action)
        {
            foreach (Bones bone in AllAnimBones)
                action.SetBoneWeight((int) bone, 0);
        }
    }
}
