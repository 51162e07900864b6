/*
 * Keeps an agent attached to a ladder prop while it climbs, and takes it off again. Trigger
 * attaches the restriction when the agent stands near a ladder. From then on the movement logic
 * repeatedly calls Check, which places the agent on the ladder, drives the climb animations from
 * the agent's movement flags and calls Exit when the climb ends. _direction holds the climb state
 * that CheckExit, Check and the animation callbacks share: 0 is idle, 1 is climbing up, -1 is
 * climbing down and -2 is leaving.
 */
using BelroTo.Sdk.Internals;
using RWEngine = BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.Network.Network;
namespace BelroTo.Mod {
    internal class MovementRestrictionLadder: MovementRestriction {
        /// <summary>
        /// AgentPos is the distance along the ladder's forward axis after the ladder transform is
        /// rotated, so 0 is the foot of the ladder.
        /// </summary>
        public MovementRestrictionLadder ( Agent agent, Prop p, float agentPos = 0 ) {
            Agent = agent;
            _prop = p;
            AgentPos = agentPos;
            // The small ladder gets a 2.5 top, which makes the leave-top threshold in Check
            // (_maxHeight - 2.5) equal to 0.
            if(Helper.Name ( p ) == "siege_ladder_small") {
                _maxHeight = 2.5f;
            }
            else {
                _maxHeight = 9.8f;
            }
            // Physics stays off while the agent is on the ladder, and Exit turns it back on.
            agent.MovementPhysics = false;
            SuperKludge.PlayAgentAction ( agent, 0, "FighterSpecialLadderClimbIdle" );
            // A time of -1 makes Check place the agent at once, without waiting for an animation
            // to finish; because _direction is 0, AgentPos is left unchanged.
            Check ( -1 );
        }

        public override void CheckExit () {
            // Leaving sideways only starts from idle; a climb already in progress is not
            // interrupted. Check finishes the leave once the animation completes.
            if(_direction == 0) {
                _direction = -2;
                SuperKludge.PlayAgentAction ( Agent, 0, "FighterSpecialLadderClimbLeaveLeft" );
            }
        }

        /// <summary>
        /// Setting Agent to null makes every later Check return early.
        /// </summary>
        public override void Exit () {
            if(Agent == MyPlayer.Agent) {
                Camera.CameraOverride = null;
            }
            if(Agent != null && Agent.Valid) {
                Agent.MovementPhysics = true;
            }
            Agent = null;
        }

        public override void Check ( float time ) {
            if(Agent == null || !Agent.Valid || Agent.IsDead) {
                if(Agent != null) {
                    Exit ();
                }
                return;
            }
            if(!_prop.Valid) {
                Exit ();
                return;
            }
            var trans = _prop.Position;
            RWEngine.Transform up;
            // If the agent dies while climbing, it is dropped at its current ladder position and
            // the restriction ends.
            if (Agent.Get<HumanAgentData> ().Combat.Action == CombatAction.Dead) {
                trans=trans.RotateRight(Mathf.Radians(90));
                trans = trans.RotateUp(Mathf.Radians(-90));
                trans=trans.RotateForward(Mathf.Radians(90));
                trans = trans.Translate(trans.Forward*AgentPos);
                trans = trans.Translate ( trans.Up * 0.5f );
                Agent.Position = trans;
                Exit ();
                return;
            }
            // These rotations turn the prop transform so that Forward runs up the ladder.
            trans=trans.RotateRight(Mathf.Radians(90));
            trans = trans.RotateUp(Mathf.Radians(-90));
            trans = trans.RotateForward(Mathf.Radians(90));
            // Only for the local player: the camera sits 3.5 above bone 0 and looks along the
            // ladder.
            if(Agent == MyPlayer.Agent) {
                var it = trans.ReplaceTranslation(Agent.GetBonePosition(0).Translation);
                var camTrans = it.TranslateUp ( 3.5f );
                Camera.CameraOverride = camTrans;
                PlayerControl.LookAt = ( trans.Forward );
            }
            up = new RWEngine.Transform ( default ( RWEngine.Vector3 ) );
            // The offset of 270 and the wrap keep angle in 0 to 360, so the user transform faces the
            // ladder. For example, a difference of 100 gives -170, which becomes 190.
            double angle=(TransformHelper.GetAngleDifference(trans, up, 1)-270);
            if (angle<0)
                angle+=360;
            up=up.RotateRight(Mathf.Radians((float)-angle));
            // Position only changes after a climb animation finishes, or on the forced call from
            // the constructor.
            if (_direction != 0 || time <= -1)
            {
                if(Agent.GetActionProgress ( 0 ) >= 1 || time <= -1) {
                    // Each finished climb moves one rung of 0.58. For example, climbing up from
                    // 1.16 moves the agent to 1.74. A leave (-2) does not change AgentPos.
                    if( _direction >= -1 && _direction <= 1)
                        AgentPos += 0.58f * _direction;
                    if(time >= 0) {
                        SuperKludge.PlayAgentAction ( Agent, 0, "FighterSpecialLadderClimbIdleJump" );
                    }
                    trans = trans.Translate ( trans.Forward * AgentPos );
                    trans = trans.Translate ( trans.Up * 0.5f );
                    Agent.Position = ( trans );
                    Agent.UserTransform = ( up );
                    // Going below _minHeight while climbing down puts the agent at the prop's
                    // origin and releases it.
                    if(AgentPos < _minHeight) {
                        trans = trans.ReplaceTranslation ( _prop.Position.Translation );
                        Agent.Position = ( trans );
                        Exit ();
                        return;
                    }
                    // The leave animation has finished, so the agent is set where bone 0 is, 0.2
                    // lower on Z, and its user transform is reset.
                    if(_direction == -2) {
                        trans = Agent.GetBonePosition ( 0 );
                        trans = trans.TranslateZ ( -0.2f );
                        if(_direction == -4) {
                            trans = trans.Translate ( -trans.Right * 4.5f );
                        }
                        Agent.UserTransform = ( RWEngine.Transform.Identity );
                        Agent.Position = ( trans );
                        SuperKludge.PlayAgentAction ( Agent, 0, "FighterSpecialLadderClimbExit" );
                        Exit ();
                        return;
                    }
                    _direction = 0;
                }
            }
            if(_direction == 0) {
                // With forward held, the agent leaves at the top once AgentPos reaches 7.3 on a
                // 9.8 ladder. Below that, it climbs up another rung.
                if((Agent.Get<HumanAgentData> ().ControlFlags & AgentControlFlags.MoveForward) != 0 && AgentPos >= _maxHeight - 2.5f) {
                    _direction = -2;
                    SuperKludge.PlayAgentAction ( Agent, 0, "FighterSpecialLadderClimbLeaveTop" );
                }
                else if((Agent.Get<HumanAgentData> ().ControlFlags & AgentControlFlags.MoveForward) != 0) {
                    _direction = 1;
                    SuperKludge.PlayAgentAction ( Agent, 0, "FighterSpecialLadderClimbUp" );
                    Agent.UserTransform = ( up );
                }
                else if((Agent.Get<HumanAgentData> ().ControlFlags & AgentControlFlags.MoveBackward) != 0) {
                    _direction = -1;
                    SuperKludge.PlayAgentAction ( Agent, 0, "FighterSpecialLadderClimbDown" );
                    // The climb-down animation starts with the user transform one rung (0.58)
                    // lower.
                    Agent.UserTransform = ( up.ReplaceTranslation ( up.Up * -0.58f ) );
                }
            }
        }

        /// <summary>
        /// Returns true only when it attaches a new ladder restriction. If the agent already has a
        /// restriction, it asks that restriction to exit and returns false.
        /// </summary>
        internal static bool Trigger ( Agent agent ) {
            if(BelroTo.Game.LogicMovement == null) {
                return false;
            }
            Movement logicMovement = BelroTo.Game.LogicMovement;
            MovementRestriction agentRestriction = logicMovement.GetAgentRestriction ( agent );
            if(agentRestriction == null) {
                // The first prop in World.Props whose name contains "ladder" and whose origin lies
                // within 2 units of the agent is used.
                foreach(Prop prop in World.Props) {
                    if(Helper.Name(prop).Contains("ladder")) {
                        if((prop.Position.Translation - agent.Position.Translation).Length () < 2) {
                            logicMovement.AddRestriction ( agent, new MovementRestrictionLadder ( agent, prop ) );
                            return true;
                        }
                    }
                }
                return false;
            }
            agentRestriction.CheckExit ();
            return false;
        }

        Prop _prop;
        float _minHeight;
        float _maxHeight;
        public float AgentPos;
        int _direction;
    }
}
