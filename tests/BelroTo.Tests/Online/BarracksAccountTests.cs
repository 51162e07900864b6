using BelroTo.Mod;
using BelroTo.Mod.Systems.Account;
using Xunit;

namespace BelroTo.Tests
{
	[Collection("Engine")]
	public class BarracksAccountTests : IClassFixture<MasterServerFixture>
	{
		readonly EngineFixture _engine;
		readonly MasterServerFixture _master;

		public BarracksAccountTests(EngineFixture engine, MasterServerFixture master)
		{
			_engine = engine;
			_master = master;
			MasterServerFixture.PointModAt(master.Address);
		}

		[Fact]
		public void SignInStoresTheAccountAndItsToken()
		{
			Assert.Equal(AuthenticationStatus.Authenticated, MasterServerFixture.SignIn(_engine));
			Assert.Equal(Sdk.Internals.Engine.SteamName, AccountSystem.Instance.AccountName);
			Assert.False(string.IsNullOrEmpty(My.MasterServer.AuthToken));
		}
	}
}
