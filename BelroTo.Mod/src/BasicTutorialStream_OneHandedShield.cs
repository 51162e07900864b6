/*
 * Builds the one-handed-and-shield tutorial. The constructor spawns the player with the matching
 * loadout and fills the block list, whose order is the play order walked by the base
 * TutorialStream. On completion it reports to the master server and equips a shield on the first
 * tutorial, then defers to the base completion. The server reply is handled separately and grants
 * XP and chests only when its body is true.
 */
using System;

using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using BelroTo.Common;
using BelroTo.Mod.Utils;
using BelroTo.Mod.Battlegrounds.Logic.Combat;

using Newtonsoft.Json;

using BelroTo.Mod.Gui1.Controls;
using BelroTo.Mod.Gui1.Controls.Hud;

using BelroTo.Mod.Systems.Barracks;

namespace BelroTo.Mod
{
    public class BasicTutorialStream_OneHandedShield : TutorialStream
	{
        /// <summary>
        /// Sent as the tutorial_reference query value, identifying this tutorial to the server.
        /// </summary>
        private const string TUTORIAL_NAME_REFERENCE = "BasicTut1hShield";

		public BasicTutorialStream_OneHandedShield()
		{
            // Picks the first loadout whose first two entries are exactly smallaxe and
            // round_shield; the length check guards the w[1] read. FindIndex yields -1 when
            // nothing matches.
            int spawnIndex = RandomItems.AvailableWeapons.FindIndex(w => w.Length > 1 && w[0] == "smallaxe" && w[1] == "round_shield");
            BelroTo.Tutorial.SpawnPlayer(spawnIndex);
            
            _blocks.Add(new MovementTutorialBlock_OneHandedShield());
            _blocks.Add(new AttackingTutorialBlock_OneHandedShield());
            _blocks.Add(new SprintingTutorialBlock_OneHandedShield());
            _blocks.Add(new StancesTutorialBlock_OneHandedShield());
            _blocks.Add(new BlockingTutorialBlock_OneHandedShield());
            _blocks.Add(new BlockingHardTutorialBlock_OneHandedShield());
            _blocks.Add(new ShieldBlockingTutorialBlock_OneHandedShield());
            _blocks.Add(new ShieldBlockingRangedTutorialBlock_OneHandedShield());
            _blocks.Add(new DuelingTutorialBlock_OneHandedShield());
            _blocks.Add(new CompleteTutorialBlock_OneHandedShield());
        }

        public override void OnTutorialComplete()
        {
            BattlegroundsPlayerData data = PlayerExtension.Get<BattlegroundsPlayerData>(Network.MyPlayer);
            // A negative CharacterId skips the server report, and with it any reward, since
            // rewards come only from the reply handler.
            if (TutorialGamemode.CharacterId >= 0)
            {
                My.MasterServer.Get(
                    String.Format("api/Battlegrounds/Character/CompleteTutorial/{0}?tutorial_reference=", TutorialGamemode.CharacterId) + TUTORIAL_NAME_REFERENCE,
                    CompleteTutorial_HandleResponse,
                    10
                );
            }
            if (BelroTo.Tutorial.FirstTutorial)
            {
                BarracksSystem.Instance.EquipShield();
            }
            // Runs after the report is sent: the base plays the closing sound, then either
            // schedules the exit or restores the dummies and resets the tutorial.
            base.OnTutorialComplete();
        }
        
        private void CompleteTutorial_HandleResponse(MasterServer.ResponseToHttpTask task)
        {
            if (!task.Response.IsSuccessStatusCode)
            {
                Sdk.Internals.Game.Message("Tutorial Complete failed", uint.MaxValue);
            }
            else
            {
                // Reads the body synchronously and parses it as a JSON boolean. A body of true
                // grants the reward; false grants nothing and shows nothing.
                bool success_response = JsonConvert.DeserializeObject<bool>(task.Response.Content.ReadAsStringAsync().Result);
                if (success_response)
                {
                    Tuple<int, Battlegrounds.Logic.Battlegrounds.XpRewards> xp_reward = new Tuple<int, Battlegrounds.Logic.Battlegrounds.XpRewards>(250, Battlegrounds.Logic.Battlegrounds.XpRewards.CompleteTutorial);
                    _client.PushToXpPanel(xp_reward);
                    RewardsManager.ChestsRecievedNotification(BattlegroundsConstants.Xp.ChestsForTutorial, "For completing a tutorial!");
                }
            }
        }
    }
}
