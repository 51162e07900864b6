using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Mod;
using Xunit;

namespace BelroTo.Tests.Modes
{
	[Collection("Engine")]
	public class EpicBattleTests
	{
		readonly EngineFixture _engine;

		public EpicBattleTests(EngineFixture engine) { _engine = engine; }

		[Fact]
		public void DedicatedServerSetsUpTheMasterServersBattleAndStartsIt()
		{
			// What the master server's GetEpicBattle gives the server (EpicBattleServerController.StartServer).
			var battleDto = EpicBattleServerController.CurrentBattleDto;
			EpicBattleServerController.CurrentBattleDto = new BattleServerDataDto
			{
				Id = 1,
				AttackerKingdom = new KingdomDto { Id = 7 },
				DefenderKingdom = new KingdomDto { Id = 8 },
				AttackerUnits = new List<BattleServerTroopsDto> { Troops(100), Troops(0), Troops(100) },
				DefenderUnits = new List<BattleServerTroopsDto> { Troops(4) },
			};
			try
			{
				using (var run = new ModesBRun(_engine, "epicbattle", true, "epic"))
				{
					var battle = global::BelroTo.Mod.BelroTo.EpicBattle;
					Assert.Equal(7L, battle.GetTeam(1).KingdomId);
					// A team's 75 places go to its companies that still have tickets, the first ones taking the rest.
					Assert.Equal(new[] { 38, 0, 37 }, battle.GetTeam(1).Companies.Select(c => c.MaxPlayers));
					Assert.Equal(EpicBattleState.NotInitialized, battle.State);

					run.Frames(2);
					Assert.Equal(EpicBattleState.Started, battle.State);
				}
			}
			finally { EpicBattleServerController.CurrentBattleDto = battleDto; }
		}

		static BattleServerTroopsDto Troops(int amount) => new BattleServerTroopsDto
		{
			Position = new PointDto(), TroopAmount = amount, TroopLoadout = new TroopLoadoutDto { Weapon = "knightly_sword" }
		};
	}
}
