/*
 * Gives a horse agent its data: a model, one rider spot, and a per-battle-frame handler that turns
 * the rider's control flags into the horse's movement. The constructor announces the horse to
 * clients when run on the server, registers the frame handler and adds the horse to the
 * carry-agents list. Remove undoes the last two, then removes the rider and finally itself.
 * HorseInput moves the horse only while a valid rider sits on it, and restores the two-way link
 * between horse and rider when the horse's side is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    class AgentDataHorse : HumanAgentData
    {
        private AgentSpot _rider;
        private AgentControlFlags _previousAgentInputFlags = AgentControlFlags.None;

        public AgentDataHorse(Agent agent)
        {
            if (Sdk.Internals.Network.Network.IsServer)
            {
                // Sent only from the server, to initialized clients other than itself, identified
                // by the agent id.
                Mod.CarryAgents.SendHorseData.SendToInitializedClientsExcludeServer(agent.Id);
            }

            var horseNames = new List<string>
            {
                "horse_a_white",
                "horse_a_light_brown",
                "horse_a_brown"
            };

            // Seeding Random with the agent id makes the choice depend only on the id, so a given
            // id always picks the same model.
            CharacterModel = ItemModels.ItemModelsListByName[horseNames[new Random(agent.Id).Next(horseNames.Count)]];
            Engine.Log(LogType.Info, $"horse gets {CharacterModel}");

            // The list holds just the rider spot, placed at local offset (0, 0.1, -1).
            AgentSpots = new List<AgentSpot>();

            // rider
            _rider = new AgentSpot(AgentSpot.Name.Rider, agent,
                new Transform(new Vector3(0.0f, 0.1f, -1.0f)), 11);
            AgentSpots.Add(_rider); 


            // Remove unregisters this handler by passing false.
            BattleEvent.BattleFrameStarted(HorseInput);
            
            
            BelroTo.Game.LogicCarryAgents.HorsesSpawned.Add(this);
        }

        private void HorseInput(float time)
        {
            // Handling stops while the horse is invalid or no valid rider is seated, leaving the
            // horse's flags as last set.
            if (!Agent.Valid) return;

            if (_rider.Child == null || !_rider.Child.Valid) return;

            // ensure link, may be broken on remote clients
            if (LinkedTo == null)
            {
                LinkedTo = _rider.Child;
                _rider.Child.Get<HumanAgentData>().LinkedTo = Agent;
            }

            TransformHelper.GetAgentAlignmentToGround(Agent, 1f);
            
            var control = AgentControlFlags.None;

            if (_rider.Child.Get<HumanAgentData>().ControlFlags.HasFlag(AgentControlFlags.MoveForward))
            {
                control |= AgentControlFlags.MoveForward;
            }

            // Sprint and walk each require the other to have been absent last frame, so switching
            // gait passes through one frame of plain MoveForward. Example: the rider holds forward
            // and sprint, so the horse gets Forward|Sprint. The rider then lets go of sprint,
            // giving Forward only on the next frame and Forward|Walk on the frame after.
            if (_rider.Child.Get<HumanAgentData>().ControlFlags.HasFlag(AgentControlFlags.Sprint))
            {
                if(!_previousAgentInputFlags.HasFlag(AgentControlFlags.Walk))
                    control |= AgentControlFlags.Sprint;
            }
            else
            {
                
                if (_rider.Child.Get<HumanAgentData>().ControlFlags.HasFlag(AgentControlFlags.MoveForward))
                {
                    if(!_previousAgentInputFlags.HasFlag(AgentControlFlags.Sprint))
                        control |= AgentControlFlags.Walk;
                }
            }
            

            Agent.Get<HumanAgentData>().ControlFlags = control;
            // Remembered so the next frame can hold back the opposite gait.
            _previousAgentInputFlags = control;
            
            // Right maps to -1 and left to 1, and right wins if both are held.
            var turnSide = 0;
            if (_rider.Child.Get<HumanAgentData>().ControlFlags.HasFlag(AgentControlFlags.MoveRight))
            {
                turnSide = -1;
            }
            else if (_rider.Child.Get<HumanAgentData>().ControlFlags.HasFlag(AgentControlFlags.MoveLeft))
            {
                turnSide = 1;
            }

            if (turnSide != 0)
            {
                // The turn animation plays wherever this handler runs, while the heading itself is
                // changed only where this is not a client.
                Mod.SuperKludge.PlayAgentAction(Agent, 1, turnSide == 1 ? "Horse_TurnLeft" : "Horse_TurnRight");

                if(!Sdk.Internals.Network.Network.IsClient)
                {
                    
                    // The turn amount scales with frame time, so the turn rate does not depend on
                    // frame rate.
                    var newPos = Mod.TransformHelper.CleanPos(Agent).RotateUp(1.5f * turnSide * time);
                    Agent.LookDir = newPos.Forward;
                }
            }
            
        }

        /// <summary>
        /// Clears local actions on channels 0 and 1 of the new rider, then plays the riding pose:
        /// one-handed fighters get the one-hand version, every other combat type the polearm one.
        /// </summary>
        public override void OccupiedTransition(Agent parent, Agent child)
        {
            child.CancelAction(0, 255, AgentActionNetworkMode.Local);
            child.CancelAction(1, 255, AgentActionNetworkMode.Local);
            
            
            Mod.SuperKludge.PlayAgentAction(child,0, child.Get<HumanAgentData>().Combat.CombatType == WeaponType.OneHand
                ? "FighterOnehandRide"
                : "FighterPolearmRide");
        }
        public override void Unoccupy()
        {
            // Drops the horse's own link; detaching the rider is left to the spot's UnMount.
            LinkedTo = null;
            _rider.UnMount();
        }
        
        public override void Remove()
        {
            // Mirrors the constructor, so a removed horse is neither listed nor driven each frame.
            BelroTo.Game.LogicCarryAgents.HorsesSpawned.Remove(this);
            BattleEvent.BattleFrameStarted(HorseInput, false);
            
            // disown children
            _rider.Remove();
            
            // remove self
            base.Remove();
        }


        public override bool IsCharacterAgent()
        {
            return false;
        }
    }
}
