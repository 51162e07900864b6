using BelroTo.Common;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	public class LobbyChest : WorldChest
	{
		public LobbyChest(Rarity r) : base(r)
		{
		}

		/// <summary>
		/// Marks the opener Busy for the duration of opening, also when it ends by the opener's death.
		/// </summary>
		public override void StartChestOpening(Agent agent)
		{
			agent.GetPlayerData<LobbyPlayerData>().SetHostility(LobbyHostility.Busy);
			base.StartChestOpening(agent);
			// An opener that dies mid-opening is not stopped (Chest.CancelInteraction): Duelist is restored here.
			agent.Died += a => { if (a == LastInteractedAgent) a.GetPlayerData<LobbyPlayerData>().SetHostility(LobbyHostility.Duelist); };
		}

		/// <summary>
		/// Restores Duelist on LastInteractedAgent, the agent set Busy when opening started.
		/// </summary>
		protected override void StopAgentOpening(bool stop_action = true)
		{
			LastInteractedAgent.GetPlayerData<LobbyPlayerData>().SetHostility(LobbyHostility.Duelist);
			base.StopAgentOpening(stop_action);
		}
	}
}
