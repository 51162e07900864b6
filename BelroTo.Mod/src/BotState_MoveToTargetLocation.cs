
/*
 * Walks a bot along a path to bot.TargetLocation. It replans through the AI manager when the goal
 * moves by more than 0.5 units, no more often than every 0.2 time units, and steers waypoint by
 * waypoint by setting look direction and control flags. It stops when the path runs out or cannot
 * be found.
 */
namespace BelroTo.Mod
{
  using global::BelroTo.Sdk.Internals;

  class BotState_MoveToTargetLocation : BotState
  {
    Vector3 m_Destination;
    Vector3[] m_Path;
    int m_PathFollowingIndex;

    public override void OnStart(HSM hsm, HSMState parent)
    {
      m_Path = null;
    }

    public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
    {
      Bot bot = GetBot(hsm);

      // Replans only after the cooldown, and only when there is no path or the goal has shifted
      // more than 0.5 units (0.25 squared).
      if (bot.TimeNextPathingAllowed < Engine.Time && (m_Path == null || (m_Destination - bot.TargetLocation).LengthSqr() > 0.25f))
      {
        m_PathFollowingIndex = 0;
        m_Destination = bot.TargetLocation;
        bot.TimeNextPathingAllowed = Engine.Time + 0.2; // 200ms update time to avoid running the pathfinder all the time.
        if (!BelroTo.Game.AiManager.FindPathToTarget(bot.Position, m_Destination, out m_Path))
        {
          // Can't reach target?
          return HSM.Transition_Stop();
        }
      }

      if (m_Path == null)
      {
        // No path yet because the cooldown blocked the first plan, so wait a frame.
        return HSM.Transition_Continue();
      }

      while (m_PathFollowingIndex < m_Path.Length)
      {
        // Waypoints between the first and last are passed once the bot is within about 0.55 units,
        // since 0.3 is compared with a squared length. The final one uses the bot's
        // StoppingRadius, compared the same way.
        float stoppingRadius = m_PathFollowingIndex == m_Path.Length - 1 ? bot.StoppingRadius : 0.3f;

        Vector3 towardsNextTarget = m_Path[m_PathFollowingIndex] - bot.Position;
        towardsNextTarget.Z = 0;
        if (towardsNextTarget.LengthSqr() > stoppingRadius)
        {
          switch (bot.LookAtType)
          {
            case Bot.ELookAtType.Ahead:
              // Ahead mode turns toward the waypoint and walks forward.
              bot.Agent.LookDir = towardsNextTarget;
              bot.HumanAgentData.ControlFlags = AgentControlFlags.MoveForward;
              break;
            case Bot.ELookAtType.TargetAgent:
              global::BelroTo.Sdk.Internals.Vector3 targetPos = bot.TargetAgent.Position.Translation;
              Vector3 toTarget = targetPos - bot.Position;
              toTarget.Z = 0;
              if (toTarget.LengthSqr() <= float.Epsilon)
              {
                toTarget.X = 1;
              }
              else
              {
                toTarget = toTarget.Normalize();
              }
              bot.Agent.LookDir = toTarget;

              var moveflags = AgentControlFlags.None;
              var dir = new Vector3(towardsNextTarget.XY, 0);
              var normalizedMoveVel = dir.Normalize();

              var dotBotTgt = toTarget.Dot(normalizedMoveVel);
              var angleBotTgt = Mathf.Acos(Mathf.Clamp(dotBotTgt, -1, 1)) * 180f / (float)global::System.Math.PI;
              var angleMargin = 15;
              // With the bot facing the target, movement is split into forward or back plus
              // strafe. Forward or back is set unless the move is within 15 degrees of side-on,
              // and strafe unless it is within 15 degrees of straight. At 45 degrees both are set.
              if (angleBotTgt <= 90 - angleMargin || angleBotTgt >= 90 + angleMargin)
              {
                moveflags |= dotBotTgt >= 0 ? AgentControlFlags.MoveForward : AgentControlFlags.MoveBackward;
              }

              if ((angleBotTgt >= angleMargin) && (angleBotTgt <= 180 - angleMargin))
              {
                // The move direction turned a quarter-turn clockwise about Z; the sign of the look
                // direction against it picks right or left.
                var rightDirection = new Vector3(normalizedMoveVel.Y, -normalizedMoveVel.X, 0);
                moveflags |= (toTarget.Dot(rightDirection) >= 0 ? AgentControlFlags.MoveRight : AgentControlFlags.MoveLeft);
              }

              bot.HumanAgentData.ControlFlags = moveflags;
              break;
          }
          if (bot.bSprint)
          {
            bot.HumanAgentData.ControlFlags |= AgentControlFlags.Sprint;
          }

          return HSM.Transition_Continue();
        }
        else
        {
          // This path bit is done, remove it and move to next.
          m_PathFollowingIndex++;
        }
      }
      // Every waypoint was reached.
      return HSM.Transition_Stop();
    }

    public override void OnStop(HSM hsm)
    {
      var bot = GetBot(hsm);
      // Clears the movement flags so the bot doesn't keep walking after this state ends.
      bot.HumanAgentData.ControlFlags = AgentControlFlags.None;
    }
  }
}
