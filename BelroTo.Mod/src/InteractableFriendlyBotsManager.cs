/*
 * Maps friendly bot professions to a prompt text and a handler. GetBotPurpose returns the text,
 * and OnInteracted runs the handler with the bot agent as sender. Each handler opens the Barracks
 * shop on one filter, then plays a hello sound on that bot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	public class InteractableFriendlyBotsManager
	{
		public List<Tuple<Profession, string, EventHandler>> Interactables = new List<Tuple<Profession, string, EventHandler>>();

		public EventHandler OnArmorMerchantInteracted;
		public EventHandler OnWeaponsMerchantInteracted;
		public EventHandler OnRangedMerchantInteracted;

		public InteractableFriendlyBotsManager()
		{
			OnArmorMerchantInteracted += OpenArmorShop;
			OnWeaponsMerchantInteracted += OpenWeaponsShop;
			OnRangedMerchantInteracted += OpenRangedWeaponsShop;

			// The tuple stores the delegate value held at this moment, and delegates are
			// immutable, so handlers added to the event field later are not reached through
			// Interactables.
			Interactables.Add(new Tuple<Profession, string, EventHandler>(Profession.Armorsmith, "Buy Armor.", OnArmorMerchantInteracted));
			Interactables.Add(new Tuple<Profession, string, EventHandler>(Profession.Weaponsmith, "Buy Weapons.", OnWeaponsMerchantInteracted));
			Interactables.Add(new Tuple<Profession, string, EventHandler>(Profession.Bowyer, "Buy Ranged Weapons.", OnRangedMerchantInteracted));
		}

		public string GetBotPurpose(Profession profession)
		{
			// The first entry with that profession wins. An unknown profession logs a message and
			// returns null.
			var interactable = Interactables.FirstOrDefault(i => i.Item1 == profession);
			if (interactable == null)
			{
				global::BelroTo.Sdk.Internals.Game.Message("No interactable with name: " + profession, 0xFFFFFFFF);
				return null;
			}

			return interactable.Item2;
		}

		public void OnInteracted(Profession profession, Agent bot)
		{
			var interactable = Interactables.FirstOrDefault(i => i.Item1 == profession);
			if (interactable == null)
			{
				global::BelroTo.Sdk.Internals.Game.Message("No interactable with name: " + profession, 0xFFFFFFFF);
				return;
			}

			// The bot agent is passed as sender because each handler casts sender to Agent for the
			// sound.
			interactable.Item3?.Invoke(bot, EventArgs.Empty);
		}

		private void OpenArmorShop(object sender, EventArgs e)
		{
			My.Barracks.Show();
			My.Barracks.ShowShopScreen(ShopScreen.ShopFilterCatagory.Gear);
			PlayHelloSound((Agent)sender, Profession.Armorsmith);
		}

		private void OpenWeaponsShop(object sender, EventArgs e)
		{
			My.Barracks.Show();
			My.Barracks.ShowShopScreen(ShopScreen.ShopFilterCatagory.MeleeWeapons);
			PlayHelloSound((Agent)sender, Profession.Weaponsmith);
		}

		private void OpenRangedWeaponsShop(object sender, EventArgs e)
		{
			My.Barracks.Show();
			My.Barracks.ShowShopScreen(ShopScreen.ShopFilterCatagory.RangedWeapons);
			PlayHelloSound((Agent)sender, Profession.Bowyer);
		}

		private void PlayHelloSound(Agent target, Profession profession)
		{
			var helloSounds = new List<string>() { "male1_hello", "male2_hello" };
			// The sound is picked by the profession's enum value modulo 2, so a value of 3 selects
			// index 1, "male2_hello".
			var soundIndex = (int)profession % helloSounds.Count;

			var sound = SoundSystem._soundsDictionary[helloSounds[soundIndex]];
			if (sound == null)
				return;

			var soundEvent = SoundSystem._soundEvents[sound.Id];
			if (soundEvent == null)
				return;

			// The sound is played on the bot that was interacted with.
			SoundTrigger.PlayAgentSoundSynced(new List<SoundEvent>() { soundEvent }, target, true);
		}
	}
}
