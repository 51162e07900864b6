/*
 * Builds the ranged tutorial. The player is spawned with a longbow loadout, and eleven blocks are
 * queued covering movement, nocking, drawing, several shooting drills, sprinting, weapon
 * switching, an axe throw, dueling and completion. On completion the character is reported to the
 * master server when a character id exists, and a bow is equipped on the first tutorial. The reply
 * handler grants a fixed XP reward and chests when the server answers true.
 */
using System;
using System.Linq;

using BelroTo.Mod;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Mod.Utils;
using BelroTo.Mod.Systems.Barracks;

namespace BelroTo.Mod
{
    public class BasicTutorialStream_Ranged : TutorialStream
    {
        private const string TUTORIAL_NAME_REFERENCE = "BasicTutRanged";

        public BasicTutorialStream_Ranged()
        {
            // Matches the first loadout in which any entry contains the substring bow_long, not
            // only an exact name; -1 if none does.
            int spawnIndex = RandomItems.AvailableWeapons.FindIndex(w => w.Any(x => x.Contains("bow_long")));
            BelroTo.Tutorial.SpawnPlayer(spawnIndex);
            
            _blocks.Add(new MovementTutorialBlock_Ranged());
            _blocks.Add(new NockingTutorialBlock_Ranged());
            _blocks.Add(new DrawingTutorialBlock_Ranged());
            _blocks.Add(new ShootingTutorialBlock_Ranged());
            _blocks.Add(new ShootingHardTutorialBlock_Ranged());
            _blocks.Add(new ShootingMovingTargetTutorialBlock_Ranged());
            _blocks.Add(new SprintingTutorialBlock_Ranged());
            _blocks.Add(new WeaponSwitchingTutorialBlock_Ranged());
            _blocks.Add(new AttackTutorialBlock_Ranged());
            _blocks.Add(new DuelingTutorialBlock_Ranged());
            _blocks.Add(new CompleteTutorialBlock_Ranged());
        }

        public override void OnTutorialComplete()
        {
            // The report goes out only for a non-negative CharacterId; its reply is processed in
            // CompleteTutorial_HandleResponse, not here.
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
                BarracksSystem.Instance.EquipBow();
            }
            base.OnTutorialComplete();
        }

        private void CompleteTutorial_HandleResponse(MasterServer.ResponseToHttpTask task)
        {
            // A failed status only shows a message; no XP or chests are granted.
            if (!task.Response.IsSuccessStatusCode)
            {
                Sdk.Internals.Game.Message("Tutorial Complete failed", uint.MaxValue);
            }
            else
            {
                bool success_response = JsonConvert.DeserializeObject<bool>(task.Response.Content.ReadAsStringAsync().Result);
                if (success_response)
                {
                    // Fixed reward of 250 tagged as CompleteTutorial, pushed to the client's XP
                    // panel, followed by the tutorial chest notification.
                    Tuple<int, Battlegrounds.Logic.Battlegrounds.XpRewards> xp_reward = new Tuple<int, Battlegrounds.Logic.Battlegrounds.XpRewards>(250, Battlegrounds.Logic.Battlegrounds.XpRewards.CompleteTutorial);
                    _client.PushToXpPanel(xp_reward);
                    RewardsManager.ChestsRecievedNotification(Common.BattlegroundsConstants.Xp.ChestsForTutorial, "For completing a tutorial!");
                }
            }
        }
    }
}
