/*
 * Holds an animation-driven process's state: its animation list, an index into that list, the
 * current animation's duration and a prop position.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Processes
{
    using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions;
    using global::BelroTo.Sdk.Internals;

    using System.Collections.Generic;

    class AnimationProcess : AbstractProcess
    {
        public List<ActionAnimationInfo> AnimationList { get; set; }

        public Transform PropPosition { get; set; }

        public int CurrentAnimation { get; set; }

        public float CurrentAnimationDuration { get; set; }
    }
}
