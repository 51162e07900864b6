/*
 * Moves a horse agent each frame with simple kinematics and physics scene queries, then places its
 * rider on it. Update splits the frame into sub-steps sized by horizontal speed. Each sub-step
 * reads the rider's control flags and changes forward speed, heading, jumping and gravity in the
 * shared HorseAgentData. It then checks the candidate position for overlap, ground and obstacles
 * ahead before writing the agent's position. Velocity, ground state and last jump time persist in
 * that data between calls.
 */
using System;
using BelroTo.Sdk.Internals;
using PhysicsFilter = BelroTo.Sdk.Internals.PhysicsFilter;
using Shape = BelroTo.Sdk.Internals.Shape;
using Vector3 = BelroTo.Sdk.Internals.Vector3;

namespace BelroTo.Mod.Battlegrounds.Logic.Combat.Horses
{
    class HorseMovementLogic
    {
        /// <summary>
        /// This filter and Shape are used by every overlap and sweep query in the sub-steps.
        /// </summary>
        public PhysicsFilter ObstaclesFilter;
        public Shape Shape;
        public Model DebuggingModel;

        public void Update(Agent agent, float time)
        {
            var data = agent.Get<HorseAgentData>();

            // The sub-step count grows with horizontal speed. At 12 with MaxSweepDistance 5, steps
            // = (int)2.4 + 1 = 3, each getting a third of time.
            var steps = (int) (data.Velocity.XY.Length() / MaxSweepDistance) + 1;
            var timeStep = time / steps;

            for (var i = 0; i < steps; i++)
                UpdateHorseMovement(agent, data, timeStep);

            // The rider is placed once, after all sub-steps, from the horse's final pose.
            if (data.Rider != null)
                UpdateRiderPosition(data.Rider, agent);
        }

        public const float MaxSweepDistance = 5f;
        public const float RiderHeight = 0.7f;

        void UpdateHorseAngle(Agent agent)
        {

            var pointFront = (agent.Position.Translation + agent.Position.Forward * 0.5f + Vector3.Up * 0.5f).SetToGround(100f, 1f);
            var pointBack = (agent.Position.Translation + agent.Position.Forward * -0.7f + Vector3.Up * 0.5f).SetToGround(100f, 1f);

            agent.Position = agent.Position.LookTo(pointFront - pointBack);
        }

        void UpdateHorseMovement(Agent agent, HorseAgentData data, float time)
        {
            // A horse without a rider gets no input, so it only coasts, falls and settles.
            var controlFlags = (data.Rider != null) ? data.Rider.Get<HumanAgentData>().ControlFlags : AgentControlFlags.None;

            var v = agent.Velocity;

            // Forward speed is read along the upright forward axis, so pitch from a slope does not
            // change it.
            var position = agent.Position.TurnPositionUpright();

            var localNowVelocity = position.Rotation.Local(data.Velocity).Y;

            var resultingTransform = agent.Position;

            // On ground, forward or backward input changes speed by 5 per second, and left or
            // right input turns by time.
            if (data.IsOnGround)
            {
                if (controlFlags.HasFlag(AgentControlFlags.MoveForward))
                    localNowVelocity += time * 5f;
                else if (controlFlags.HasFlag(AgentControlFlags.MoveBackward))
                    localNowVelocity -= time * 5f;

                if (controlFlags.HasFlag(AgentControlFlags.MoveLeft))
                    resultingTransform = resultingTransform.RotateUp(time);
                else if (controlFlags.HasFlag(AgentControlFlags.MoveRight))
                    resultingTransform = resultingTransform.RotateUp(-time);

                // A jump needs forward speed above 5, at least 2 seconds since the last jump and
                // the jump flag; it adds 5 upward.
                if (localNowVelocity > 5f && Engine.Time - data.LastJumped > 2 && controlFlags.HasFlag(AgentControlFlags.Jump))
                {
                    data.Velocity += Vector3.Up * 5;
                    data.LastJumped = Engine.Time;
                }
            }
            else
                data.Velocity -= new Vector3(0, 0, 9.81f * time);;


            // Forward speed is clamped to [-2, 10], so 10.1 becomes 10. Only the horizontal part
            // is rebuilt from facing, and the vertical part is kept.
            localNowVelocity = MathHelper.Clamp(localNowVelocity, -2f, 10f);

            data.Velocity = new Vector3((position.Forward * localNowVelocity).XY, data.Velocity.Z);

            // The candidate pose is the turned transform moved by velocity times the sub-step
            // time.
            resultingTransform = resultingTransform.ReplaceTranslation(resultingTransform.Translation + data.Velocity * time);

            // With no overlap at the candidate, a downward sweep of 2·time looks for ground. A hit
            // lowers the horse by the hit distance and cancels falling speed. No hit leaves it
            // airborne at the candidate.
            if (!World.Scene.Overlap(Shape, resultingTransform, OverlapFlags.None, ObstaclesFilter, out _))
            {
                if (World.Scene.Sweep(Shape, resultingTransform, Vector3.Down * 2f * time, SweepFlags.All ^ SweepFlags.Touches, ObstaclesFilter, out SweepHit hit))
                {
                    agent.Position = resultingTransform.ReplaceTranslation(resultingTransform.Translation - new Vector3(0, 0, hit.Distance));
                    data.IsOnGround = true;
                    if (data.Velocity.Z < 0)
                        data.Velocity = new Vector3(data.Velocity.XY, 0);
                    return;
                }
                else
                {
                    agent.Position = resultingTransform.ReplaceTranslation(resultingTransform.Translation);
                    data.IsOnGround = false;
                    Game.Message("Off ground!!!");
                    return;
                }
            }

            // Reaching here means the candidate overlaps something, so the horse is treated as
            // grounded and downward speed is dropped.
            data.IsOnGround = true;
            if (data.Velocity.Z < 0)
                data.Velocity = new Vector3(data.Velocity.XY, 0);

            // With no velocity left, the sub-step ends without probing further.
            if (data.Velocity.LengthSqr() <= 0)
            {
                data.Velocity = Vector3.Zero;
                return;
            }

            // Probes 0.3 ahead along the direction of travel and 0.3 up, then sweeps 0.5 down
            // while ignoring bodies.
            var stepSweep = resultingTransform.ReplaceTranslation(resultingTransform.Translation + data.Velocity.Normalize() * 0.3f + new Vector3(0, 0, 0.3f));
            var stepResult = World.Scene.Sweep(Shape, stepSweep, -Vector3.Up * 0.5f, SweepFlags.All ^ SweepFlags.Bodies, ObstaclesFilter, out var stepHit);

            // A hit at distance zero or less means the probe starts inside geometry. When the hit
            // has a shape, the horse is pushed out from the probe pose along the penetration
            // direction. Either way its velocity is zeroed.
            if (stepResult && stepHit.Distance <= 0)
            {
                Game.Message("Initial sweep check: " + stepResult);
                Game.Message("Sweep distance: " + stepHit.Distance);
                Game.Message("Shape: " + stepHit.Shape);
                if (stepHit.Shape != null)
                {
                    if (!Physics.QueryPenetration(Shape, stepSweep, stepHit.Shape, stepHit.Entity.Position, out var info))
                        throw new Exception("WHAT????");

                    if (info.Distance > 0)
                    {
                        agent.Position = stepSweep.ReplaceTranslation(stepSweep.Translation + info.Direction * info.Distance);

                    }
                }


                Game.Message("There's obstacle there!!!!");
                data.Velocity = Vector3.Zero;

                return;
            }

            // Otherwise a sweep from 0.3 above the candidate finds the ground height there, and
            // the horse's height eases toward it.
            if (World.Scene.Sweep(Shape, resultingTransform.ReplaceTranslation(resultingTransform.Translation + new Vector3(0, 0, 0.3f)), -Vector3.Up * 0.5f, SweepFlags.All ^ SweepFlags.Bodies, ObstaclesFilter, out var reSweepHit))
            {
                // Ground height is candidate Z + 0.3 minus the hit distance; a candidate Z of 10
                // with a hit at 0.5 gives 9.8.
                var yPoint = resultingTransform.Translation.Z + 0.3f - reSweepHit.Distance;
                var oldY = agent.Position.Translation.Z;
                var valueChange = time * 5f;
                var diff = yPoint - oldY;

                // Height moves toward the ground at 5 units per second; e.g. time 0.02 gives 0.1
                // per sub-step, and a gap smaller than one such step snaps straight to the ground.
                if (Math.Abs(diff) < valueChange)
                {
                    oldY = yPoint; //prevent value overshooting
                }
                else
                {
                    oldY += (diff > 0) ? valueChange : -valueChange;
                }

                agent.Position = resultingTransform.ReplaceTranslation(new Vector3(resultingTransform.Translation.XY, oldY));
            }
            else
            {
                // With no ground found under the candidate, the position is left unchanged and the
                // horse stops.
                Game.Message("Shit, can't find ground where i am now");
                data.Velocity = Vector3.Zero;
            }
        }
        /// <summary>
        /// Puts the rider at the horse's bone 14, lowered by RiderHeight, with the horse's
        /// orientation rotated by -0.28 about its right axis.
        /// </summary>
        void UpdateRiderPosition(Agent rider, Agent horse)
        {
            rider.Position = horse.Position
                .ReplaceTranslation(horse.GetBonePosition(14).Translation +
                                    new Vector3(0, 0, -RiderHeight))
                .RotateRight(-0.28f);
        }
    }
}
