/*
 * Runs a bot's melee fighting each frame. When the target is within weapon reach, it reads the
 * bot's combat action and the target's, rolls against a per-frame chance to act, and picks a
 * weighted random intended action. Subclasses keyed by the bot's weapon type supply the weights
 * for attacking and blocking. MeleeRandomAction turns the weights into one SetIntendedAction call
 * and rerolls the orbit speed that OnUpdate then uses to circle the target. Every update ends by
 * choosing a ground position and running BotState_MoveToTargetLocation as the child state, so
 * movement goes on whether or not a decision was made.
 */
namespace BelroTo.Mod
{
using global::BelroTo.Sdk.Internals;
  using System;
  using System.Collections.Generic;
  class BotStateCombat_Melee : BotStateCombat
  {
    /// <summary>
    /// Base weight set, used as is by PolearmAiSpecific. The instances keep no state, so one shared
    /// object per weapon type serves every bot.
    /// </summary>
    class WeaponSpecificAction
    {
      /// <summary>
      /// Matches MeleeRandomAction's signature so that method can be passed in; each weight is
      /// relative to the others, and a zero weight leaves that choice out.
      /// </summary>
      public delegate void DelMeleeRandomAction(Bot botOwner, float distToTargetSq, float block = 0, float attack = 0, float release = 0, float parry = 0, float kick = 0, float bash = 0);
      /// <summary>
      /// Not virtual, so every weapon type attacks with the same mix: mostly attack, with small
      /// kick and bash weights that MeleeRandomAction drops unless the target is very close.
      /// </summary>
      public void AttackTarget(Bot botOwner, float distToTargetSq, DelMeleeRandomAction delMeleeRandomAction)
      {
        delMeleeRandomAction(botOwner, distToTargetSq, attack: 10, kick: 0.5f, bash: 0.5f);
      }

      public virtual void BlockAttack(Bot botOwner, float distToTargetSq, DelMeleeRandomAction delMeleeRandomAction)
      {
        delMeleeRandomAction(botOwner, distToTargetSq, block: 10);
      }
    }

    /// <summary>
    /// Mostly holds a block, with a smaller chance to parry (weights 10 to 2).
    /// </summary>
    class OneHandAiSpecific : WeaponSpecificAction
    {
      public override void BlockAttack(Bot botOwner, float distToTargetSq, DelMeleeRandomAction delMeleeRandomAction)
      {
        delMeleeRandomAction(botOwner, distToTargetSq, block: 10, parry: 2);
      }
    }

    class TwoHandAiSpecific : WeaponSpecificAction
    {
      public override void BlockAttack(Bot botOwner, float distToTargetSq, DelMeleeRandomAction delMeleeRandomAction)
      {
        delMeleeRandomAction(botOwner, distToTargetSq, block: 10, parry: 2);
      }
    }

    /// <summary>
    /// Reverses the one-hand mix: parry is weighted 10 and block 2.
    /// </summary>
    class ShieldSwordAiSpecific : WeaponSpecificAction
    {
      public override void BlockAttack(Bot botOwner, float distToTargetSq, DelMeleeRandomAction delMeleeRandomAction)
      {
        delMeleeRandomAction(botOwner, distToTargetSq, block: 2, parry: 10);
      }
    }

    /// <summary>
    /// Only the parry weight is set, so when blocking is chosen a spear-and-shield bot always
    /// parries.
    /// </summary>
    class ShieldSpearAiSpecific : WeaponSpecificAction
    {
      public override void BlockAttack(Bot botOwner, float distToTargetSq, DelMeleeRandomAction delMeleeRandomAction)
      {
        delMeleeRandomAction(botOwner, distToTargetSq, parry: 10);
      }
    }

    class PolearmAiSpecific : WeaponSpecificAction
    {
    }

    /// <summary>
    /// Static and shared by all bots. GetSpecificAI indexes it directly, so a bot whose weapon type
    /// is not one of these five keys makes the indexer throw KeyNotFoundException.
    /// </summary>
    static Dictionary<WeaponType, WeaponSpecificAction> s_SpecificAIs = new Dictionary<WeaponType, WeaponSpecificAction>()
    {
      { WeaponType.OneHand, new OneHandAiSpecific() },
      { WeaponType.TwoHand, new TwoHandAiSpecific() },
      { WeaponType.SpearShield, new ShieldSpearAiSpecific() },
      { WeaponType.Polearm, new PolearmAiSpecific() },
      { WeaponType.OneHandShield, new ShieldSwordAiSpecific() },
    };
    /// <summary>
    /// Rerolled in MeleeRandomAction to a value between -45 and 45, then scaled by deltaTime in
    /// OnUpdate to turn the point the bot moves to around the target.
    /// </summary>
    float m_RotateAroundOpponentSpeed;

    WeaponSpecificAction GetSpecificAI(Bot botOwner)
    {
      return s_SpecificAIs[botOwner.HumanAgentData.Combat.SpecificCombat.WeaponType];
    }

    public override HSMTransition OnUpdate(HSM hsm, float deltaTime, HSMState activeChildState)
    {
      Bot bot = GetBot(hsm);
      // Flattened to the horizontal plane, so height differences don't count toward reach or orbit
      // distance.
      Vector3 vectToTarget = bot.TargetAgent.Position.Translation - bot.Position;
      vectToTarget.Z = 0;
      float distToTargetSq = vectToTarget.LengthSqr();
      // Reach is weapon length plus 1.5, compared squared: a weapon length of 1 gives 2.5, so
      // decisions start below a squared distance of 6.25.
      float mitigatedMeleeWeaponEffectiveRange = bot.HumanAgentData.Inventory.MeleeWeapon.EffectiveLength + 1.5f;
      if (distToTargetSq < mitigatedMeleeWeaponEffectiveRange * mitigatedMeleeWeaponEffectiveRange)
      {
        // A target holding a ranged weapon gets the simpler attack cycle in AttackUnarmedTarget,
        // with no act roll and no difficulty checks.
        if (bot.TargetHumanAgentData.Combat.SpecificCombat.WeaponType.IsRanged())
        {
          AttackUnarmedTarget(bot);
        }
        else
        {
          // Per-frame gate: the bot only decides on frames where the roll lands at or under its
          // act probability for this deltaTime.
          if (Bot.Random.NextDouble() <= bot.GetProbabilityToAct(deltaTime))
          {
            bot.RegisterNewDecision();

            switch (bot.HumanAgentData.Combat.Action)
            {
              case CombatAction.Idle:
              case CombatAction.AttackReturn:
              case CombatAction.AttackImpact:
              case CombatAction.Parried:
              case CombatAction.Hurt:
              case CombatAction.KickStaggerRecover:
              case CombatAction.BashStaggerRecover:
              case CombatAction.ShieldBlockRaise:
              case CombatAction.ShieldBlockHold:
                // Covers the states where the bot is free or recovering. If the opponent readies,
                // weights favour block (3) over kick, bash and attack; if the opponent releases,
                // the weapon-specific block mix applies; otherwise the bot attacks. Trivial bots
                // skip both reactions and always attack.
                if (bot.TargetHumanAgentData.Combat.Action == CombatAction.AttackReady && bot.SelectedDifficulty != Bot.Difficulty.Trivial)
                {
                  // Opponent is preparing for an attack and we're not trivial.
                  MeleeRandomAction(bot, distToTargetSq, block: 3, attack: 0.1f, kick: 0.2f, bash: 0.25f);
                }
                else if (bot.TargetHumanAgentData.Combat.Action == CombatAction.AttackRelease && bot.SelectedDifficulty != Bot.Difficulty.Trivial)
                {
                  // Block the incoming attack
                  GetSpecificAI(bot).BlockAttack(bot, distToTargetSq, MeleeRandomAction);
                }
                else
                {
                  GetSpecificAI(bot).AttackTarget(bot, distToTargetSq, MeleeRandomAction);
                }
                break;

              case CombatAction.AttackReady:
                if (bot.SelectedDifficulty != Bot.Difficulty.Trivial)
                {
                  if (bot.TargetHumanAgentData.Combat.Action == CombatAction.AttackReady && bot.HumanAgentData.Combat.Action != CombatAction.Block)
                  {
                    // Both sides are readied. The release weight of 2 is the largest, so the bot
                    // most often returns to Null rather than trading a ready stance.
                    MeleeRandomAction(bot, distToTargetSq, block: 1, attack: 0.1f, release: 2f);
                  }
                  else if (bot.TargetHumanAgentData.Combat.Action == CombatAction.AttackRelease)
                  {
                    GetSpecificAI(bot).BlockAttack(bot, distToTargetSq, MeleeRandomAction);
                  }
                  else if (bot.TimeNextAttackMin <= Engine.Time)
                  {
                    // Cooldown before the next readied attack: 0 to 3 time units from now. Trivial
                    // bots only refresh this timer and never press the attack from this state.
                    bot.TimeNextAttackMin = Engine.Time + MathHelper.GetRandomNumber(Bot.Random, 0, 3);
                    MeleeRandomAction(bot, distToTargetSq, attack: 10, release: 0.5f);
                  }
                }
                else if (bot.TimeNextAttackMin <= Engine.Time)
                {
                  bot.TimeNextAttackMin = Engine.Time + MathHelper.GetRandomNumber(Bot.Random, 0, 3);
                }
                break;

              case CombatAction.Block:
                if (bot.SelectedDifficulty == Bot.Difficulty.Trivial)
                {
                  break;
                }
                // From a block, releasing (8) is likelier than attacking (5). Kick and bash
                // survive only at very close range.
                MeleeRandomAction(bot, distToTargetSq, attack: 5, release: 8, kick: 0.2f, bash: 0.3f);
                break;

              case CombatAction.StanceHold:
              case CombatAction.StanceSwitch:
                // Block if opponent is attacking.
                if (CombatHelper.IsAttackingAction(bot.TargetHumanAgentData.Combat.Action) && bot.SelectedDifficulty != Bot.Difficulty.Trivial)
                {
                  GetSpecificAI(bot).BlockAttack(bot, distToTargetSq, MeleeRandomAction);
                }
                else
                {
                  // Back to Ready.
                  bot.HumanAgentData.Combat.SetIntendedAction(CombatAction.Null, -1);
                }
                break;

              case CombatAction.Kick:
              case CombatAction.Bash:
                // After a kick or bash the bot goes straight to a readied attack at a random angle
                // from 0 to 359.
                bot.HumanAgentData.Combat.SetIntendedAction(CombatAction.AttackReady, Bot.Random.Next(360));
                break;
            }
          }
        }
      }

      // Orbit radius sits 0.5 beyond the weapon length, inside the 1.5 reach margin, so a bot
      // holding the orbit stays within decision range.
      float orbitRadius = bot.HumanAgentData.Inventory.MeleeWeapon.EffectiveLength + 0.5f;
      if (distToTargetSq <= float.Epsilon)
      {
        // A zero vector can't be normalized, so an arbitrary +X direction is used when the bot
        // stands on the target.
        vectToTarget.X = 1;
      }
      // Negated, so it points from the target back toward the bot; the orbit point is then on the
      // bot's own side.
      Vector3 rotatedMeleeWeaponDir = -vectToTarget.Normalize();

      rotatedMeleeWeaponDir = rotatedMeleeWeaponDir.RotateZ(m_RotateAroundOpponentSpeed * deltaTime);


      // Beyond 2 units outside the orbit the bot heads straight for the target. Closer in, it
      // steers to the rotated point on the circle, so it keeps circling at orbit distance.
      if (distToTargetSq > (orbitRadius + 2) * (orbitRadius + 2))
      {
        bot.TargetLocation = GetPositionOnGround(bot.TargetAgent.Position.Translation);
      }
      else
      {
        bot.TargetLocation = GetPositionOnGround(bot.TargetAgent.Position.Translation + rotatedMeleeWeaponDir * orbitRadius);
      }
      // Thresholds are squared: the bot looks ahead while farther than 6 and looks at the target
      // when nearer. The second argument is true beyond 5.
      bot.SetMoveParams(distToTargetSq > 36 ? Bot.ELookAtType.Ahead : Bot.ELookAtType.TargetAgent, distToTargetSq > 25);

      return HSM.Transition_RunChild<BotState_MoveToTargetLocation>(activeChildState);
    }

    /// <summary>
    /// The weights follow the order block, attack, release, parry, kick, bash. The switch below
    /// reads the picked value as that position: 0 readies at a block angle, 1 readies at a random
    /// angle, 2 clears to Null, 3 raises defence, 4 kicks and 5 bashes.
    /// </summary>
    void MeleeRandomAction(Bot botOwner, float distanceToTargetSq, float block = 0, float attack = 0, float release = 0, float parry = 0, float kick = 0, float bash = 0)
    {
      // 0.36 is 0.6 squared, so kick and bash are only possible within 0.6 units; beyond that
      // their weights are forced to zero.
      if (distanceToTargetSq > 0.36f)
      {
        kick = 0;
        bash = 0;
      }

      m_RotateAroundOpponentSpeed = MathHelper.GetRandomNumber(Bot.Random, -45, 45);
      var effectual = Battlegrounds.Helpers.RandomHelper.GetByWeights(block, attack, release, parry, kick, bash);

      if (botOwner.SelectedDifficulty == Bot.Difficulty.Trivial)
      {
        // Trivial Bots don't take RNG decisions
        if (effectual == 0 || botOwner.HumanAgentData.Combat.IntendedAction == CombatAction.AttackReady)
        {
          // A trivial bot never uses the block-angle ready, and it doesn't re-ready when it
          // already intends AttackReady; both cases become Null.
          effectual = 2;
        }
      }

      switch (effectual)
      {
        case 0:
          botOwner.HumanAgentData.Combat.SetIntendedAction(CombatAction.AttackReady, GetRandomAngleToBlockAttack(botOwner));
          break;
        case 1:
          var rand = Bot.Random.Next(360);

          // Hacky way to respond immediately
          if (botOwner.TargetHumanAgentData.Combat.Action == CombatAction.Special)
          {
            // Angle 0 is used instead of a random one while the target is in its Special action.
            rand = 0;
          }
          botOwner.HumanAgentData.Combat.SetIntendedAction(CombatAction.AttackReady, rand);
          break;
        case 2:
          botOwner.HumanAgentData.Combat.SetIntendedAction(CombatAction.Null, -1);
          break;
        case 3:
          botOwner.HumanAgentData.Combat.SetIntendedAction(CombatAction.DefendRaise, GetRandomAngleToBlockAttack(botOwner));
          break;
        case 4:
          botOwner.HumanAgentData.Combat.SetIntendedAction(CombatAction.Kick, -1);
          break;
        case 5:
          botOwner.HumanAgentData.Combat.SetIntendedAction(CombatAction.Bash, -1);
          break;
      }
    }

    /// <summary>
    /// Loops through readying and clearing: idle or stance-hold readies at a random angle, a
    /// readied or stance-switching bot clears to Null, and a returning attack readies again. Any
    /// other action is left untouched.
    /// </summary>
    void AttackUnarmedTarget(Bot botOwner)
    {
      switch (botOwner.HumanAgentData.Combat.Action)
      {
        case CombatAction.StanceHold:
        case CombatAction.Idle:
          botOwner.HumanAgentData.Combat.SetIntendedAction(CombatAction.AttackReady, Bot.Random.Next(360));
          break;

        case CombatAction.StanceSwitch:
        case CombatAction.AttackReady:
          botOwner.HumanAgentData.Combat.SetIntendedAction(CombatAction.Null, -1);
          break;

        case CombatAction.AttackReturn:
          botOwner.HumanAgentData.Combat.SetIntendedAction(CombatAction.AttackReady, Bot.Random.Next(360));
          break;
      }
    }
  }
}
