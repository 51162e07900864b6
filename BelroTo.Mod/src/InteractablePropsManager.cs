/*
 * Maps world prop names to a prompt text and a handler. GetInteractableProps returns the props in
 * the world whose name has an entry. GetInteractablePurpose gives the prompt for a prop, and
 * OnInteracted runs its handler. Most handlers open a Barracks screen. The militari handler
 * instead sends PlayerEnterMode to the server and switches the in-game menu to the strategy map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
	public class InteractablePropsManager
	{
		public List<Tuple<string, string,  EventHandler>> Interactables = new List<Tuple<string, string, EventHandler>>();

		public EventHandler OnGearObjectInteracted;
		public EventHandler OnCharacterObjectInteracted;
		public EventHandler OnBattlesObjectInteracted;
		public EventHandler OnClansObjectInteracted;
		public EventHandler OnMilitariObjectInteracted;

		public InteractablePropsManager()
		{
			OnGearObjectInteracted += OpenGearScreen;
			OnCharacterObjectInteracted += OpenCharacterScreen;
			OnBattlesObjectInteracted += OpenBattlesScreen;
			OnClansObjectInteracted += OpenClansScreen;
			OnMilitariObjectInteracted += OpenMilitariScreen;
			
			// Each tuple keeps the delegate value held at this moment, so later subscriptions to
			// these event fields do not change what Interactables invokes.
			Interactables.Add(new Tuple<string, string, EventHandler>("gear_object", "Browse Inventory", OnGearObjectInteracted));
			Interactables.Add(new Tuple<string, string, EventHandler>("character_object", "Inspect Character", OnCharacterObjectInteracted));
			Interactables.Add(new Tuple<string, string, EventHandler>("militari_object", "Join Militari", OnMilitariObjectInteracted));
			Interactables.Add(new Tuple<string, string, EventHandler>("clans_object", "Browse Clans", OnClansObjectInteracted));
			Interactables.Add(new Tuple<string, string, EventHandler>("battles_object", "Browse Battles", OnBattlesObjectInteracted));
			// The hall-of-fame entry passes its private method directly, with no public event
			// field.
			Interactables.Add(new Tuple<string, string, EventHandler>("hall_of_fame_object", "Browse Hall Of Fame", OnHallOfFameObjectInteracted));
		}

		public string GetInteractablePurpose(Prop p)
		{
			// Names must match exactly, unlike the substring match used for archery props. The
			// first match wins, and an unknown name logs a message and returns null.
			var interactable = Interactables.FirstOrDefault(i => i.Item1 == p.Name());
			if (interactable == null)
			{
				global::BelroTo.Sdk.Internals.Game.Message("No interactable with name: " + p.Name(), 0xFFFFFFFF);
				return null;
			}
			
			return interactable.Item2;
		}

		public void OnInteracted(Prop p)
		{
			var interactable = Interactables.FirstOrDefault(i => i.Item1 == p.Name());
			if (interactable == null)
			{
				global::BelroTo.Sdk.Internals.Game.Message("No interactable with name: " + p.Name(), 0xFFFFFFFF);
				return;
			}
			
			// The sender is the manager itself, not the prop, and no handler reads it.
			interactable.Item3?.Invoke(this, EventArgs.Empty);
		}

		public List<Prop> GetInteractableProps()
		{
			// Scans every world prop on each call and builds a new list.
			return World.Props.Where(a => Interactables.Any(i => i.Item1 == a.Name())).ToList();
		}

		private void OpenGearScreen(object sender, EventArgs e)
		{
			My.Barracks.Show();
			My.Barracks.ShowGearScreen();
		}
		
		private void OpenCharacterScreen(object sender, EventArgs e)
		{
			My.Barracks.Show();
			My.Barracks.ShowCharacterScreen();
		}
		
		private void OpenClansScreen(object sender, EventArgs e)
		{
			My.Barracks.Show();
			My.Barracks.ShowClanScreen();
		}
		
		private void OpenBattlesScreen(object sender, EventArgs e)
		{
			My.Barracks.Show();
			My.Barracks.ShowBattlesScreen();
		}
		
		private void OnHallOfFameObjectInteracted(object sender, EventArgs e)
		{
			My.Barracks.Show();
			My.Barracks.ShowHallOfFame();
		}

		private void OpenMilitariScreen(object sender, EventArgs e)
		{
			// The server is told the player is entering the mode before the local menu moves to
			// the strategy map.
			LobbyNetworkMessages.PlayerEnterMode.SendToServer();
			((BattlegroundsMenu)BelroTo.Game.IngameMenu).GoToStratMap();
		}
	}
}
