using BelroTo.Sdk;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
	/// <summary>
	/// Per-bot AI state, with randomized timings set in DuelistBot.
	/// </summary>
	class DuelistBlackboard
	{
		/// <summary>
		/// How long does a bot with no target wander the map before picking a new target (default at 60-120 seconds).
		/// </summary>
		public float WanderingTime { get; set; }
		/// <summary>
		/// How long a bot battles a human agent before retreating (default at 5-10 seconds).
		/// </summary>
		public float PlayerDuelingTime { get; set; }
		/// <summary>
		/// How long a bot battles an other bot before retreating (default at 5-15 seconds).
		/// </summary>
		public float BotDuelingTime { get; set; }
		public const float BOT_DUEL_PROBABILITY = 0.75f; // probablity that a wandering bot will target another bot

		public double TimeDuelOffer { get; set; } //The time when the current duel offer was received
		public readonly static float WAIT_FOR_DUEL_TIME = 30f;   //How long a bot waits for the player to accept the duel offer

		DuelistBot.Status _Status;
		/// <summary>
		/// StatusTime is only reset on a real change, so assigning the same status keeps the
		/// elapsed time in that status.
		/// </summary>
		public DuelistBot.Status Status
		{
			get { return _Status; }
			set
			{
				if (_Status != value)
				{
					_Status = value;
					// Records when the current status began.
					StatusTime = Engine.Time;
				}
			}
		}
		
		public double StatusTime { get; private set; }

		public bool DuelAccepted { get; set; }

	}
}
