/*
 * Builds the two-handed tutorial. The player spawns with a studded-mace loadout, and the stream
 * plays its own movement, attack and sprint lessons, then the stance, blocking, dueling and
 * completion lessons of the one-handed-and-shield stream. On finishing, the completion is reported
 * to the master server for a valid character, a two-handed weapon is equipped on the first
 * tutorial, and a true reply from the server grants XP and chests.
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
    public class BasicTutorialStream_TwoHanded : TutorialStream
    {
        private const string TUTORIAL_NAME_REFERENCE = "BasicTut2h";

        public BasicTutorialStream_TwoHanded()
        {
            // Takes the first loadout in which any entry contains studded_mace as a substring;
            // FindIndex gives -1 if none matches.
            int spawnIndex = RandomItems.AvailableWeapons.FindIndex(w => w.Any(x => x.Contains("studded_mace")));
            BelroTo.Tutorial.SpawnPlayer(spawnIndex);

            _blocks.Add(new MovementTutorialBlock_TwoHanded());
            _blocks.Add(new AttackTutorialBlock_TwoHanded());
            _blocks.Add(new SprintTutorialBlock_TwoHanded());
            // From here on, the blocks are the same classes the one-handed-and-shield stream uses,
            // so changing them changes both tutorials.
            _blocks.Add(new StancesTutorialBlock_OneHandedShield());
            _blocks.Add(new BlockingTutorialBlock_OneHandedShield());
            _blocks.Add(new BlockingHardTutorialBlock_OneHandedShield());
            _blocks.Add(new DuelingTutorialBlock_OneHandedShield());
            _blocks.Add(new CompleteTutorialBlock_OneHandedShield());
        }

        public override void OnTutorialComplete()
        {
            // Without a non-negative CharacterId nothing is sent, so no XP or chests can follow.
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
                BarracksSystem.Instance.EquipTwoHanded();
            }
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
                // The body is read synchronously and parsed as a JSON boolean; only true leads to
                // the XP and chest rewards below.
                bool success_response = JsonConvert.DeserializeObject<bool>(task.Response.Content.ReadAsStringAsync().Result);
                if (success_response)
                {
                    Tuple<int, Battlegrounds.Logic.Battlegrounds.XpRewards> xp_reward = new Tuple<int, Battlegrounds.Logic.Battlegrounds.XpRewards>(250, Battlegrounds.Logic.Battlegrounds.XpRewards.CompleteTutorial);
                    _client.PushToXpPanel(xp_reward);
                    RewardsManager.ChestsRecievedNotification(Common.BattlegroundsConstants.Xp.ChestsForTutorial, "For completing a tutorial!");
                }
            }
        }
    }
}
