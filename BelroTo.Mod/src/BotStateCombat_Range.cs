/*
 * Runs a bot's bow or crossbow fighting each frame. It keeps the bot between 10 and 35 units from
 * the target, fleeing when nearer and chasing when farther or when line of sight is lost; the
 * sight check runs once a second. Aiming starts in StartAim, which rolls a hold time and aim
 * deviation into fields. The AttackHold branch of OnUpdate then reads these to steer the look
 * direction, leading the target and allowing for drop. Inside 2.5 units it stops the ranged logic
 * and asks for a weapon switch, unless the bot is forced to stay ranged.
 */
namespace BelroTo.Mod
{
using global::BelroTo.Sdk.Internals;
  using global::System;

  class BotStateCombat_Range : BotStateCombat
  {
    /// <summary>
    /// Hold-time countdown set by StartAim to 1.25 to 2.5; once it reaches zero during AttackHold,
    /// the shot is released.
    /// </summary>
    float _TimeBeforeReleaseAttack;

    /// <summary>
    /// Aim offsets in radians, rolled by StartAim; zero means aiming straight at the predicted
    /// point.
    /// </summary>
    float _DeviationAngleZ;
    float _DeviationAngleXY;
    /// <summary>
    /// Seconds until the next line-of-sight test; resetting it to 0 in OnStart makes the first
    /// update test at once.
    /// </summary>
    float _TimeBeforeNextLoS = 0.0f;
    bool _bCanSeeTarget = false;

    public override void OnStart(HSM hsm, HSMState parent)
    {
      _TimeBeforeNextLoS = 0.0f;
      _bCanSeeTarget = false;
    }

    public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
    {
      Bot bot = GetBot(hsm);
      Vector3 vectToTarget = bot.TargetAgent.Position.Translation - bot.Position;
      vectToTarget.Z = 0;
      float distToTargetSq = vectToTarget.LengthSqr();

      float rangedSafeZone = 2.5f;
      if (distToTargetSq < rangedSafeZone * rangedSafeZone && !bot.ForcedToRanged)
      {
        // Ensure weapon is drawn at the ready.
        if (bot.HumanAgentData.Combat.IntendedAction != CombatAction.Null)
        {
          // Two steps over separate frames: first the pending intended action is cleared, and only
          // once it is Null is the weapon switch requested. Returning Continue runs no movement
          // child meanwhile.
          bot.HumanAgentData.Combat.SetIntendedAction(CombatAction.Null);
        }
        else
        {
          bot.HumanAgentData.Combat.ReceivedWeaponSwitchMessage(true);
        }
        return HSM.Transition_Continue();
      }

      // update visibility to target only at low rate
      _TimeBeforeNextLoS -= deltaTime; 
      if (_TimeBeforeNextLoS <= 0.0f)
      {
        // At most one CanSee call per second. _bCanSeeTarget can be up to a second stale, and
        // StartAim also depends on it.
        _TimeBeforeNextLoS = 1.0f;
        _bCanSeeTarget = bot.CanSee(bot.TargetAgent);
      }

      if (CanMove(bot))
      {
        float closestDistanceToTarget = 10f;
        float furthestDistanceToTarget = 35f;

        // Lost sight or beyond 35 units: move straight to the target's raw position, which is not
        // projected to the ground like the other goals.
        if (!_bCanSeeTarget || distToTargetSq > furthestDistanceToTarget * furthestDistanceToTarget)
        {
          // Seek target
          bot.TargetLocation = bot.TargetAgent.Position.Translation;
          bot.SetMoveParams(Bot.ELookAtType.Ahead, true);
          return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);
        }
        if (distToTargetSq < closestDistanceToTarget * closestDistanceToTarget)
        {
          // Run away from target
          if (distToTargetSq <= float.Epsilon)
          {
            vectToTarget.X = 1;
          }
          // Aiming only begins from Idle; the bot keeps backing off while it aims.
          if (bot.HumanAgentData.Combat.Action == CombatAction.Idle)
          {
            StartAim(bot);
          }
          Vector3 normal = vectToTarget.Normalize();
          // Goal is 11 units from the target on the bot's side, just past the 10-unit minimum. For
          // example, a bot 4 units away retreats about 7 more.
          bot.TargetLocation = GetPositionOnGround(bot.TargetAgent.Position.Translation - normal * (closestDistanceToTarget + 1.0f));
          bot.SetMoveParams(Bot.ELookAtType.TargetAgent, distToTargetSq > 25);
          return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);
        }
        else
        {
          // Look at target, don't move
          var fromRotTransform = bot.Agent.Position;
          fromRotTransform = fromRotTransform.LookAt(bot.TargetAgent.Position.Translation);
          bot.Agent.LookDir = fromRotTransform.Forward;
        }
      }

      // Face target, keep at distance.
      switch (bot.HumanAgentData.Combat.Action)
      {
        case CombatAction.Null:
        case CombatAction.Idle:
          StartAim(bot);
          break;
        case CombatAction.Hurt:
        case CombatAction.AttackRelease:
          // Can't control bot during those actions. Let out the stored action for later.
          bot.HumanAgentData.Combat.SetIntendedAction(CombatAction.Null, -1);
          break;
        case CombatAction.AttackHold:
          Transform weaponBone = GetWeaponTransform(bot);
          Vector3 weaponDir = weaponBone.Forward;
          // Aims at the hip bone, led by the target's horizontal velocity over the projectile's
          // flight time. With a speed of 29, a target 29 units away leads by one second of its
          // motion.
          Vector3 target = bot.TargetAgent.GetBonePosition((int)Common.Common.Bones.Hip).Translation;

          float projectileSpeed = 29f;
          float tDistToTarget = (bot.TargetAgent.Position.Translation - bot.Position).Length();
          float tFlyTime = tDistToTarget / projectileSpeed;
          target += new Vector3(bot.TargetAgent.Velocity.XY, 0) * tFlyTime;
          target.Z += GetProjectileDropCompensation(bot, tDistToTarget);

          // Signed yaw between the bot's body and the weapon bone, with the sign from the cross
          // product's Z. Subtracting it below turns the body so the weapon, not the torso, points
          // at the target.
          Vector3 normBotFwd = new Vector3(bot.Agent.Position.Forward.XY, 0).Normalize();
          Vector3 normWeaponDir2D = new Vector3(weaponDir.XY, 0).Normalize();
          var dotBotWeapon2D = normBotFwd.Dot(normWeaponDir2D);
          var angleBotWeapon2D = Mathf.Acos(Mathf.Clamp(dotBotWeapon2D, -1, 1));
          if (normBotFwd.Cross(normWeaponDir2D).Z < 0) { angleBotWeapon2D = -angleBotWeapon2D; }

          var fromWeaponToTargetDir = target - weaponBone.Translation;
          var normWeaponToTargetDir = fromWeaponToTargetDir.Normalize();

          // Pitch toward the target: the angle of (1, 0, z) from the X axis grows with the Z part
          // of the unit direction, and it is negative when aiming down.
          var weaponDirUp = new Vector3(1, 0, normWeaponToTargetDir.Z).Normalize();
          var xAxis = new Vector3(1, 0, 0);

          var dotWeaponDirUp = weaponDirUp.Dot(xAxis);
          var angleWeaponDirUp = Mathf.Acos(Mathf.Clamp(dotWeaponDirUp, -1, 1));
          if (normWeaponToTargetDir.Z < 0) { angleWeaponDirUp = -angleWeaponDirUp; }

          var toTgt = (target - bot.Position);
          toTgt.Z = 0;
          var lookDir = toTgt.RotateY(_DeviationAngleXY).RotateZ(-angleBotWeapon2D + _DeviationAngleZ);
          // Vertical part of the look direction: the sine of 0.85 of half the pitch angle.
          lookDir.Z = Mathf.Sin(angleWeaponDirUp * 0.85f / 2);

          if (float.IsNaN(lookDir.X) || float.IsNaN(lookDir.Y) || float.IsNaN(lookDir.Z))
          {
            Game.Message("Look Direction isn't valid, this is bad.");
            Game.Message("Bot at: " + bot.Position);
            Game.Message("Target at: " + bot.TargetAgent.Position.Translation);
            Game.Message("Target loc: " + target);
            Game.Message("lookDir: " + lookDir);
            Game.Message("angleWeaponDirUp " + angleWeaponDirUp + "dotWeaponDirUp: " + dotWeaponDirUp + " weaponToTargetDir: " + normWeaponToTargetDir);
            Game.Message("angleBotWeapon2D: " + angleBotWeapon2D + " dotBotWeapon2D " + dotBotWeapon2D);
            if (bot.TargetAgent != null && bot.TargetAgent.Valid && bot.TargetAgent.IsAlive)
            {
              Game.Message("Target name: " + bot.TargetAgent.GetPlayerData<PlayerData>().Name);
            }
            else
            {
              Game.Message("Player is dead.");
            }
            // A NaN direction is logged with the values that produced it, then replaced by zero so
            // it never reaches the agent.
            lookDir = Vector3.Zero;
          }

          bot.Agent.LookDir = lookDir;

          _TimeBeforeReleaseAttack -= deltaTime;
          if (_TimeBeforeReleaseAttack <= 0.0f)
          {
            // Hold time elapsed: asking for AttackReady ends the hold and releases the shot.
            bot.HumanAgentData.Combat.SetIntendedAction(CombatAction.AttackReady);
          }
          break;
        case CombatAction.AttackReady:
        case CombatAction.AttackReturn:
        case CombatAction.RangedNocking:
        case CombatAction.RangedUnNocking:
        case CombatAction.RangedNocked:
        case CombatAction.RangedPulling:
          break;
        default:
          Game.Message("Unhandled action: " + bot.HumanAgentData.Combat.Action);
          break;
      }
      return HSM.Transition_Continue();
    }

    /// <summary>
    /// Does nothing without line of sight. Otherwise it rolls the hold time and the aim deviation,
    /// then requests DefendRaise to begin drawing.
    /// </summary>
    public void StartAim(Bot botOwner)
    {
      if (_bCanSeeTarget)
      {
        _TimeBeforeReleaseAttack = Bot.Random.NextFloat(1.25f, 2.5f);
        float minZDev = 0.0f;
        float maxZDev = 0.0f;
        float minXYDev = 0.0f;
        float maxXYDev = 0.0f;
        // A roll at or under this value gives zero deviation, so it is in effect the chance of an
        // exact shot. Bow on Normal: 0.75 × 0.65 = 0.4875; crossbow on Normal: 0.65. Difficulties
        // not listed keep the base value, with zero deviation ranges.
        float missChance = 0.75f;

        // Crossbows are really harsh to use, gotta compensate
        if (botOwner.HumanAgentData.Combat.SpecificCombat.WeaponType == WeaponType.Crossbow)
        {
          missChance = 1.0f;
        }

        switch (botOwner.SelectedDifficulty)
        {
          case Bot.Difficulty.Very_Easy:
            missChance *= 0.5f;
            minZDev = 1.0f;
            maxZDev = 7.0f;
            minXYDev = 1.0f;
            maxXYDev = 7.0f;
            break;
          case Bot.Difficulty.Easy:
            missChance *= 0.5f;
            minZDev = 1.0f;
            maxZDev = 5.0f;
            minXYDev = 1.0f;
            maxXYDev = 5.0f;
            break;
          case Bot.Difficulty.Normal:
            missChance *= 0.65f;
            minZDev = 0.0f;
            maxZDev = 2.0f;
            minXYDev = 0.0f;
            maxXYDev = 2.0f;
            break;
          case Bot.Difficulty.Hard:
            missChance *= 0.8f;
            minZDev = 0.0f;
            maxZDev = 1.0f;
            minXYDev = 0.0f;
            maxXYDev = 1.0f;
            break;
        }

        // Miss chance baby
        if (Bot.Random.NextFloat(1.0f) <= missChance)
        {
          _DeviationAngleZ = 0;
          _DeviationAngleXY = 0;
        }
        else
        {
          // A random sign times a magnitude within the difficulty's degree range, converted to
          // radians. On Easy, for example, each axis is off by 1 to 5 degrees either way.
          _DeviationAngleZ = (Bot.Random.NextFloat(1.0f) > 0.5f ? 1.0f : -1.0f) * Bot.Random.NextFloat(minZDev, maxZDev) * MathHelper.DegToRad;
          _DeviationAngleXY = (Bot.Random.NextFloat(1.0f) > 0.5f ? 1.0f : -1.0f) * Bot.Random.NextFloat(minXYDev, maxXYDev) * MathHelper.DegToRad;
        }

        botOwner.HumanAgentData.Combat.SetIntendedAction(CombatAction.DefendRaise);
      }
    }

    /// <summary>
    /// False during drawing, holding, releasing and hurt, so the bot doesn't move or turn its body
    /// mid-shot.
    /// </summary>
    public bool CanMove(Bot botOwner)
    {
      return (
        botOwner.HumanAgentData.Combat.Action != CombatAction.AttackHold &&
        botOwner.HumanAgentData.Combat.Action != CombatAction.AttackRelease &&
        botOwner.HumanAgentData.Combat.Action != CombatAction.Hurt &&
        botOwner.HumanAgentData.Combat.Action != CombatAction.RangedNocking &&
        botOwner.HumanAgentData.Combat.Action != CombatAction.RangedPulling &&
        botOwner.HumanAgentData.Combat.Action != CombatAction.RangedUnNocking &&
        botOwner.HumanAgentData.Combat.Action != CombatAction.RangedNocked
        );
    }

    Transform GetWeaponTransform(Bot botOwner)
    {
      switch (botOwner.HumanAgentData.Combat.SpecificCombat.WeaponType)
      {
        case WeaponType.Bow:
          return botOwner.Agent.GetBonePosition((int)Common.Common.Bones.Weapon);
        case WeaponType.Crossbow:
          return botOwner.Agent.GetBonePosition((int)Common.Common.Bones.Weapon);
      }
      Game.Message("Unhandled weapon: " + botOwner.HumanAgentData.Combat.SpecificCombat.WeaponType);
      // Other weapon types log a message and return Identity, whose Forward then feeds the aim
      // maths.
      return Transform.Identity;
    }

    float GetProjectileDropCompensation(Bot botOwner, float distToTarget)
    {
      switch (botOwner.HumanAgentData.Combat.SpecificCombat.WeaponType)
      {
        case WeaponType.Bow:
          // Bows need no lift under 15 units; beyond that they add 0.05 per unit, so 20 units
          // raises the aim point by 1.0.
          if (distToTarget < 15)
          {
            return 0;
          }
          return distToTarget * 0.05f;
        case WeaponType.Crossbow:
          // Crossbows start at 22 units with a much flatter 0.0075 per unit, so 30 units adds
          // 0.225.
          if (distToTarget < 22)
          {
            return 0;
          }
          return distToTarget * 0.0075f;
        default:
          Game.Message("Unhandled weapon: " + botOwner.HumanAgentData.Combat.SpecificCombat.WeaponType);
          break;
      }
      return 0.0f;
    }
  }
}
