/*
 * Client-side lock-on for the local player's agent. Pressing E while nothing is locked picks the
 * nearest living enemy human within 10 units inside a 15-degree cone of the camera's forward
 * direction. The camera is then handed a function that follows that agent. Pressing E while
 * locked, or pressing Return, releases the lock. The lock also drops when the target becomes
 * invalid or either agent dies. LockOnTarget and UnlockTarget keep LockedTarget and
 * Camera.CameraTransformFunc in step.
 */
using System;
using System.Linq;
using BelroTo.Common.Common;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Melee
{
    internal class TargetLocker
    {
        private Agent LockedTarget;
        private Label _lockIndicator;

        public TargetLocker()
        {
            // Throws on a dedicated server, so an instance can only exist on a client.
            if(Game.IsDedicatedServer)
                throw new Exception("Should only be used on client");
        }

        private void Update(float time)
        {
            var myAgent = PlayerControl.MyAgent;
            // Without a valid local agent, neither the lock nor the input is touched.
            if (myAgent == null || !myAgent.Valid)
                return;
            var myData = myAgent.Get<HumanAgentData>();
            // Releases the lock automatically once the target is gone or either agent is dead.
            if (LockedTarget != null)
                if (!LockedTarget.Valid || myAgent.IsDead ||
                    LockedTarget.IsDead)
                    UnlockTarget();
            if (InputHandler.KeyClicked(KeyCode.E))
            {
                // E toggles: with no lock it searches, and with a lock the else branch unlocks.
                if (LockedTarget == null)
                {
                    Agent agent = TransformHelper
                        .GetAgentInRange(PlayerControl.MyAgent.Position.Translation, 10f)
                        .Where(candidate =>
                        {
                            var myPos = myAgent.Position.Translation;
                            var forward = Camera.ViewerPosition.Forward;

                            if (candidate == myAgent || candidate == LockedTarget || !(candidate.UserData is HumanAgentData) ||
                                !BelroTo.Game.AreEnemies(myData, AgentExtension.Get<HumanAgentData>(candidate)))
                                return false;

                            // The vector runs from the candidate back to the player, so a
                            // candidate dead ahead gives a dot of -1 and acos of pi. The test
                            // keeps candidates within 15 degrees of pi. Example: straight ahead
                            // gives a difference of 0 and is kept; 20 degrees off is rejected. The
                            // check is in 3D, so camera pitch counts.
                            if (Math.Abs(MathHelper.SafeAcos(forward.Dot((myPos - candidate.Position.Translation)
                                .Normalize())) - Math.PI) > 15f * Math.PI / 180)
                                return false;

                            return true;
                        })
                        .OrderBy(candidate => (candidate.Position.Translation - myAgent.Position.Translation).LengthSqr())
                        .FirstOrDefault();

                    if (agent != null)
                    {
                        if (LockedTarget != null)
                            UnlockTarget();
                        LockOnTarget(agent);
                    }
                    else
                    {
                        // With no candidate, this still clears the camera function.
                        UnlockTarget();
                    }
                }
                else
                {
                    UnlockTarget();
                }
            }
            else if (InputHandler.KeyClicked(KeyCode.Return))
            {
                UnlockTarget();
            }
        }

        private void LockOnTarget(Agent agent)
        {
            LockedTarget = agent;
            // The lambda captures agent, so the camera keeps following that agent until
            // UnlockTarget replaces the function.
            Camera.CameraTransformFunc = () => BelroTo.Game.LogicCamera.LockedTargetCameraTransformUpdate(agent);
        }

        private void UnlockTarget()
        {
            LockedTarget = null;
            Camera.CameraTransformFunc = null;
        }
    }
}
