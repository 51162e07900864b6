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
		/// Marks the opener Busy for the duration of opening.
		/// </summary>
		public override void StartChestOpening(Agent agent)
		{
			agent.GetPlayerData<LobbyPlayerData>().SetHostility(LobbyHostility.Busy);
			base.StartChestOpening(agent);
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
