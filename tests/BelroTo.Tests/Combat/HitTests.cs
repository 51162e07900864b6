// Hits through the combat systems and hit processors on the server: the attacker's weapon system
// takes an attack stance and releases it, the collision pass's hit is handled in the battle frame by
// the target's hit processor, and the frame applies the hit results (hurt, block, stagger) to the
// agents. The bots are of two teams, so they are enemies.
using System;
using System.IO;
using System.Linq;
using BelroTo.Common.Common;
using BelroTo.Mod;
using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Sdk.Internals;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BelroTo.Tests.Combat
{
	[Collection("Engine")]
	public class HitTests : IClassFixture<CombatMode>, IDisposable
	{
		const string Sword = "Great_Sword";
		readonly EngineFixture _engine;
		readonly CombatMode _mode;

		public HitTests(EngineFixture engine, CombatMode mode)
		{
			_engine = engine;
			_mode = mode;
			_mode.Enter();
		}

		public void Dispose() => _mode.Leave();

		HumanAgentData Attacker(Bot.Difficulty difficulty = Bot.Difficulty.Normal) => _mode.Spawn(0, 1.5f, 1, difficulty, Sword);

		/// <summary>The victim holds a great sword too, unless the equipment names a weapon.</summary>
		HumanAgentData Victim(Bot.Difficulty difficulty, params string[] equipment) => _mode.Spawn(0, 0, 2, difficulty, equipment.Concat(new[] { Sword }).ToArray());

		/// <summary>
		/// Takes the weapon system's first attack stance and releases it; the swing stands at its sweet
		/// spot.
		/// </summary>
		static void Swing(HumanAgentData attacker)
		{
			var combat = (MainAgentCombat)attacker.Combat.SpecificCombat;
			var stance = combat.WeaponSystem.Attacks[0];
			combat.GetHandler<MainStanceSwitchHandler>(CombatAction.StanceSwitch).FinishStanceChange(stance);
			combat.GetHandler<MainAttackReleaseHandler>(CombatAction.AttackRelease).StartReleasing();
			attacker.Agent.SetActionProgress(1, stance.AttackMove.AnimationPeakMiddle);
		}

		/// <summary>The collision pass's find (MeleeCollisionsController) and one battle frame.</summary>
		void Hit(HumanAgentData attacker, HumanAgentData victim, Bones bone, bool isHitbox = true)
		{
			attacker.Combat.Hit = Tuple.Create(victim.Agent, bone, isHitbox, victim.Agent.Position.Translation + new Vector3(0, 0.5f, 1.2f));
			_engine.Frame();
		}

		[Fact]
		public void SpawnedBotDrawsItsWeaponForItsActionsSecondThenGoesIdle()
		{
			var bot = Attacker();
			Assert.Equal(CombatAction.Unsheathing, bot.Combat.Action);

			// The unsheathing action (a blank one: a second) runs over 60 frames; the next one ends it.
			for (int i = 0; i < 61; i++) _engine.Frame();
			Assert.Equal(CombatAction.Idle, bot.Combat.Action);
		}

		[Fact]
		public void SwingOnAnArmouredBodyDealsItsDamageAndCostsTheVictimBalance()
		{
			var attacker = Attacker();
			var victim = Victim(Bot.Difficulty.Normal, "tunic", "gambeson_upper", "hosen");
			Swing(attacker);

			Hit(attacker, victim, Bones.Spine);

			// Great sword swing: cut 40 + 3 damage types * (melee 3 - 1), times strength 0.925,
			// through tunic and gambeson (padded 2 and 8), times 1.2 on the torso: 49.
			Assert.Equal(94 - 49, victim.Health);
			Assert.Equal(CombatAction.Hurt, victim.Combat.Action);
			Assert.Equal(1 - 0.02f * 49, victim.Stamina.Balance, 3);
			Assert.Equal(1 - 0.0005f * 49, victim.Stamina.Stamina, 4);
		}

		[Theory]
		// An ImpactOnHit rule of the attack move's data, read as MainCombatAttackMoveTemplate reads
		// it: the swing's 49 damage meets each operator the parser takes, and the attacker plays
		// the rule's reaction.
		[InlineData("damage >= 49")]
		[InlineData("damage <= 49")]
		[InlineData("damage == 49")]
		public void DamageMeetingAnImpactRulePlaysItsReaction(string condition)
		{
			var attacker = Attacker();
			var victim = Victim(Bot.Difficulty.Normal, "tunic", "gambeson_upper", "hosen");
			var rules = ((MainAgentCombat)attacker.Combat.SpecificCombat).WeaponSystem.Attacks[0].ImpactRules;
			rules.Add(ImpactOnHitRule.FromJToken(new JProperty(condition, "/mod/characters/newmale/Animations/twohand/swing_impact")));
			try
			{
				Swing(attacker);

				Hit(attacker, victim, Bones.Spine);

				Assert.Equal(94 - 49, victim.Health);
				Assert.Equal(CombatAction.DamageDealt, attacker.Combat.Action);
			}
			finally { rules.RemoveAt(rules.Count - 1); }
		}

		[Fact]
		public void OneHandedSwingCancelledEarlySwitchesToTheStanceOfTheNewAngle()
		{
			var attacker = _mode.Spawn(0, 1.5f, 1, Bot.Difficulty.Normal, "knightly_sword");
			// Spawn may add a random shield; without it the sword is one-handed.
			if (attacker.Inventory.ShieldEquipped != null) attacker.Inventory.UnequipItem(attacker.Inventory.ShieldEquipped);
			var combat = (MainAgentCombat)attacker.Combat.SpecificCombat;
			Swing(attacker);
			// A second attack stance, for angles 180-270, ahead of the one-hand swing's 0-359.
			var swing = combat.WeaponSystem.Attacks[0];
			var other = new MainCombatAttackStance { DegreeStart = 180, DegreeEnd = 270, SwitchAction = swing.SwitchAction, Position = swing.Position };
			combat.WeaponSystem.Attacks.Insert(0, other);
			try
			{
				attacker.Agent.SetActionProgress(1, 0.1f);
				attacker.Combat.SetIntendedAction(CombatAction.AttackReady, 200);
				_engine.Frame();

				Assert.Equal(CombatAction.StanceSwitch, attacker.Combat.Action);
				Assert.Same(other, combat.NextStance);
			}
			finally { combat.WeaponSystem.Attacks.Remove(other); }
		}

		[Fact]
		public void WithoutBodyArmourAnyDamagingHitKills()
		{
			var attacker = Attacker();
			var victim = Victim(Bot.Difficulty.Normal, "Straw_Hat", "TestLegs");
			Swing(attacker);

			Hit(attacker, victim, Bones.RightLeg01);

			Assert.Equal(0, victim.Health);
			Assert.Equal(CombatAction.Dead, victim.Combat.Action);
		}

		[Theory]
		// A trivial bot's hit does half (integer) damage.
		[InlineData(true, false, 94 - 49 / 2)]
		// A trivial bot dies from any hit, armour or not.
		[InlineData(false, true, 0)]
		public void TrivialBotsDealHalfAndDieFromAnyHit(bool trivialAttacker, bool trivialVictim, int health)
		{
			var attacker = Attacker(trivialAttacker ? Bot.Difficulty.Trivial : Bot.Difficulty.Normal);
			var victim = Victim(trivialVictim ? Bot.Difficulty.Trivial : Bot.Difficulty.Normal, "tunic", "gambeson_upper", "hosen");
			Swing(attacker);

			Hit(attacker, victim, Bones.Spine);

			Assert.Equal(health, victim.Health);
		}

		[Fact]
		public void StanceFarPastItsGoodArcOnlyLessensTheSwing()
		{
			var attacker = Attacker();
			var victim = Victim(Bot.Difficulty.Normal, "tunic", "gambeson_upper", "hosen");
			var defence = (MainAgentCombat)victim.Combat.SpecificCombat;
			defence.GetHandler<MainStanceSwitchHandler>(CombatAction.StanceSwitch).FinishStanceChange(defence.WeaponSystem.Attacks[0]);
			Swing(attacker);

			Hit(attacker, victim, Bones.Spine);

			// The swing at 90 meets the stance's block arc (0-359, good 60-120) mirrored at 270: past
			// the good arc, quality 10 - 150/121 * 5 = 3.8 (angle differences are taken the short way
			// round), short of the 5 a block needs: the swing goes through at 1 - 3.8/5 of its force,
			// 11 damage where the unblocked swing deals 49.
			Assert.Equal(94 - 11, victim.Health);
			Assert.Equal(CombatAction.Hurt, victim.Combat.Action);
			Assert.Equal(1 - 0.02f * 11, victim.Stamina.Balance, 3);
			Assert.Equal(1 - 0.0005f * 11, victim.Stamina.Stamina, 4);
			// The attacker's swing goes on, at no cost to its balance.
			Assert.Equal(CombatAction.AttackRelease, attacker.Combat.Action);
			Assert.Equal(1f, attacker.Stamina.Balance, 4);
		}

		[Theory]
		// Held shield, weapon met the shield's body: the shield takes the swing (40 * 0.925).
		[InlineData(true, Bones.Spine, false, 200 - 37, 94, CombatAction.ShieldBlockImpact)]
		// Shield not raised, the forearm holding it is hit: the shield takes double and the
		// holder staggers.
		[InlineData(false, Bones.LeftForeArm2, true, 200 - 74, 94, CombatAction.DefendStagger)]
		// Shield not raised, body hit: the body takes the damage.
		[InlineData(false, Bones.Spine, true, 200, 94 - 49, CombatAction.Hurt)]
		public void ShieldTakesTheHitsItCovers(bool raised, Bones bone, bool isHitbox, int shieldHp, int health, CombatAction action)
		{
			var attacker = Attacker();
			var victim = Victim(Bot.Difficulty.Normal, "tunic", "gambeson_upper", "hosen", "knightly_sword", "round_shield");
			var defence = (MainShieldAgentCombat)victim.Combat.SpecificCombat;
			if (raised)
			{
				defence.GetHandler<MainShieldBlockRaiseHandler>(CombatAction.ShieldBlockRaise).StartRaising();
				defence.GetHandler<MainShieldBlockHoldHandler>(CombatAction.ShieldBlockHold).StartHolding();
			}
			Swing(attacker);

			Hit(attacker, victim, bone, isHitbox);

			Assert.Equal(shieldHp, victim.Inventory.ShieldEquipped.Hp);
			Assert.Equal(health, victim.Health);
			Assert.Equal(action, victim.Combat.Action);
		}

		[Fact]
		public void ShieldBearerStillDefendingRaisesTheShieldAgainWhenTheBlockImpactEnds()
		{
			var attacker = Attacker();
			var victim = Victim(Bot.Difficulty.Normal, "tunic", "gambeson_upper", "hosen", "knightly_sword", "round_shield");
			var defence = (MainShieldAgentCombat)victim.Combat.SpecificCombat;
			defence.GetHandler<MainShieldBlockRaiseHandler>(CombatAction.ShieldBlockRaise).StartRaising();
			defence.GetHandler<MainShieldBlockHoldHandler>(CombatAction.ShieldBlockHold).StartHolding();
			Swing(attacker);
			Hit(attacker, victim, Bones.Spine, false);

			// Defend is held as the impact plays out: the shield goes up again, not to idle.
			victim.Combat.IntendedAction = CombatAction.DefendRaise;
			victim.Agent.SetActionProgress(1, 1);
			_engine.Frame();

			Assert.Equal(CombatAction.ShieldBlockRaise, victim.Combat.Action);
		}

		/// <summary>
		/// An arrow from a bowman 10 units away meets one of the victim's bodies, handled by the victim's
		/// ranged hit processor as the bow's release handler hands it on (ArrowOnHitAgent); the arrow
		/// carries the ProjectileData SpawnProjectileServer gives it.
		/// </summary>
		void Shoot(HumanAgentData victim, EntityBodyId body)
		{
			var archer = _mode.Spawn(0, 10, 1, Bot.Difficulty.Normal, "bow");
			var arrow = new Entity
			{
				UserData = new ProjectileData
				{
					SourceData = archer,
					FiredPosition = archer.Agent.Position.Translation,
					AgentVelocity = archer.Agent.Velocity,
					Weapon = archer.Inventory.WeaponEquipped as RangedWeaponInstance,
					Projectile = archer.Inventory.SelectedProjectile.Type,
				}
			};
			victim.Combat.SpecificCombat.RangedHitProcessor.AgentHitByProjectile(arrow, victim.Agent, body, victim.Agent.Position.Translation + new Vector3(0, 0.2f, 1.2f));
			_engine.Frame();
		}

		/// <summary>A hitbox of the creature on the bone, as HumanAgentData.Spawn registers the creature's hitbox parts.</summary>
		static EntityBodyId Hitbox(HumanAgentData victim, Bones bone)
		{
			var body = victim.Agent.Entity.AddAnimatedBodyInstance(Assets.Get<Body>("/mod/characters/newmale/guy_rigged/hitbox"), (int)bone,
				Transform.Identity, EntityBodyPhysicsMode.Passive, default(PhysicsObjectInteractions));
			victim.Agent.Entity.Get<AgentEntityData>().Bodies.Add(body, AgentEntityData.EncodeBodyData(true, (int)bone));
			return body;
		}

		[Fact]
		public void ArrowInAnArmouredBodyDealsItsDamageAndCostsTheVictimBalance()
		{
			var victim = Victim(Bot.Difficulty.Normal, "tunic", "gambeson_upper", "hosen");

			Shoot(victim, Hitbox(victim, Bones.Spine));

			// Arrow: pierce 40 (skill not added), times strength 0.925, through tunic and gambeson,
			// times 1 on the torso: 35.
			Assert.Equal(94 - 35, victim.Health);
			Assert.Equal(CombatAction.Hurt, victim.Combat.Action);
			Assert.Equal(1 - 0.02f * 35, victim.Stamina.Balance, 3);
		}

		[Theory]
		// The shield takes 0.4 of the arrow (40 * 0.4) and the holder is unhurt.
		[InlineData(true, 200 - 16)]
		// An arrow on the held weapon only rings off it.
		[InlineData(false, 200)]
		public void ArrowOnShieldOrWeaponLeavesTheBodyUnhurt(bool onShield, int shieldHp)
		{
			var victim = Victim(Bot.Difficulty.Normal, "tunic", "gambeson_upper", "hosen", "knightly_sword", "round_shield");
			var item = onShield ? (AbstractItemInstance)victim.Inventory.ShieldEquipped : victim.Inventory.WeaponEquipped;

			Shoot(victim, ((SimplePartInstance)item.Parts[0]).BodyId);

			Assert.Equal(shieldHp, victim.Inventory.ShieldEquipped.Hp);
			Assert.Equal(94, victim.Health);
		}

		[Theory]
		[InlineData(CombatAction.Kick)]
		[InlineData(CombatAction.Bash)]
		public void IdleBowmanKicksOrBashesWhenAsked(CombatAction action)
		{
			var archer = _mode.Spawn(0, 10, 1, Bot.Difficulty.Normal, "bow");
			for (int i = 0; i < 61; i++) _engine.Frame();
			Assert.Equal(CombatAction.Idle, archer.Combat.Action);

			archer.Combat.SetIntendedAction(action);
			_engine.Frame();

			Assert.Equal(action, archer.Combat.Action);
		}

		[Fact]
		public void ItemBalancerWeaponAndBowTestsPrintARowPerWeapon()
		{
			// `it weapontest` and `it bowtest`: the balancer's fighters; its rows also go to Data/weapontest.json.
			string log = global::BelroTo.Mod.BelroTo.GetDataPath("weapontest.json");
			File.Delete(log);
			ConsoleCommand.Engine_ConsoleCommand("it weapontest");
			ConsoleCommand.Engine_ConsoleCommand("it bowtest");

			string rows = File.ReadAllText(log);
			Assert.Matches(@"Th:\t\d+\tSw:\t\d+\tgreat_sword", rows);
			Assert.Contains("**Bow** bow", rows);
			Assert.Contains(" Leg hit:", rows);
		}
	}
}
