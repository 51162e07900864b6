using BelroTo.Sdk.Internals;
using System;
using BelroTo.Sdk;
namespace BelroTo.Mod
{
    /// <summary>
    /// Per-agent movement integrator: turns the movement direction toward the look direction and
    /// updates velocity each tick. Holds per-agent state (turn rate, airborne time, sprint factor),
    /// so one instance serves one agent.
    /// </summary>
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

		/// <summary>
		/// Turns MovementDir toward the horizontal look direction with an accelerating,
		/// speed-limited turn rate instead of snapping. Does nothing when RotationSpeed is below
		/// 0.0001.
		/// </summary>
		private void UpdateDirection(Agent agent, float time)
		{
			float rotationSpeed = this.RotationSpeed;
			if (rotationSpeed < 0.0001f)
			{
				return;
			}
			Vector3 vector = agent.LookDir;
			vector.Z = 0f;
			vector = vector.Normalize();
			float num = GeomHelper.Get2DAngleInDegrees(agent.MovementDir.XY);
			float num2 = GeomHelper.Get2DAngleInDegrees(vector.XY);
			float absoluteAngleDifference = GeomHelper.GetAbsoluteAngleDifference(num, num2);
			float num3 = this.RotationAcceleration * time * rotationSpeed;
			// Stopping distance at the current turn rate: v^2 / (RotationAcceleration /
			// RotationSpeed). With defaults, 360 deg/s gives 360*360/20000 = 6.48 degrees.
			float num4 = this._currentRotationSpeed * this._currentRotationSpeed / (this.RotationAcceleration / rotationSpeed);
			bool flag = Math.Abs(absoluteAngleDifference) < num4;
			// True when the target lies on the opposite side from the current turn, so the turn
			// rate must reverse.
			bool flag2 = (absoluteAngleDifference > 0f) ^ (this._currentRotationSpeed > 0f);
			// Changes the turn rate only when far from the target (stopping distance under 70% of
			// the gap), already inside stopping distance, or turning the wrong way.
			if (((absoluteAngleDifference != 0f && num4 / Math.Abs(absoluteAngleDifference) < 0.7) || flag) || flag2)
			{
				if ((flag || flag2) ^ (this._currentRotationSpeed > 0f))
				{
					this._currentRotationSpeed = Math.Min(this.RotationSpeedLimit, this._currentRotationSpeed + num3);
				}
				else
				{
					this._currentRotationSpeed = Math.Max(-this.RotationSpeedLimit, this._currentRotationSpeed - num3);
				}
			}
			// If this tick's change now overshoots the braking distance, the rate is reset to
			// sqrt(gap * acceleration), the speed that can still stop at the target.
			if (this._currentRotationSpeed * this._currentRotationSpeed / (this.RotationAcceleration / rotationSpeed) > Math.Abs(absoluteAngleDifference) && num4 < Math.Abs(absoluteAngleDifference))
			{
				this._currentRotationSpeed = ((this._currentRotationSpeed > 0f) ? 1 : -1) * Mathf.Sqrt(Math.Abs(absoluteAngleDifference * this.RotationAcceleration));
			}
			// Snaps to the target and clears the turn rate once this tick would reach it at a low
			// rate, so the direction does not jitter around the target.
			if (Math.Abs(absoluteAngleDifference) <= Math.Abs(this._currentRotationSpeed * time) && Math.Abs(this._currentRotationSpeed) < num3)
			{
				this._currentRotationSpeed = 0f;
				agent.MovementDir = vector;
				return;
			}
			agent.MovementDir = new Vector3(GeomHelper.Get2DVectorByAngleInDegrees(num + this._currentRotationSpeed * time), 0f).Normalize();
		}

		/// <summary>
		/// Sets MovementDir straight to the horizontal look direction with no turn-rate state.
		/// </summary>
		private void UpdateDirectionLinear(Agent agent, float time)
		{
			Vector3 vector = agent.LookDir;
			vector.Z = 0f;
			vector = vector.Normalize();
			float num = GeomHelper.Get2DAngleInDegrees(agent.MovementDir.XY);
			float num2 = GeomHelper.Get2DAngleInDegrees(vector.XY);
			float absoluteAngleDifference = GeomHelper.GetAbsoluteAngleDifference(num, num2);
			agent.MovementDir = vector;
		}

		/// <summary>
		/// Applies gravity in the air, slows heavy landings, damps and accelerates ground velocity
		/// from the control flags, and handles jumps.
		/// </summary>
		private void UpdateVelocity(Agent agent, float time)
		{
			AgentControlFlags controlFlags = AgentExtension.Get<HumanAgentData>(agent).ControlFlags;
			// Any held control counts as player activity for LastActive.
			if (!controlFlags.Equals(AgentControlFlags.None) && agent.Player != null && agent.GetPlayerData<PlayerData>() != null)
			{
				agent.GetPlayerData<PlayerData>().LastActive = Engine.Time;
			}
			if (!agent.IsOnGround)
			{
				agent.Velocity += new Vector3(0f, 0f, -9.81f) * time;
				this._timeSinceGrounded += time;
				return;
			}
			// First grounded tick after a fall: a fall of 0.5 s or more cuts velocity to a third
			// and skips input for this tick.
			if (agent.IsOnGround && !AgentExtension.Get<HumanAgentData>(agent).WasOnGround)
			{
				if (this._timeSinceGrounded >= 0.5f)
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
			float num = velocity.XY.Length();
			// Friction weight drops as ground speed rises, never below 0.3. At 1 m/s it is 1 -
			// 1/6, about 0.83.
			float num2 = Math.Max(0.3f, 1f - Mathf.Pow(num, 0.7f) / 6f);
			Vector3 vector = agent.Velocity;
			// Damping removed this tick; added back into the acceleration budget below so damping
			// does not slow the approach to the target speed.
			float num3 = num * _dampingCoeff * time * num2 * 0.5f;
			vector -= new Vector3(vector.XY * _dampingCoeff * time * num2 * 0.5f, 0f);
			bool flag = false;
			Vector3 vector2;
			if ((controlFlags & AgentControlFlags.MoveForward) == AgentControlFlags.MoveForward)
			{
				if ((controlFlags & AgentControlFlags.Sprint) == AgentControlFlags.Sprint)
				{
					flag = true;
					vector2 = _moveFwdSprintAccel;
				}
				else if ((controlFlags & AgentControlFlags.MoveRight) == AgentControlFlags.MoveRight)
				{
					vector2 = _moveFwdRightAccel;
				}
				else if ((controlFlags & AgentControlFlags.MoveLeft) == AgentControlFlags.MoveLeft)
				{
					vector2 = _moveFwdLeftAccel;
				}
				else
				{
					vector2 = _moveFwdAccel;
				}
			}
			else if ((controlFlags & AgentControlFlags.MoveBackward) == AgentControlFlags.MoveBackward)
			{
				if ((controlFlags & AgentControlFlags.MoveRight) == AgentControlFlags.MoveRight)
				{
					vector2 = _moveBackRightAccel;
				}
				else if ((controlFlags & AgentControlFlags.MoveLeft) == AgentControlFlags.MoveLeft)
				{
					vector2 = _moveBackLeftAccel;
				}
				else
				{
					vector2 = _moveBackAccel;
				}
			}
			else if ((controlFlags & AgentControlFlags.Walk) == AgentControlFlags.Walk)
			{
				if ((controlFlags & AgentControlFlags.MoveRight) == AgentControlFlags.MoveRight)
				{
					vector2 = _moveFwdRightAccel / 2f;
				}
				else if ((controlFlags & AgentControlFlags.MoveLeft) == AgentControlFlags.MoveLeft)
				{
					vector2 = _moveFwdLeftAccel / 2f;
				}
				else
				{
					vector2 = _moveFwdAccel / 2f;
				}
			}
			else if ((controlFlags & AgentControlFlags.MoveRight) == AgentControlFlags.MoveRight)
			{
				vector2 = _moveRightAccel;
			}
			else if ((controlFlags & AgentControlFlags.MoveLeft) == AgentControlFlags.MoveLeft)
			{
				vector2 = _moveLeftAccel;
			}
			else
			{
				vector2 = Vector3.Zero;
			}
			Vector2 vector3;
			float num4;
			Vector2 xy;
			// Jumps are allowed at most once per 2 seconds of engine time.
			if ((controlFlags & AgentControlFlags.Jump) == AgentControlFlags.Jump && Engine.Time - AgentExtension.Get<HumanAgentData>(agent).LastJumped > (double)2f)
			{
				velocity = agent.Position.Rotation.Parent(vector2);
				vector3 = velocity.XY * this.MovementSpeed;
				num4 = Mathf.Sqrt(this.JumpHeightMultiplier);
				Vector2 xy2 = vector3;
				velocity = agent.Velocity;
				xy = xy2 - velocity.XY;
				Agent agent2 = agent;
				Vector2 vector4;
				// Steers horizontal velocity at most 1 unit toward the intended move, or takes it
				// fully when within 1. Vertical speed is 3 * sqrt(JumpHeightMultiplier).
				if (!(xy.LengthSqr() < 1f))
				{
					velocity = agent.Velocity;
					vector4 = velocity.XY + xy.Normalize();
				}
				else
				{
					vector4 = vector3;
				}
				agent2.Velocity = new Vector3(vector4, 3f * num4);
				AgentExtension.Get<HumanAgentData>(agent).LastJumped = Engine.Time;
				return;
			}
			Vector3 vector5 = Vector3.Zero;
			if ((controlFlags & AgentControlFlags.Walk) == AgentControlFlags.Walk)
			{
				vector5 = agent.Position.Rotation.Parent(vector2);
			}
			else
			{
				vector5 = agent.Position.Rotation.Parent(vector2) * this.MovementSpeed;
			}
			velocity = vector5 - vector;
			Vector2 moveDelta = velocity.XY;
			float num5 = moveDelta.Length();
			Vector2 xy3 = vector5.XY;
			float num6 = xy3.Length();
			velocity = agent.Velocity;
			xy3 = velocity.XY;
			float num7 = num6 - xy3.Length();
			xy3 = vector5.XY;
			velocity = agent.Velocity;
			float num8 = xy3.Dot(velocity.XY);
			xy3 = vector5.XY;
			float num9 = xy3.Length();
			velocity = agent.Velocity;
			xy3 = velocity.XY;
			// Angle between the intended and current horizontal velocity. It is NaN when either is
			// zero, and that case counts as aligned.
			float num10 = Mathf.Acos(num8 / (num9 * xy3.Length()));
			float num11 = 1f;
			// While sprinting near sprint speed, sprint_factor grows slowly while heading straight
			// and shrinks when turning, always within 0.025 to 0.15, so sprint builds up over
			// time.
			if (flag && num7 < _sprintRunDiff)
			{
				if (num10 < 6.5f * time || float.IsNaN(num10))
				{
					this.sprint_factor = Mathf.Clamp(this.sprint_factor + 0.01f * time, 0.025f, 0.15f);
				}
				else
				{
					this.sprint_factor = Mathf.Clamp(this.sprint_factor - 0.01f * time, 0.025f, 0.15f);
				}
				num11 = this.sprint_factor;
			}
			else
			{
				this.sprint_factor = Mathf.Clamp(this.sprint_factor - 0.1f * time, 0.025f, 0.15f);
			}
			float num12 = time * this.MovementAcceleration * 7.5f * num11 + num3;
			// Reaches the target velocity outright when it lies within this tick's acceleration
			// budget, so it does not overshoot.
			if (num5 < num12)
			{
				vector = vector5;
			}
			else
			{
				vector += new Vector3(moveDelta.Normalize() * num12, 0f);
			}
			// Downward speed on the ground is at least 5 to keep the agent pressed to slopes.
			// Upward speed is kept.
			agent.Velocity = new Vector3(vector.XY, (vector.Z > 0f) ? vector.Z : Math.Min(vector.Z, -5f));
		}

		public const float DEFAULT_ROTATION_SPEED = 360f;

		private const float _dampingCoeff = 3.6f;

		public float RotationSpeedLimit = 360f;

		public float RotationAcceleration = 20000f;

		public float JumpHeightMultiplier = 1f;

		public float MovementSpeed = 1f;

		public float MovementAcceleration = 1f;

		public float RotationSpeed = 1f;

		private float _currentRotationSpeed;

		private float _timeSinceGrounded;

		private const float STUMBLE_TIME = 0.5f;

		private float sprint_factor = 0.025f;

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
		/// Speed gap between plain forward and sprint accelerations, 4.374 - 3.208 = 1.166.
		/// </summary>
		private static float _sprintRunDiff = (_moveFwdAccel - _moveFwdSprintAccel).Length();
	}
}
