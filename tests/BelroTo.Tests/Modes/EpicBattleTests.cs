using System.Collections.Generic;
using System.Linq;
using BelroTo.Mod;
using Xunit;

namespace BelroTo.Tests.Modes
{
	[Collection("Engine")]
	public class EpicBattleTests : IClassFixture<MasterServerFixture>
	{
		readonly EngineFixture _engine;

		public EpicBattleTests(EngineFixture engine, MasterServerFixture master)
		{
			_engine = engine;
			MasterServerFixture.PointModAt(master.Address);
		}

		[Fact]
		public void HostTakesTheMasterServersBattleSetsUpItsCompaniesAndStartsIt()
		{
			var battleDto = EpicBattleServerController.CurrentBattleDto;
			try
			{
				// `host` in the epic battle mode: StartServer asks GetEpicBattle, then hosts "epic".
				using (var run = new ModesBRun(_engine, "epicbattle", true))
				{
					run.Host("epic");
					var battle = global::BelroTo.Mod.BelroTo.EpicBattle;
					// The stand-in's listed battle: kingdoms 1 and 2, one company of 100 troops a side.
					Assert.Equal(1L, EpicBattleServerController.CurrentBattleDto.Id);
					Assert.Equal(2L, battle.GetTeam(2).KingdomId);
					Assert.Equal(new[] { 100 }, battle.GetTeam(1).Companies.Select(c => c.Tickets));
					Assert.Equal(EpicBattleState.NotInitialized, battle.State);

					run.Frames(2);
					Assert.Equal(EpicBattleState.Started, battle.State);

					// A team's 75 places go to its companies that still have tickets, the first ones taking the rest.
					var team = battle.GetTeam(1);
					team.Companies.Add(new EpicBattleCompany { Tickets = 0 });
					team.Companies.Add(new EpicBattleCompany { Tickets = 100 });
					battle.ServerController.DefineMaxPlayersForTeam(team);
					Assert.Equal(new[] { 38, 0, 37 }, team.Companies.Select(c => c.MaxPlayers));
				}
			}
			finally { EpicBattleServerController.CurrentBattleDto = battleDto; }
		}
	}
}
