/*
 * Picks random equipment names for generated warbands from category lists loaded in the static
 * constructor, which runs when the class is first used. Each list is passed by ref to
 * CacheHelper.LoadJsonData together with a key and a Create method that returns a built-in list.
 * Armor categories hold single names, while weapon categories hold string arrays, so one pick can
 * yield several item names. All getters draw from the shared _rnd, giving each entry an equal
 * chance.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    //Utities for randomly generating warbands
    static class RandomItems
    {

        /// <summary>
        /// Shared by every getter; it is public, so other code can draw from the same sequence.
        /// </summary>
        public static Random _rnd = new Random();
        
        #region available items
        public static List<string> AvailableHeadArmor;

        public static List<string> AvailableBodyClothing;
        public static List<string> AvailableBodyPadded;
        public static List<string> AvailableBodyMail;
        public static List<string> AvailableBodyTop;
        public static List<string> AvailableLegArmor;

        public static List<string[]> AvailableWeapons;
        public static List<string[]> AvailableRanged;
        public static List<string[]> AvailableOneHand;
        public static List<string[]> AvailableOneHandShield;
        public static List<string[]> AvailableTwoHand;
        public static List<string[]> AvailablePolearm;
        #endregion

        static RandomItems()
        {
            #region Loads Item list from cache
            CacheHelper.LoadJsonData("AvailableHeadArmor", CreateAvailableHeadArmor, ref AvailableHeadArmor);
            CacheHelper.LoadJsonData("AvailableBodyClothing", CreateAvailableBodyClothing, ref AvailableBodyClothing);
            CacheHelper.LoadJsonData("AvailableBodyPadded", CreateAvailableBodyPadded, ref AvailableBodyPadded);
            CacheHelper.LoadJsonData("AvailableBodyMail", CreateAvailableBodyMail, ref AvailableBodyMail);
            CacheHelper.LoadJsonData("AvailableBodyTop", CreateAvailableBodyTop, ref AvailableBodyTop);
            CacheHelper.LoadJsonData("AvailableLegArmor", CreateAvailableLegArmor, ref AvailableLegArmor);
            CacheHelper.LoadJsonData("AvailableWeapons", CreateAvailableWeapons, ref AvailableWeapons);
            // Every weapon category, not just AvailableWeapons, is given CreateAvailableWeapons,
            // so each one's built-in list is the single Great_Sword entry.
            CacheHelper.LoadJsonData("AvailableRanged", CreateAvailableWeapons, ref AvailableRanged);
            CacheHelper.LoadJsonData("AvailableOneHand", CreateAvailableWeapons, ref AvailableOneHand);
            CacheHelper.LoadJsonData("AvailableOneHandShield", CreateAvailableWeapons, ref AvailableOneHandShield);
            CacheHelper.LoadJsonData("AvailableTwoHand", CreateAvailableWeapons, ref AvailableTwoHand);
            CacheHelper.LoadJsonData("AvailablePolearm", CreateAvailableWeapons, ref AvailablePolearm);
            #endregion
        }

        #region Creates new lists of items (mainly just for testing purposes)
        /// <summary>
        /// Builds a new list on each call, so the weapon categories that share this method never
        /// share one list object.
        /// </summary>
        private static List<string[]> CreateAvailableWeapons()
        {
            List<string[]> list = new List<string[]>();
            list.Add(new string[] { "Great_Sword" });
            return list;
        }

        private static List<string> CreateAvailableLegArmor()
        {
            return new List<string> {
                "TestLegs"
            };
        }

        private static List<string> CreateAvailableBodyClothing()
        {
            return new List<string> {
                "Tunic"
            };
        }

        private static List<string> CreateAvailableBodyPadded()
        {
            return new List<string> {
                "TestBodyPadded"
            };
        }

        private static List<string> CreateAvailableBodyMail()
        {
            // The only built-in category with more than one entry.
            return new List<string> {
                "TestBodyMailLong", "TestBodyMailShort"
            };
        }

        private static List<string> CreateAvailableBodyTop()
        {
            return new List<string> {
                "TestBodyTop"
            };
        }

        private static List<string> CreateAvailableHeadArmor()
        {
            return new List<string> {
                "Straw_Hat"
            };
        }
        #endregion

        #region Methods for generating items
        private static string GetRandomItem(List<string> list)
        {
            // Random.Next(n) returns 0 to n-1, so the two mail entries give 0 or 1. An empty list
            // makes Next(0) return 0, and the index then throws ArgumentOutOfRangeException.
            int selector = _rnd.Next(list.Count);
            return list[selector];
        }

        /// <summary>
        /// Returns a random Head Armor/Hat.
        /// </summary>
        public static string GetRandomHeadArmor()
        {
            return GetRandomItem(AvailableHeadArmor);
        }

        /// <summary>
        /// Returns a random "Light" Body Armor.
        /// </summary>
        public static string GetRandomBodyClothing()
        {
            return GetRandomItem(AvailableBodyClothing);
        }

        /// <summary>
        /// Returns a random "Padded" Body Armor.
        /// </summary>
        public static string GetRandomBodyPadded()
        {
            return GetRandomItem(AvailableBodyPadded);
        }

        /// <summary>
        /// Returns a random Mail Body Armor.
        /// </summary>
        public static string GetRandomBodyMail()
        {
            return GetRandomItem(AvailableBodyMail);
        }

        /// <summary>
        /// Returns a random "Top" Body Armor.
        /// </summary>
        public static string GetRandomBodyTop()
        {
            return GetRandomItem(AvailableBodyTop);
        }

        /// <summary>
        /// Returns random leg armor.
        /// </summary>
        public static string GetRandomLegArmor()
        {
            return GetRandomItem(AvailableLegArmor);
        }

		/// <summary>
		/// Returns a random weapon.
		/// </summary>
		public static string[] GetWeapons()
		{
			// Uses the same selection as GetRandomItem, written out for arrays. The array returned
			// is the list's own element, so changing it changes later picks.
			int selector = _rnd.Next(AvailableWeapons.Count);
			return AvailableWeapons[selector];
		}

		/// <summary>
		/// Returns a random weapon of a certain weapon type.
		/// </summary>
		public static string[] GetSpecificWeapons(WeaponType type)
		{

			string[] ret = null;

			// Each WeaponType maps to its own list; Bow draws from AvailableRanged.
			switch (type)
			{
				case WeaponType.Bow:
					ret = GetRanged();
					break;

				case WeaponType.OneHand:
					ret = GetOneHand();
					break;

				case WeaponType.OneHandShield:
					ret = GetOneHandShield();
					break;

				case WeaponType.TwoHand:
					ret = GetTwoHand();
					break;
				case WeaponType.Polearm:
					ret = GetPolearm();
					break;
					
				//this should never happen
				default:
					// Unlisted types draw from the general AvailableWeapons list instead of
					// returning null.
					ret = GetWeapons();
					break;
			}

			return ret;
		}

		/// <summary>
		/// Returns a random ranged weapon.
		/// </summary>
		public static string[] GetRanged()
		{
			// This getter and the typed getters below index their lists directly, so an empty list
			// fails here in the same way as in GetRandomItem.
			int selector = _rnd.Next(AvailableRanged.Count);
			return AvailableRanged[selector];
		}

		/// <summary>
		/// Returns a random one hand sword.
		/// </summary>
		public static string[] GetOneHand()
        {
			int selector = _rnd.Next(AvailableOneHand.Count);
			return AvailableOneHand[selector];

		}

		/// <summary>
		/// Returns a random two-handed sword.
		/// </summary>
		public static string[] GetTwoHand()
        {
			int selector = _rnd.Next(AvailableTwoHand.Count);
			return AvailableTwoHand[selector];

		}

		/// <summary>
		/// Returns a random polearm.
		/// </summary>
		public static string[] GetPolearm()
        {
			int selector = _rnd.Next(AvailablePolearm.Count);
			return AvailablePolearm[selector];

		}

        /// <summary>
        /// Returns a random weapon and shield.
        /// </summary>
		public static string[] GetOneHandShield()
        {
			int selector = _rnd.Next(AvailableOneHandShield.Count);
			return AvailableOneHandShield[selector];

		}
		#endregion
    }
}
