/*
 * Turns one agent's horizontal movement direction toward where it looks, then works out its
 * velocity from its control flags. UpdateAgent turns the direction either in one step or through a
 * rotation speed that speeds up and brakes. Velocity then gets gravity while airborne, a slowdown
 * on a hard landing, damping, a capped step toward a target velocity, and jumps. Rotation speed,
 * airborne time and sprint factor are instance fields kept from one call to the next, so sharing
 * one instance between agents would mix their state.
 */
using BelroTo.Sdk.Internals;
using System;
using BelroTo.Sdk;
namespace BelroTo.Mod
{
    class AgentMovementLogic
	{
		public void UpdateAgent(Agent agent, float time)
		{
			if (AgentExtension.Get<HumanAgentData>(agent).Combat.SpecificCombat.LinearTurning)
			{
				this.UpdateDirectionLinear(agent, time);
			}
			else
			{
				this.UpdateDirection(agent, time);
			}
			this.UpdateVelocity(agent, time);
		}

		private void UpdateDirection(Agent agent, float time)
		{
			float rotationSpeed = this.RotationSpeed;
			// A near-zero multiplier leaves speed and direction untouched; it is also a divisor in
			// the stopping-angle formula below.
			if (rotationSpeed < 0.0001f)
			{
				return;
			}
			Vector3 lookDir = agent.LookDir;
			lookDir.Z = 0f;
			lookDir = lookDir.Normalize();
			float movementAngle = GeomHelper.Get2DAngleInDegrees(agent.MovementDir.XY);
			float lookAngle = GeomHelper.Get2DAngleInDegrees(lookDir.XY);
			float absoluteAngleDifference = GeomHelper.GetAbsoluteAngleDifference(movementAngle, lookAngle);
			// The speed step is acceleration × time × multiplier, e.g. 20000 × 0.016 × 1 = 320.
			// The stopping angle is v²/(acceleration/multiplier): at speed 360 with default values
			// it is 129600 / 20000 = 6.48 degrees.
			float rotationSpeedStep = this.RotationAcceleration * time * rotationSpeed;
			float stoppingAngle = this._currentRotationSpeed * this._currentRotationSpeed / (this.RotationAcceleration / rotationSpeed);
			bool withinStoppingAngle = Math.Abs(absoluteAngleDifference) < stoppingAngle;
			// True when the remaining angle and the current rotation speed have opposite signs, so
			// the agent is turning away from its target.
			bool mustReverse = (absoluteAngleDifference > 0f) ^ (this._currentRotationSpeed > 0f);
			// Speed changes only when braking (within the stopping angle), when reversing, or when
			// the stopping angle is under 70% of the remaining angle; otherwise it is kept.
			if (((absoluteAngleDifference != 0f && stoppingAngle / Math.Abs(absoluteAngleDifference) < 0.7) || withinStoppingAngle) || mustReverse)
			{
				// The XOR picks the sign of the change. Far from the target at speed 100: false ^
				// true = true, so speed rises. Within the stopping angle: true ^ true = false, so
				// speed drops. At speed 0 with a positive angle, mustReverse is true, giving true,
				// so speed rises.
				if ((withinStoppingAngle || mustReverse) ^ (this._currentRotationSpeed > 0f))
				{
					this._currentRotationSpeed = Math.Min(this.RotationSpeedLimit, this._currentRotationSpeed + rotationSpeedStep);
				}
				else
				{
					this._currentRotationSpeed = Math.Max(-this.RotationSpeedLimit, this._currentRotationSpeed - rotationSpeedStep);
				}
			}
			// If the new speed would need more than the remaining angle to stop, it is cut to
			// sqrt(|angle| × acceleration) with its sign kept. For example, 4 degrees left at
			// 20000 gives about 283.
			if (this._currentRotationSpeed * this._currentRotationSpeed / (this.RotationAcceleration / rotationSpeed) > Math.Abs(absoluteAngleDifference) && stoppingAngle < Math.Abs(absoluteAngleDifference))
			{
				this._currentRotationSpeed = ((this._currentRotationSpeed > 0f) ? 1 : -1) * Mathf.Sqrt(Math.Abs(absoluteAngleDifference * this.RotationAcceleration));
			}
			// Once this tick's step covers the remaining angle and the speed is under one step,
			// direction snaps to the look direction and the speed is cleared, so the turn ends at
			// rest on the target.
			if (Math.Abs(absoluteAngleDifference) <= Math.Abs(this._currentRotationSpeed * time) && Math.Abs(this._currentRotationSpeed) < rotationSpeedStep)
			{
				this._currentRotationSpeed = 0f;
				agent.MovementDir = lookDir;
				return;
			}
			// The heading advances by speed × time degrees, e.g. 200 × 0.016 = 3.2, and is rebuilt
			// as a horizontal unit vector.
			agent.MovementDir = new Vector3(GeomHelper.Get2DVectorByAngleInDegrees(movementAngle + this._currentRotationSpeed * time), 0f).Normalize();
		}

		/// <summary>
		/// Snaps straight to the flattened look direction; _currentRotationSpeed is left as it was.
		/// </summary>
		private void UpdateDirectionLinear(Agent agent, float time)
		{
			Vector3 lookDir = agent.LookDir;
			lookDir.Z = 0f;
			lookDir = lookDir.Normalize();
			float movementAngle = GeomHelper.Get2DAngleInDegrees(agent.MovementDir.XY);
			float lookAngle = GeomHelper.Get2DAngleInDegrees(lookDir.XY);
			float absoluteAngleDifference = GeomHelper.GetAbsoluteAngleDifference(movementAngle, lookAngle);
			agent.MovementDir = lookDir;
		}

		private void UpdateVelocity(Agent agent, float time)
		{
			AgentControlFlags controlFlags = AgentExtension.Get<HumanAgentData>(agent).ControlFlags;
			if (!controlFlags.Equals(AgentControlFlags.None) && agent.Player != null && agent.GetPlayerData<PlayerData>() != null)
			{
				agent.GetPlayerData<PlayerData>().LastActive = Engine.Time;
			}
			// While airborne, only gravity is applied (9.81 × time off vertical speed) and
			// airborne time accumulates.
			if (!agent.IsOnGround)
			{
				agent.Velocity += new Vector3(0f, 0f, -9.81f) * time;
				this._timeSinceGrounded += time;
				return;
			}
			// WasOnGround comes from HumanAgentData and is not updated here. A landing after at
			// least STUMBLE_TIME in the air divides the whole velocity by 3 and ends the tick;
			// shorter hops only reset the timer.
			if (agent.IsOnGround && !AgentExtension.Get<HumanAgentData>(agent).WasOnGround)
			{
				if (this._timeSinceGrounded >= STUMBLE_TIME)
				{
					agent.Velocity /= 3f;
					this._timeSinceGrounded = 0f;
					return;
				}
				else
				{
					this._timeSinceGrounded = 0f;
				}
			}
			Vector3 velocity = agent.Velocity;
			float groundSpeed = velocity.XY.Length();
			// The weight falls with ground speed and has a floor of 0.3. At speed 3, 3^0.7 ≈ 2.16
			// gives 1 − 0.36 = 0.64; from about speed 7.8 up it stays at 0.3.
			float frictionWeight = Math.Max(0.3f, 1f - Mathf.Pow(groundSpeed, 0.7f) / 6f);
			Vector3 newVelocity = agent.Velocity;
			// This loss is added to the acceleration budget below, so the step toward the target
			// can win back what damping took this tick.
			float dampingLoss = groundSpeed * _dampingCoeff * time * frictionWeight * 0.5f;
			newVelocity -= new Vector3(newVelocity.XY * _dampingCoeff * time * frictionWeight * 0.5f, 0f);
			bool sprinting = false;
			Vector3 moveAccel;
			// Priority is forward, then backward, walk, right, left. Sprint counts only with
			// forward and overrides strafing; walking halves the forward vectors.
			if ((controlFlags & AgentControlFlags.MoveForward) == AgentControlFlags.MoveForward)
			{
				if ((controlFlags & AgentControlFlags.Sprint) == AgentControlFlags.Sprint)
				{
					sprinting = true;
					moveAccel = _moveFwdSprintAccel;
				}
				else if ((controlFlags & AgentControlFlags.MoveRight) == AgentControlFlags.MoveRight)
				{
					moveAccel = _moveFwdRightAccel;
				}
				else if ((controlFlags & AgentControlFlags.MoveLeft) == AgentControlFlags.MoveLeft)
				{
					moveAccel = _moveFwdLeftAccel;
				}
				else
				{
					moveAccel = _moveFwdAccel;
				}
			}
			else if ((controlFlags & AgentControlFlags.MoveBackward) == AgentControlFlags.MoveBackward)
			{
				if ((controlFlags & AgentControlFlags.MoveRight) == AgentControlFlags.MoveRight)
				{
					moveAccel = _moveBackRightAccel;
				}
				else if ((controlFlags & AgentControlFlags.MoveLeft) == AgentControlFlags.MoveLeft)
				{
					moveAccel = _moveBackLeftAccel;
				}
				else
				{
					moveAccel = _moveBackAccel;
				}
			}
			else if ((controlFlags & AgentControlFlags.Walk) == AgentControlFlags.Walk)
			{
				if ((controlFlags & AgentControlFlags.MoveRight) == AgentControlFlags.MoveRight)
				{
					moveAccel = _moveFwdRightAccel / 2f;
				}
				else if ((controlFlags & AgentControlFlags.MoveLeft) == AgentControlFlags.MoveLeft)
				{
					moveAccel = _moveFwdLeftAccel / 2f;
				}
				else
				{
					moveAccel = _moveFwdAccel / 2f;
				}
			}
			else if ((controlFlags & AgentControlFlags.MoveRight) == AgentControlFlags.MoveRight)
			{
				moveAccel = _moveRightAccel;
			}
			else if ((controlFlags & AgentControlFlags.MoveLeft) == AgentControlFlags.MoveLeft)
			{
				moveAccel = _moveLeftAccel;
			}
			else
			{
				moveAccel = Vector3.Zero;
			}
			Vector2 jumpTargetXY;
			float jumpHeightScale;
			Vector2 jumpSteer;
			// Jumping replaces this tick's ground movement. The horizontal target is scaled by
			// MovementSpeed even while walking. Velocity moves one unit toward the target when it
			// is 1 or more away; otherwise it is set to the target.
			if ((controlFlags & AgentControlFlags.Jump) == AgentControlFlags.Jump && Engine.Time - AgentExtension.Get<HumanAgentData>(agent).LastJumped > 2f)
			{
				velocity = agent.Position.Rotation.Parent(moveAccel);
				jumpTargetXY = velocity.XY * this.MovementSpeed;
				jumpHeightScale = Mathf.Sqrt(this.JumpHeightMultiplier);
				velocity = agent.Velocity;
				jumpSteer = jumpTargetXY - velocity.XY;
				Vector2 jumpVelocityXY;
				if (!(jumpSteer.LengthSqr() < 1f))
				{
					velocity = agent.Velocity;
					jumpVelocityXY = velocity.XY + jumpSteer.Normalize();
				}
				else
				{
					jumpVelocityXY = jumpTargetXY;
				}
				// For example, a JumpHeightMultiplier of 4 gives a vertical speed of 3 × 2 = 6.
				agent.Velocity = new Vector3(jumpVelocityXY, 3f * jumpHeightScale);
				AgentExtension.Get<HumanAgentData>(agent).LastJumped = Engine.Time;
				return;
			}
			Vector3 targetVelocity = Vector3.Zero;
			if ((controlFlags & AgentControlFlags.Walk) == AgentControlFlags.Walk)
			{
				targetVelocity = agent.Position.Rotation.Parent(moveAccel);
			}
			else
			{
				targetVelocity = agent.Position.Rotation.Parent(moveAccel) * this.MovementSpeed;
			}
			// moveDelta starts from the damped velocity, while speedShortfall and turnAngle use
			// the velocity before damping.
			velocity = targetVelocity - newVelocity;
			Vector2 moveDelta = velocity.XY;
			float moveDeltaLength = moveDelta.Length();
			Vector2 xy = targetVelocity.XY;
			float targetSpeed = xy.Length();
			velocity = agent.Velocity;
			xy = velocity.XY;
			float speedShortfall = targetSpeed - xy.Length();
			xy = targetVelocity.XY;
			velocity = agent.Velocity;
			float velocityDot = xy.Dot(velocity.XY);
			xy = targetVelocity.XY;
			float targetSpeedForAngle = xy.Length();
			velocity = agent.Velocity;
			xy = velocity.XY;
			// turnAngle is NaN when either vector is zero (0/0); the sprint check below treats NaN
			// like a straight run.
			float turnAngle = Mathf.Acos(velocityDot / (targetSpeedForAngle * xy.Length()));
			float accelerationFactor = 1f;
			// Within _sprintRunDiff of the target speed, acceleration uses sprint_factor, which
			// grows by 0.01 × time while running straight and shrinks otherwise. In every other
			// state it decays ten times faster and acceleration stays full; the factor is always
			// clamped to [0.025, 0.15].
			if (sprinting && speedShortfall < _sprintRunDiff)
			{
				if (turnAngle < 6.5f * time || float.IsNaN(turnAngle))
				{
					this.sprint_factor = Mathf.Clamp(this.sprint_factor + 0.01f * time, 0.025f, 0.15f);
				}
				else
				{
					this.sprint_factor = Mathf.Clamp(this.sprint_factor - 0.01f * time, 0.025f, 0.15f);
				}
				accelerationFactor = this.sprint_factor;
			}
			else
			{
				this.sprint_factor = Mathf.Clamp(this.sprint_factor - 0.1f * time, 0.025f, 0.15f);
			}
			// For example, time 0.016 with factor 1 gives 0.12 plus dampingLoss. A smaller delta
			// snaps to the target, Z included.
			float accelerationBudget = time * this.MovementAcceleration * 7.5f * accelerationFactor + dampingLoss;
			if (moveDeltaLength < accelerationBudget)
			{
				newVelocity = targetVelocity;
			}
			else
			{
				newVelocity += new Vector3(moveDelta.Normalize() * accelerationBudget, 0f);
			}
			// A vertical speed of zero or less becomes at most −5: −1 becomes −5, while −8 stays.
			agent.Velocity = new Vector3(newVelocity.XY, (newVelocity.Z > 0f) ? newVelocity.Z : Math.Min(newVelocity.Z, -5f));
		}

		public const float DEFAULT_ROTATION_SPEED = 360f;

		private const float _dampingCoeff = 3.6f;

		public float RotationSpeedLimit = DEFAULT_ROTATION_SPEED;

		public float RotationAcceleration = 20000f;

		public float JumpHeightMultiplier = 1f;

		public float MovementSpeed = 1f;

		public float MovementAcceleration = 1f;

		public float RotationSpeed = 1f;

		/// <summary>
		/// Signed rotation speed in degrees per unit time; its sign gives the turning direction.
		/// </summary>
		private float _currentRotationSpeed;

		private float _timeSinceGrounded;

		private const float STUMBLE_TIME = 0.5f;

		private float sprint_factor = 0.025f;

		/// <summary>
		/// The move vectors use the local frame with +Y forward and +X right. Each diagonal has a
		/// length of about 3.18 (2.248 × √2).
		/// </summary>
		private static Vector3 _moveFwdSprintAccel = new Vector3(0f, 4.374f, 0f);

		private static Vector3 _moveFwdAccel = new Vector3(0f, 3.208f, 0f);

		private static Vector3 _moveFwdRightAccel = new Vector3(2.248f, 2.248f, 0f);

		private static Vector3 _moveFwdLeftAccel = new Vector3(-2.248f, 2.248f, 0f);

		private static Vector3 _moveRightAccel = new Vector3(2.354f, 0f, 0f);

		private static Vector3 _moveLeftAccel = new Vector3(-2.354f, 0f, 0f);

		private static Vector3 _moveBackRightAccel = new Vector3(1.353f, -1.353f, 0f);

		private static Vector3 _moveBackLeftAccel = new Vector3(-1.353f, -1.353f, 0f);

		private static Vector3 _moveBackAccel = new Vector3(0f, -1.914f, 0f);

		/// <summary>
		/// Works out to 4.374 − 3.208 = 1.166. Static initializers run in textual order, so this
		/// must stay below the vectors it reads.
		/// </summary>
		private static float _sprintRunDiff = (_moveFwdAccel - _moveFwdSprintAccel).Length();
	}
}
