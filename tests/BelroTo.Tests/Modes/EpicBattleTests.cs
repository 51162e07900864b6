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
				using (var run = new ModeRun(_engine, "epicbattle", true))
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

		[Fact]
		public void AJoiningPlayerGetsACompanyWithPlacesAndMovesWhenItsTicketsRunOut()
		{
			var battleDto = EpicBattleServerController.CurrentBattleDto;
			try
			{
				using (var run = new ModeRun(_engine, "epicbattle", true))
				{
					run.Host("epic");
					run.Frames(2);
					var team = global::BelroTo.Mod.BelroTo.EpicBattle.GetTeam(1);
					var open = team.Companies[0];
					// A company without a join code whose one place is taken, listed first.
					team.Companies.Insert(0, new EpicBattleCompany { Tickets = 100, MaxPlayers = 1, AssignedPlayers = new List<EpicBattlePlayerData> { new EpicBattlePlayerData() } });

					// The master server's answer for a joining player of kingdom 1 (no join code), handed
					// on as EpicBattlePlayerInitializer does.
					var player = BelroTo.Sdk.Internals.Network.Network.MyPlayer;
					var data = new EpicBattlePlayerData(player);
					data.Initialize(new BelroTo.Common.EpicBattle.EpicBattlePlayerDto { SteamId = 1, KingdomId = team.KingdomId }, player);
					player.UserData = data;

					Assert.Same(open, data.Company);
					Assert.Equal(1, open.PlayersCount);

					// Initialized (its id given), then its company runs out of tickets: the dead member
					// moves to the company with the most places left, and the clients are told.
					global::BelroTo.Mod.BelroTo.Game.PlayersEventsManager.OnPlayerConnected(player);
					open.Tickets = 0;
					open.SpawnPlayers();
					Assert.Same(team.Companies[0], data.Company);
					Assert.Equal(0, open.PlayersCount);
				}
			}
			finally { EpicBattleServerController.CurrentBattleDto = battleDto; }
		}
	}
}
