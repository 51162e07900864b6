/*
 * Gives the game a set of console commands for checking and tuning weapon and armor balance. Main
 * takes the command word from args[1] and sends the call on to one handler. The handlers share two
 * agents, an attacker and a defender, which Init spawns once. They equip those agents with fresh
 * item instances, run the combat hit processors on them, and print the results as tab-separated
 * rows. WriteToFileAndConsole both prints each row and appends it to a file. SetDmg changes damage
 * values in the shared item table in place, and Export writes that table to JSON, using two
 * converters that cut Model and Body objects down to their paths.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BelroTo.Mod.Battlegrounds.Logic
{
	static class ItemBalancer
	{
		/// <summary>
		/// One result row from the melee test: the item's id, speed and length, its damage table,
		/// and the thrust and swing damage worked out against the defender.
		/// </summary>
		public class MeleeWeaponDamageInfo
		{
			public int id;
			public string name;
			public int Speed;
			public float Length;
			public int thurstDmg;
			public int swingDmg;

			/// <summary>
			/// ToWeaponInfo assigns the item's own dictionary here, so this field and the item
			/// refer to the same dictionary object.
			/// </summary>
			public Dictionary<WeaponAttackType, WeaponDamage> DamageByAttackType;
		}

		/// <summary>
		/// One result row from the armor test. ToArmorInfo always sets id to 0, and ArmorTest fills
		/// in the two damage fields afterwards.
		/// </summary>
		public class ArmorDamageInfo

		{
			public int id;
			public string name;
			public int thurstDmg;
			public int swingDmg;
			public Dictionary<WeaponAttackType, WeaponDamage> DamageByAttackType;
		}

		/// <summary>
		/// Stops Init from spawning a second pair of agents.
		/// </summary>
		public static bool BarracksInitialized;
		/// <summary>
		/// Created by Init. Every command that reads attacker or defender calls Init before
		/// touching them.
		/// </summary>
		public static Agent attacker;
		public static Agent defender;

		/// <summary>
		/// Runs at most once per session, because the flag is set at the end. Both agents spawn at
		/// the same point, (100,100,100), and each is given a HumanAgentData so the handlers can
		/// reach its inventory and combat through Get.
		/// </summary>
		public static void Init()
		{
			if (BarracksInitialized)
				return;

			attacker = SuperKludge.SpawnFighter(new Transform(new Vector3(100, 100, 100)));
			defender = SuperKludge.SpawnFighter(new Transform(new Vector3(100, 100, 100)));
			attacker.CreateAndGet<HumanAgentData>();
			defender.CreateAndGet<HumanAgentData>();

			BarracksInitialized = true;
		}

		/// <summary>
		/// Prints the command list only when there are fewer than three arguments, for example "it
		/// help". With three or more, it prints nothing.
		/// </summary>
		public static void Help(string[] args)
		{
			if (args.Length < 3)
			{
				Game.Message("\n List of commands :");
				Game.Message("\n stats - show all items stats");
				Game.Message("\n weapontest - test weapon:");
				Game.Message("\n setdmg itemId  :");
				Game.Message("\n export - save changes to json :");
				Game.Message("\n type   it help _command_ for usage ");
				return;
			}
		}

		/// <summary>
		/// args[0] is the command prefix, "it" in the usage text, and args[1] picks the handler. A
		/// command word that matches no case does nothing.
		/// </summary>
		public static void Main(string[] args)
		{
			switch (args[1])
			{
				case "help":
					Help(args);
					break;
				case "stats":
					ShowStats(args);
					break;
				case "weapontest":
					MeleeWeaponTest(args);
					break;
				case "armortest":
					ArmorTest(args);
					break;
				case "setdmg":
					SetDmg(args);
					break;
				case "bowtest":
					BowTest(args);
					break;
				case "export":
					Export();
					break;
			}
		}

		/// <summary>
		/// Expects the argument layout "it setdmg name thC thP thB swC swP swB". args[2] is the
		/// machine name, args[3..5] are thrust cut/pierce/blunt, and args[6..8] are swing
		/// cut/pierce/blunt, nine entries in all.
		/// </summary>
		public static void SetDmg(string[] args)
		{
			// The command line is echoed before the length check, so a wrong call still leaves a
			// trace in the output file.
			WriteToFileAndConsole("\n");
			foreach (var s in args)
			{
				WriteToFileAndConsole(s + " ");
			}

			if (args.Length < 9) {
				WriteToFileAndConsole("SetDmg wrong usage! Usage: it setdmg name thC thP thB swC swP swB");
				return;
			}
			// Writes into the shared item part itself, not a copy. Later weapontest runs and
			// Export therefore see the new numbers.
			MeleeWeaponItem meleeWeapon = Items.ItemPartsByMachineName[args[2]] as MeleeWeaponItem;
			// int.Parse throws on any argument that is not an integer, so values after the bad one
			// are not set.
			meleeWeapon.DamageByAttackType[WeaponAttackType.Thrust].Cut = int.Parse(args[3]);
			meleeWeapon.DamageByAttackType[WeaponAttackType.Thrust].Pierce = int.Parse(args[4]);
			meleeWeapon.DamageByAttackType[WeaponAttackType.Thrust].Blunt = int.Parse(args[5]);

			meleeWeapon.DamageByAttackType[WeaponAttackType.Swing].Cut = int.Parse(args[6]);
			meleeWeapon.DamageByAttackType[WeaponAttackType.Swing].Pierce = int.Parse(args[7]);
			meleeWeapon.DamageByAttackType[WeaponAttackType.Swing].Blunt = int.Parse(args[8]);
		}

		public static void Export()
		{
			// Overwrites Test1.json each time. ItemConverter handles the root dictionary, and
			// ModelBodyConverter writes every Model or Body as nothing but its path.
			File.WriteAllText(BelroTo.GetDataPath("Test1.json"), JsonConvert.SerializeObject(Items.ItemPartsByMachineName, Formatting.Indented, new JsonConverter[] { new ItemConverter(), new ModelBodyConverter()}));
		}

		/// <summary>
		/// Appends rather than overwrites, so weapontest.json grows with every command run in the
		/// shown code.
		/// </summary>
		private static void WriteToFileAndConsole(string data)
		{
			Game.Message(data);
			File.AppendAllText(BelroTo.GetDataPath("weapontest.json"), data);
		}

		public static void ShowStats(string[] args)
		{
			Init();
			WriteToFileAndConsole("\nId \tSpeed\tLength\tDamage\tName");
			// Only parts in the AttackWeapon slot that are also MeleeWeaponItem are listed. Ranged
			// weapons are left out.
			foreach (var item in Items.ItemPartsById.Where(i => i.Value.Part == ItemPartEnum.AttackWeapon && i.Value is MeleeWeaponItem))
			{
				WriteToFileAndConsole( (item.Value as MeleeWeaponItem).TabulatedToString(item.Key, item.Value.Key));
			}
		}

		/// <summary>
		/// args[2] is the blueprint key of the weapon to test. That one weapon is checked against
		/// every armor blueprint in turn.
		/// </summary>
		public static void ArmorTest(string[] args)
		{
			Init();
			WriteToFileAndConsole("\n");
			foreach (var s in args)
			{
				WriteToFileAndConsole(s + " ");
			}

			var weapon = Items.BlueprintListByKey[args[2]].CreateInstance() as MeleeWeaponInstance;
			// Takes off any weapon the attacker still holds from an earlier command before adding
			// the new one.
			attacker.Get<HumanAgentData>().Inventory.WeaponEquipped?.RemoveFromInventory(attacker.Get<HumanAgentData>().Inventory);
			attacker.Get<HumanAgentData>().Inventory.AddItem(weapon);

			var list = new List<ArmorDamageInfo>();

			foreach (var item in Items.BlueprintListByKey.Where(i => i.Value is AbstractArmorBlueprint))
			{
				try
				{
					// Clears the defender's inventory, so each armor piece is measured on its own
					// and not stacked on the one before.
					defender.Get<HumanAgentData>().Inventory.Despawn();
					var armor = item.Value.CreateInstance() as ArmorInstance;
					defender.Get<HumanAgentData>().Inventory.AddItem(armor);
					var info = (item.Value as AbstractArmorBlueprint).ToArmorInfo(item.Key);
					// Each armor area is turned into a bone and hit with multiplier 1. Each pass
					// overwrites info's two fields, so the row keeps the numbers of the last area
					// enumerated.
					foreach (var area in armor.ArmorValues)
					{
						Common.Common.Bones bone = area.Key.ToAreaBone();

						int thurstDmg = attacker.Get<HumanAgentData>().Combat.SpecificCombat.MeleeHitProcessor.CalculateDamage(
							defender.Get<HumanAgentData>(),
							attacker.Get<HumanAgentData>().Inventory.MeleeWeapon.DamageByAttackType[WeaponAttackType.Thrust],
							bone, 1, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]
							);

						int swingDmg = attacker.Get<HumanAgentData>().Combat.SpecificCombat.MeleeHitProcessor.CalculateDamage(
							defender.Get<HumanAgentData>(),
							attacker.Get<HumanAgentData>().Inventory.MeleeWeapon.DamageByAttackType[WeaponAttackType.Swing],
							bone, 1, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]
							);

						info.thurstDmg = thurstDmg;
						info.swingDmg = swingDmg;
					}				
					
					list.Add(info);
				}
				catch (Exception e)
				{
					// Any failure is reported and the loop moves on, so one bad blueprint does not
					// end the whole table.
					Game.Message(e);
				}
			}

			// args[2] is the weapon key, so the sort option follows it: "sort" at args[3] and the
			// key at args[4].
			if (args.Length > 4 && args[3] == "sort")
			{
				switch (args[4])
				{
					case "thdmg":
						// OrderBy sorts in ascending order and keeps ties in their original order.
						// Any other sort key leaves the list unsorted.
						list = list.OrderBy(a => a.thurstDmg).ToList();
						break;
					case "swdmg":
						list = list.OrderBy(a => a.swingDmg).ToList();
						break;
				}
			}


			foreach (var item in list)
			{
				WriteToFileAndConsole( item.TabulatedToString());
			}
		}

		/// <summary>
		/// Builds one armor row: thrust damage, swing damage, then the armor key.
		/// </summary>
		public static string TabulatedToString(this ArmorDamageInfo item)
		{
			return "\nTh:\t" + item.thurstDmg + "\tSw:\t" + item.swingDmg + "\t" + item.name + "\t";
		}

		/// <summary>
		/// Every argument after the command is treated as a blueprint key for the defender's armor.
		/// With none, SetupDefender gets an empty array and adds nothing.
		/// </summary>
		public static void BowTest(string[] args)
		{
			Init();
			SetupDefender(args.Skip(2).ToArray());

			WriteToFileAndConsole("\n");
			foreach (var s in args)
			{
				WriteToFileAndConsole(s + " ");
			}
			WriteToFileAndConsole("\nDefender armor is ");
			foreach (var armor in defender.Get<HumanAgentData>().Inventory.Armor.Values)
			{
				WriteToFileAndConsole("\n" + armor);
			}

			// Steps through every ranged AttackWeapon part. Each one gets a fresh instance
			// equipped on the attacker before its projectiles are tested.
			foreach (var item in Items.ItemPartsById.Where(i => i.Value.Part == ItemPartEnum.AttackWeapon && i.Value is RangedWeaponItem))
			{
				attacker.Get<HumanAgentData>().Inventory.WeaponEquipped?.RemoveFromInventory(attacker.Get<HumanAgentData>().Inventory);

				var meleeWeapon = Items.BlueprintListByKey[item.Value.Key].CreateInstance() as RangedWeaponInstance;
				attacker.Get<HumanAgentData>().Inventory.AddItem(meleeWeapon);

				WriteToFileAndConsole("\n\n **Bow** " + meleeWeapon.Blueprint.Parts[ItemPartEnum.AttackWeapon].Item1.Key + "\tPower " + meleeWeapon.Power);

				// Every projectile is tested with every bow, whether or not the two belong
				// together.
				foreach (var arrow in Items.ProjectilesByMachineName)
				{
					WriteToFileAndConsole("\n\n *Projectile " + arrow.Value.Name + "\tRange " + arrow.Value.Range + "\tMass " + arrow.Value.Mass + "\tDamage " + arrow.Value.Damage);

					var RangedHitProcessor = attacker.Get<HumanAgentData>().Combat.SpecificCombat.RangedHitProcessor;
					// Scales damage linearly with Power around 50. Power 70 gives 1 + 20/100 =
					// 1.2, Power 50 gives 1.0 and Power 30 gives 0.8.
					float bowBonus = (1 + (meleeWeapon.Power - 50f) / 100f);

					// Computes a grid of three bones (head, torso, leg) by five distances (20, 50,
					// 100, 200 and 500). For each cell, the distance bonus is multiplied by
					// bowBonus before it goes into CalculateDamage.
					int head20 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Head, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 20) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int head50 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Head, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 50) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int head100 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Head, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 100) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int head200 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Head, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 200) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int head500 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Head, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 500) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int torso20 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Torso, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 20) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int torso50 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Torso, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 50) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int torso100 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Torso, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 100) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int torso200 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Torso, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 200) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int torso500 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Torso, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 500) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int leg20 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Leg, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 20) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int leg50 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Leg, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 50) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int leg100 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Leg, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 100) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int leg200 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Leg, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 200) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);
					int leg500 = RangedHitProcessor.CalculateDamage(defender.Get<HumanAgentData>(), arrow.Value.Damage, Common.Common.Bones.Leg, RangedHitProcessor.CalculateDistanceBonus(arrow.Value, 500) * bowBonus, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]);


					// Prints the 3×5 grid as three lines, one per bone, with a column for each
					// distance.
					WriteToFileAndConsole(new StringBuilder()
											.Append("\n Head hit: \t\t20m: " + head20 + "\t\t50m: " + head50 + "\t\t100m: " + head100 + "\t\t200m: " + head200 + "\t\t500m: " + head500)
											.Append("\n Torso hit: \t\t20m: " + torso20 + "\t\t50m: " + torso50 + "\t\t100m: " + torso100 + "\t\t200m: " + torso200 + "\t\t500m: " + torso500)
											.Append("\n Leg hit: \t\t20m: " + leg20 + "\t\t50m: " + leg50 + "\t\t100m: " + leg100 + "\t\t200m: " + leg200 + "\t\t500m: " + leg500)
											.ToString());
				}
			}
		}

		/// <summary>
		/// Always gives the defender a random armor set, then tests every melee weapon's thrust and
		/// swing against the torso with multiplier 1.
		/// </summary>
		public static void MeleeWeaponTest(string[] args)
		{
			Init();
			// A single empty string is the signal SetupDefender treats as "pick random armor".
			SetupDefender(new string[] { "" });

			WriteToFileAndConsole("\n");
			foreach (var s in args)
			{
				WriteToFileAndConsole(s + " ");
			}
			WriteToFileAndConsole("\nDefender armor is ");
			foreach (var armor in defender.Get<HumanAgentData>().Inventory.Armor.Values)
			{
				WriteToFileAndConsole("\n" + armor);
			}


			WriteToFileAndConsole("\nId \tSpeed\tLength\tDamage\tThurstDmg\tSwingDmd\tName");
			var list = new List<MeleeWeaponDamageInfo>();
			foreach (var item in Items.ItemPartsById.Where(i => i.Value.Part == ItemPartEnum.AttackWeapon && i.Value is MeleeWeaponItem))
			{
				try
				{

					// Both agents lose their current weapon before the next one is added, so every
					// row shows just one weapon.
					attacker.Get<HumanAgentData>().Inventory.WeaponEquipped?.RemoveFromInventory(attacker.Get<HumanAgentData>().Inventory);
					defender.Get<HumanAgentData>().Inventory.WeaponEquipped?.RemoveFromInventory(attacker.Get<HumanAgentData>().Inventory);

					var meleeWeapon = Items.BlueprintListByKey[item.Value.Key].CreateInstance() as MeleeWeaponInstance;
					attacker.Get<HumanAgentData>().Inventory.AddItem(meleeWeapon);
					defender.Get<HumanAgentData>().Inventory.AddItem(meleeWeapon);

					int thurstDmg = attacker.Get<HumanAgentData>().Combat.SpecificCombat.MeleeHitProcessor.CalculateDamage(
							defender.Get<HumanAgentData>(),
							meleeWeapon.DamageByAttackType[WeaponAttackType.Thrust],
							Common.Common.Bones.Torso, 1, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]
							);
					int swingDmg = attacker.Get<HumanAgentData>().Combat.SpecificCombat.MeleeHitProcessor.CalculateDamage(
							defender.Get<HumanAgentData>(),
							meleeWeapon.DamageByAttackType[WeaponAttackType.Swing],
							Common.Common.Bones.Torso, 1, attacker.Get<HumanAgentData>().CombatSkills[Common.Common.CombatSkills.Mele]
							);

					// The row keeps the item's own damage table and the key of the item part, next
					// to the two computed values.
					var info = (item.Value as MeleeWeaponItem).ToWeaponInfo(item.Key, item.Value.Key);
					info.swingDmg = swingDmg;
					info.thurstDmg = thurstDmg;
					list.Add(info);
				}
				catch { }
			}

			// In this command the sort option comes straight after the command word: "sort" at
			// args[2] and the key at args[3].
			if (args.Length > 3 && args[2] == "sort")
			{
				switch (args[3])
				{
					case "thdmg":
						list = list.OrderBy(a => a.thurstDmg).ToList();
						break;
					case "swdmg":
						list = list.OrderBy(a => a.swingDmg).ToList();
						break;
					case "length":
						list = list.OrderBy(a => a.Length).ToList();
						break;
					case "speed":
						list = list.OrderBy(a => a.Speed).ToList();
						break;
					default:
						break;
				}
			}

			foreach (var item in list)
			{
				WriteToFileAndConsole(item.TabulatedToString());
			}
		}

		/// <summary>
		/// Writes only the damage parts above zero. Thrust with Cut 0, Pierce 20 and Blunt 5
		/// becomes "Thrust: 20P\t, 5B\t\t". If all three are zero, only the attack name and a tab
		/// appear.
		/// </summary>
		public static string TabulatedToString(this MeleeWeaponDamageInfo item)
		{
			string dmg = "";
			foreach (var d in item.DamageByAttackType)
			{
				List<string> strs = new List<string>();
				if (d.Value.Cut > 0)
				{
					strs.Add(d.Value.Cut + "C\t");
				}
				if (d.Value.Pierce > 0)
				{
					strs.Add(d.Value.Pierce + "P\t");
				}
				if (d.Value.Blunt > 0)
				{
					strs.Add(d.Value.Blunt + "B\t");
				}
				dmg = dmg + d.Key + ": " + string.Join(", ", strs) + "\t";
			}
			return "\n" + item.id + "\t" + item.Speed + "\t" + item.Length.ToString("0.00") + "\t" + dmg + "\tTh:\t" + item.thurstDmg + "\tSw:\t" + item.swingDmg + "\t" + item.name;
		}

		/// <summary>
		/// Fills in just the name. The damage fields stay 0 until ArmorTest writes them.
		/// </summary>
		public static ArmorDamageInfo ToArmorInfo(this AbstractArmorBlueprint item, string name)
		{
			return new ArmorDamageInfo
			{
				id = 0,
				name = name,
			};
		}

		public static MeleeWeaponDamageInfo ToWeaponInfo(this MeleeWeaponItem item, int id, string name)
		{
			return new MeleeWeaponDamageInfo
			{
				id = id,
				Length = item.Length,
				name = name,
				Speed = item.Speed,
				DamageByAttackType = item.DamageByAttackType,
			};
		}

		/// <summary>
		/// Matches the ShowStats header. The extra tab after Speed keeps the Length column in line.
		/// </summary>
		public static string TabulatedToString(this MeleeWeaponItem item, int id, string name)
		{
			string dmg = "";
			foreach (var d in item.DamageByAttackType)
			{
				List<string> strs = new List<string>();
				if (d.Value.Cut > 0)
				{
					strs.Add(d.Value.Cut + "C\t");
				}
				if (d.Value.Pierce > 0)
				{
					strs.Add(d.Value.Pierce + "P\t");
				}
				if (d.Value.Blunt > 0)
				{
					strs.Add(d.Value.Blunt + "B\t");
				}
				dmg = dmg + d.Key + ": " + string.Join(", ", strs) + "\t";
			}
			return "\n" + id + "\t" + item.Speed + "\t\t" + item.Length.ToString("0.00") + "\t" + dmg + "\t" + name;
		}

		/// <summary>
		/// A lone empty string adds one random clothing, mail, padded and top piece each. Any other
		/// array is read as a list of blueprint keys, and an empty array adds nothing. Nothing is
		/// taken off the defender first.
		/// </summary>
		public static void SetupDefender(string[] args)
		{
			Init();
			if (args.Length == 1 && args[0] == "")
            {
				defender.Get<HumanAgentData>().Inventory.AddItem(Items.BlueprintByKey(RandomItems.GetRandomBodyClothing()).CreateInstance());
				defender.Get<HumanAgentData>().Inventory.AddItem(Items.BlueprintByKey(RandomItems.GetRandomBodyMail()).CreateInstance());
				defender.Get<HumanAgentData>().Inventory.AddItem(Items.BlueprintByKey(RandomItems.GetRandomBodyPadded()).CreateInstance());
				defender.Get<HumanAgentData>().Inventory.AddItem(Items.BlueprintByKey(RandomItems.GetRandomBodyTop()).CreateInstance());
				return;
			}				

			foreach (var arg in args)
			{				
				defender.Get<HumanAgentData>().Inventory.AddItem(Items.BlueprintByKey(arg).CreateInstance());
			}
		}

		/// <summary>
		/// Counts as empty a null reference, an array or object with no children, an empty string,
		/// and a JSON null. Numbers, including 0, and booleans are never empty.
		/// </summary>
		public static bool IsNullOrEmpty(this JToken token)
		{
			return (token == null) ||
				   (token.Type == JTokenType.Array && !token.HasValues) ||
				   (token.Type == JTokenType.Object && !token.HasValues) ||
				   (token.Type == JTokenType.String && token.ToString() == String.Empty) ||
				   (token.Type == JTokenType.Null);
		}

		/// <summary>
		/// CanConvert accepts every type except Model and Body, so the outer serializer passes the
		/// root dictionary straight to this converter.
		/// </summary>
		class ItemConverter : JsonConverter
		{
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				// JToken.FromObject serializes value with a separate serializer that carries only
				// ModelBodyConverter, so this converter is not re-entered for the same object and
				// Model/Body members inside are reduced to their paths.
				JObject jo = (JObject)JToken.FromObject(value, JsonSerializer.Create(new JsonSerializerSettings { Converters = { new ModelBodyConverter() } }));
				// The root dictionary serializes to a JSON object, which the JObject cast above
				// needs.
				jo.WriteTo(writer);
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				// Only for writing: reading JSON back with this converter throws.
				throw new NotSupportedException();
			}

			public override bool CanConvert(Type objectType)
			{
				return objectType != typeof(Model) && objectType != typeof(Body);
			}
		}

		/// <summary>
		/// Writes a Model or Body as {"Path": "..."}, leaving out all other members.
		/// </summary>
		public class ModelBodyConverter : JsonConverter
		{
			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				string path = "";
				var model = value as Model;
				if (model != null)
				{
					path = model.Path;
				}
				var body = value as Body;
				if (body != null)
				{
					// If neither cast succeeds, path stays an empty string.
					path = body.Path;
				}

				// Serializes the whole object just to get a JObject, then clears every property so
				// that only the added Path is left.
				JObject jo = (JObject)JToken.FromObject(value);
				jo.RemoveAll();
				JProperty prop = new JProperty("Path", path);
				jo.AddFirst(prop);
				jo.WriteTo(writer);
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}

			public override bool CanConvert(Type objectType)
			{
				// Matches only these two exact types, not types derived from them.
				return objectType == typeof(Model) || objectType == typeof(Body);
			}
		}
	}
}
