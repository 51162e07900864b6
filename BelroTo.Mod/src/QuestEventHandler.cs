/*
 * Turns gameplay events such as kills, assists, damage, blocks, streaks, captures and wins into
 * quest objective progress for each player. Most event handlers return early in the lobby game
 * mode, act only on the server, pick one or more objectives from the attacker's combat type or the
 * server type, and pass them to OnObjectiveIncremented. That method updates the player's in-memory
 * quest progress, sends every matching quest's progress to the client and queues an increment
 * record in QuestIncrements. FlushQuestData posts the queued records to the master server and runs
 * on a frame timer, at battle end and right after a quest completes. When an onboarding or
 * wave-event quest completes, the player's quest list is fetched again from the master server and
 * replaced.
 */
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Common;
using BelroTo.Mod.Utils;
using BelroTo.Sdk;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod
{
    /// <summary>
    /// Holds the pending objective increments and the flush timer. Its handlers reach
    /// OnObjectiveIncremented through the shared BelroTo.QuestEvents instance or directly on this
    /// instance.
    /// </summary>
    class QuestEventHandler
    {
        /// <summary>
        /// Minimum World.Time that must pass since the last flush before the frame callback posts
        /// queued increments again.
        /// </summary>
        private const float QUEST_FLUSH_DELAY = 10f;

        /// <summary>
        /// Compared with the agent's flat encumbrance using &gt;=, so an agent at exactly 35 counts
        /// for the high-encumbrance kill streak objective.
        /// </summary>
        private const float HIGH_ENCUM_VALUE = 35f; //Two handed battle axe default
        /// <summary>
        /// Compared with the melee weapon's Weight using &gt;=, so a weapon of exactly 1.8 counts
        /// as heavy for the overhead kill objective.
        /// </summary>
        private const float HEAVY_POLEARM_WEIGTH = 1.8f; //Halberd

        /// <summary>
        /// Increments not yet posted to the master server. OnObjectiveIncremented finds an entry by
        /// objective alone, and FlushQuestData empties the list after posting it.
        /// </summary>
        public List<ObjectiveIncrementDto> QuestIncrements = new List<ObjectiveIncrementDto>();
        /// <summary>
        /// Fraction of maximum health at or below which a chest loot counts as a low-health loot,
        /// e.g. 15 of 100 health gives 0.15, which qualifies.
        /// </summary>
        public float LOW_HP_PERCENTAGE = 0.15f;

        /// <summary>
        /// World.Time of the most recent flush; UpdateSendQuestData compares against it every
        /// frame.
        /// </summary>
        private double lastFlush;

        /// <summary>
        /// Registers a per-frame check for timed flushes and a flush when the battle ends, so
        /// queued increments are posted even if no quest completes.
        /// </summary>
        public QuestEventHandler()
        {
            // Starting the timer at construction makes the first timed flush happen one delay
            // period after the handler is created.
            lastFlush = World.Time;
            BattleEvent.GameFrameStarted(UpdateSendQuestData, true);
            BattleEvent.BattleEnded(FlushQuestData, true);
        }

        /// <summary>
        /// Applies value to objective for the player. The value goes into the pending increment
        /// entry and into every matching slot of the player's unfinished quests that include this
        /// objective. Progress for each such quest is then sent to the client. If nothing in the
        /// player's quest list uses the objective, nothing is queued or sent.
        /// </summary>
        public void OnObjectiveIncremented(Player player, QuestObjective objective, int value)
        {
            // The player's battlegrounds data carries the quest list and the ids copied into a new
            // increment entry.
            var data = player.Get<BattlegroundsPlayerData>();
            // Keeps only quests whose objective list for their type and difficulty contains this
            // objective and that QuestConstants does not report as complete. This stops finished
            // quests from being updated or sent again.
            var potentialQuests = data.Quests.Where(q => 
                                        QuestConstants.GetObjectives(q.QuestType, q.Difficulty).Contains(objective) && !QuestConstants.QuestIsComplete(q)).ToList();

            if (potentialQuests.Count > 0)
            {
                // Holds the pending value from before this call. For incremental objectives, quest
                // progress is shifted by the change in the pending value rather than by the whole
                // pending total.
                var old_value = 0; //For incremental

                // The pending entry is matched on objective only; CharacterId and SteamId are set
                // just once, when the entry is created.
                var questIncrement = QuestIncrements.Where(o => o.QuestObjective == objective).FirstOrDefault();
                if (questIncrement == null)
                {
                    // A new entry starts at the reported value and old_value stays 0, so the
                    // progress update below adds exactly value.
                    questIncrement = new ObjectiveIncrementDto { CharacterId = data.CharacterId, SteamId = data.SteamId, QuestObjective = objective, Value = value };
                    QuestIncrements.Add(questIncrement);
                }
                else
                {
                    old_value = questIncrement.Value;

                    // Non-incremental objectives keep the highest value reported: a pending 3 with
                    // a report of 5 becomes 5, and a later report of 2 leaves it at 5. Other
                    // objectives add up, so a pending 3 plus 2 becomes 5.
                    if (QuestConstants.NonIncrementalObjectives.Contains(objective))
                        questIncrement.Value = Mathf.Max(questIncrement.Value, value);
                    else
                        questIncrement.Value += value;
                }

                // Set when any matching quest finishes in this call, which triggers an immediate
                // flush after the loop.
                var questsToFlush = false;
                // Set when a finished quest is an onboarding or wave-event quest, which triggers a
                // re-fetch of the player's quests.
                var passQuestTutorial = false;
                for (int q = 0; q < potentialQuests.Count; q++)
                {
                    var quest = potentialQuests[q];
                    var objectives = QuestConstants.GetObjectives(quest.QuestType, quest.Difficulty);
                    var maxProgresses = QuestConstants.GetMaxProgress(quest.QuestType, quest.Difficulty);
                    // Only slots that match this objective can clear this flag. Slots for other
                    // objectives do not affect whether the quest is treated as completed here.
                    var completedQuest = true;

                    var questUpdated = false;

                    // ObjectiveProgress and the objective and max-progress arrays from
                    // QuestConstants are indexed together by slot, so they must have matching
                    // order.
                    for (int p = 0; p < quest.ObjectiveProgress.Length; p++)
                    {
                        // Slots already at their maximum are skipped and never lowered, even when
                        // a non-incremental value is smaller.
                        if (objectives[p] == objective && quest.ObjectiveProgress[p] < maxProgresses[p])
                        {   
                            // A non-incremental slot takes the larger of the pending value and its
                            // own progress, capped at the slot maximum. For example, progress 2,
                            // pending 4 and max 3 give 3.
                            if (QuestConstants.NonIncrementalObjectives.Contains(objective))
                                quest.ObjectiveProgress[p] = Mathf.Min(maxProgresses[p], Mathf.Max(questIncrement.Value, quest.ObjectiveProgress[p]));
                            else
                                quest.ObjectiveProgress[p] = Mathf.Min(maxProgresses[p], (quest.ObjectiveProgress[p] - old_value + questIncrement.Value));

                            // A matching slot still below its maximum after the update keeps the
                            // quest open.
                            if (quest.ObjectiveProgress[p] < maxProgresses[p])
                                completedQuest = false;

                            // Tells the client whether this call actually changed the quest, as
                            // opposed to a resend of unchanged progress.
                            questUpdated = true;
                        }
                    }

                    // A quest with no matching slot below its maximum is treated as done.
                    if (completedQuest)
                    {
                        if (QuestConstants.OnBoarding.OnboardingQuests.Contains(quest.QuestType) || QuestConstants.WavesEventChain.WaveEventQuests.Contains(quest.QuestType))
                            passQuestTutorial = true;

                        questsToFlush = true;
                    }

                    // Sent for every quest that passed the filter, including ones whose matching
                    // slots were already full. The payload order is type, progress list,
                    // difficulty, updated flag and id.
                    QuestNetworkMessages.UpdateQuestData.SendToClient(player, new object[] { quest.QuestType, quest.ObjectiveProgress.ToList(), quest.Difficulty, questUpdated, quest.QuestId });
                }

                // Completion posts the queued increments right away instead of waiting for the
                // timer.
                if (questsToFlush)
                    FlushQuestData();

                // The flush is issued before this refresh request. The refresh replaces the
                // player's local quest list with what the master server returns.
                if (passQuestTutorial)
                    ForceRefreshQuests(data);
            }
        }

        //Refresh only persisted quests
        public void ForceRefreshQuests(BattlegroundsPlayerData data)
        {
            // The request is retried up to 10 times by the master server client.
            My.MasterServer.Get($"api/Battlegrounds/Quest/GetPlayerQuests/{data.CharacterId}?steamid={data.SteamId}",
                 OnGetPlayerQuests_ResponseHandler, retries: 10);
        }

        /// <summary>
        /// Rebuilds a player's quest list from the master server reply and resends each quest to
        /// that player's client.
        /// </summary>
        void OnGetPlayerQuests_ResponseHandler(MasterServer.ResponseToHttpTask task)
        {
            // Reads the response body by blocking on the async read, then deserializes it as a
            // list of quests.
            var response = Newtonsoft.Json.JsonConvert.DeserializeObject<List<QuestDto>>(task.Response.Content.ReadAsStringAsync().Result);
            // A null or empty reply leaves the player's current quests untouched.
            if (response != null && response.Count > 0)
            {
                // The owning player is found from the first quest's CharacterId, so every quest in
                // the reply is assigned to that one player.
                var player = Network.Players.FirstOrDefault(a => a.Get<BattlegroundsPlayerData>() != null && a.Get<BattlegroundsPlayerData>().CharacterId == response[0].CharacterId);
                // If the player is no longer connected, the reply is discarded.
                if (player == null)
                    return;
                var data = player.Get<BattlegroundsPlayerData>();

                // Clearing before adding means quests missing from the reply are dropped locally.
                data.Quests.Clear();

                for (int i = 0; i < response.Count; i++)
                {
                    var quest = response[i];
                    // Only the first quest for each type and difficulty pair is kept; later
                    // duplicates in the reply are neither stored nor sent.
                    if (!data.Quests.Any(q => q.QuestType == quest.QuestType && q.Difficulty == quest.Difficulty))
                    {
                        data.Quests.Add(quest);
                        // The updated flag is false because this resends stored state rather than
                        // reporting new progress.
                        QuestNetworkMessages.UpdateQuestData.SendToClient(player, new object[] { quest.QuestType, quest.ObjectiveProgress.ToList(), quest.Difficulty, false, quest.QuestId });
                    }
                }
            }
        }

        /// <summary>
        /// Frame callback. The time argument is not used; the elapsed time comes from World.Time.
        /// </summary>
        private void UpdateSendQuestData(float time)
        {
            // Uses a strict comparison, so with the 10-unit delay and a last flush at 100 the next
            // flush happens on the first frame after 110.
            if (World.Time > lastFlush + QUEST_FLUSH_DELAY) //Flush quests every x seconds
                FlushQuestData();
        }

        /// <summary>
        /// Posts all queued increments in one request and empties the queue. The timer is reset
        /// even when the queue is empty, so manual flushes also delay the next timed flush.
        /// </summary>
        public void FlushQuestData()
        {
            lastFlush = World.Time;
            if (QuestIncrements.Count > 0)
            {
                // Copies the list so the list handed to the post is not emptied by the Clear
                // below.
                var questIncrements = QuestIncrements.ToArray().ToList();

                // No response action is given, so the queue is cleared whatever the result of the
                // post.
                My.MasterServer.SerializeAndPost("api/Battlegrounds/Quest/IncrementPlayerQuests", questIncrements, action: null);
                QuestIncrements.Clear();
            }
        }

        /// <summary>
        /// Entry point for an assist. It credits weapon-based kill objectives and then server-type
        /// assist objectives, on the server only.
        /// </summary>
        public void OnPlayerAssist(Sdk.Internals.Network.Player attacker)
        {
            // Computed before the validity checks and passed on, so the weapon step can still
            // credit some objectives in the lobby.
            bool is_lobby = BelroTo.Game as LobbyGamemode != null;

            // Invalid or missing players and players without an agent are ignored, because the
            // combat type comes from the agent.
            if (attacker == null || !attacker.Valid)
                return;
            if (attacker.Agent == null)
                return;

            var attackerAgentData = attacker.Agent.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                OnPlayerAssistWeapon(attacker, attackerAgentData, is_lobby);
                OnPlayerAssistServer(attacker);
            }
        }

        /// <summary>
        /// Maps the combat type to kill objectives. Objectives inside the !is_lobby checks are
        /// skipped in the lobby, while KillWithTwoHandedWeapon, KillWithSingleHandShieldWeapon and
        /// KillWithRangedWeapon are credited in any mode. Combat types not listed credit nothing.
        /// </summary>
        public void OnPlayerAssistWeapon(Sdk.Internals.Network.Player attacker, HumanAgentData agentData, bool is_lobby)
        {
            var quests = BelroTo.QuestEvents;
            switch (agentData.Combat.CombatType)
            {
                // For example, a two-handed assist in the lobby credits only
                // KillWithTwoHandedWeapon, while outside the lobby it also credits
                // KillHighEncumbrance.
                case WeaponType.TwoHand:
                    if (!is_lobby)
                        quests.OnObjectiveIncremented(attacker, QuestObjective.KillHighEncumbrance, 1);

                    quests.OnObjectiveIncremented(attacker, QuestObjective.KillWithTwoHandedWeapon, 1);
                    break;
                case WeaponType.SpearShield:
                    if (!is_lobby)
                    {
                        quests.OnObjectiveIncremented(attacker, QuestObjective.KillWithRangedSingleHandShieldWeapon, 1);
                        quests.OnObjectiveIncremented(attacker, QuestObjective.KillWithPolearmSingleHandShieldWeapon, 1);
                    }

                    quests.OnObjectiveIncremented(attacker, QuestObjective.KillWithSingleHandShieldWeapon, 1);
                    break;
                // Spear and Polearm fall through to the same case and credit the same objective.
                case WeaponType.Spear:
                case WeaponType.Polearm:
                    if (!is_lobby)
                        quests.OnObjectiveIncremented(attacker, QuestObjective.KillWithPolearmSingleHandShieldWeapon, 1);
                    break;
                case WeaponType.OneHandShield:
                    if (!is_lobby)
                    {
                        quests.OnObjectiveIncremented(attacker, QuestObjective.KillWithMeleeSingleHandShieldWeapon, 1);
                        quests.OnObjectiveIncremented(attacker, QuestObjective.KillWithRangedSingleHandShieldWeapon, 1);
                    }

                    quests.OnObjectiveIncremented(attacker, QuestObjective.KillWithSingleHandShieldWeapon, 1);
                    break;
                case WeaponType.OneHand:
                    if (!is_lobby)
                        quests.OnObjectiveIncremented(attacker, QuestObjective.KillWithMeleeSingleHandShieldWeapon, 1);
                    break;
                case WeaponType.Bow:
                    if (!is_lobby)
                        quests.OnObjectiveIncremented(attacker, QuestObjective.KillWithBowWeapon, 1);

                    quests.OnObjectiveIncremented(attacker, QuestObjective.KillWithRangedWeapon, 1);
                    break;
                case WeaponType.Crossbow:
                    if (!is_lobby)
                        quests.OnObjectiveIncremented(attacker, QuestObjective.KillWithCrossbow, 1);
                    break;
            }
        }

        /// <summary>
        /// Credits the assist objective for Conquest or Team Deathmatch servers. Other server types
        /// and the lobby credit nothing here.
        /// </summary>
        public void OnPlayerAssistServer(Sdk.Internals.Network.Player killer)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;

                switch (BattlegroundsServerController.ServerInitParams.Type)
                {
                    case global::BelroTo.Common.ServerType.CONQUEST:
                        quests.OnObjectiveIncremented(killer, QuestObjective.ConquestPlayerAssists, 1);
                        break;
                    case global::BelroTo.Common.ServerType.TEAMDEATHMATCH:
                        quests.OnObjectiveIncremented(killer, QuestObjective.TDMPlayerAssists, 1);
                        break;
                }
            }
        }

        /// <summary>
        /// Passes the current kill streak as the value. Whether it accumulates or keeps the best
        /// reported value depends on whether the objective is in NonIncrementalObjectives.
        /// </summary>
        public void OnKillStreakIncremented(Sdk.Internals.Network.Player killer, int killstreak)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (killer == null)
                return;

            // The agent's data is read before the server check and is used for the encumbrance
            // test below.
            var attackerAgentData = killer.Agent.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                switch (BattlegroundsServerController.ServerInitParams.Type)
                {
                    case global::BelroTo.Common.ServerType.TEAMDEATHMATCH:
                        quests.OnObjectiveIncremented(killer, QuestObjective.TDMReachKillStreak, killstreak);
                        break;
                }

                // This test runs on every server type, not just Team Deathmatch.
                if (attackerAgentData.GetFlatEncumbrance() >= HIGH_ENCUM_VALUE)
                    quests.OnObjectiveIncremented(killer, QuestObjective.ReachKillStreakHighEncum, killstreak);
            }
        }

        /// <summary>
        /// Reports a bow or crossbow damage streak as the value for the matching objective. Other
        /// combat types are ignored.
        /// </summary>
        public void OnDamageStreakIncremented(Sdk.Internals.Network.Player damager, int damage_streak)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (damager == null)
                return;

            var attackerAgentData = damager.Agent.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;

                switch (attackerAgentData.Combat.CombatType)
                {
                    case WeaponType.Bow:
                        quests.OnObjectiveIncremented(damager, QuestObjective.ReachDamageStreakBow, damage_streak);
                        break;
                    case WeaponType.Crossbow:
                        quests.OnObjectiveIncremented(damager, QuestObjective.ReachDamageStreakCrossbow, damage_streak);
                        break;
                }
            }
        }

        /// <summary>
        /// Reports the looter's chest streak, and only on Chronos servers.
        /// </summary>
        public void OnChestStreakIncremented(Sdk.Internals.Network.Player looter, int chest_streak)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (looter == null)
                return;

            var attackerAgentData = looter.Agent.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                if (Network.IsServer)
                {
                    var quests = BelroTo.QuestEvents;
                    switch (BattlegroundsServerController.ServerInitParams.Type)
                    {
                        case global::BelroTo.Common.ServerType.CHRONOS:
                            quests.OnObjectiveIncremented(looter, QuestObjective.ChronosReachChestStreak, chest_streak);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reports the wave streak, and only on Hold Your Ground servers. A player without an agent
        /// is ignored.
        /// </summary>
        public void OnWaveStreakIncremented(Sdk.Internals.Network.Player clearer, int wave_streak)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (clearer == null || clearer.Agent == null)
                return;

            var attackerAgentData = clearer.Agent.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                if (Network.IsServer)
                {
                    var quests = BelroTo.QuestEvents;
                    switch (BattlegroundsServerController.ServerInitParams.Type)
                    {
                        case global::BelroTo.Common.ServerType.HOLDYOURGROUND:
                            quests.OnObjectiveIncremented(clearer, QuestObjective.HYGReachWaveStreak, wave_streak);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Credits player-kill objectives from agentData's combat type, plus one objective for
        /// sprinting. This method has no lobby or server check, so the caller decides when it runs.
        /// </summary>
        public void OnPlayerKill(Sdk.Internals.Agent killer, Sdk.Internals.Agent victim, HumanAgentData agentData)
        {
            var quests = BelroTo.QuestEvents;
            switch (agentData.Combat.CombatType)
            {
                case WeaponType.TwoHand:
                    quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillWithTwoHandedWeapon, 1);
                    break;
                case WeaponType.SpearShield:
                    quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillWithRangedSingleHandShieldWeapon, 1);
                    quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillWithPolearmSingleHandShieldWeapon, 1);
                    break;
                case WeaponType.Spear:
                    quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillWithPolearmSingleHandShieldWeapon, 1);
                    break;
                case WeaponType.OneHandShield:
                    quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillWithRangedSingleHandShieldWeapon, 1);
                    quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillWithMeleeSingleHandShieldWeapon, 1);
                    break;
                case WeaponType.OneHand:
                    quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillWithMeleeSingleHandShieldWeapon, 1);
                    
                    // A one-hand kill also counts toward the bow-equipped objective if any weapon
                    // in the inventory is a bow. The crossbow test below is independent, so both
                    // can be credited.
                    if (agentData.Inventory.Weapons.Exists((obj) => obj.WeaponType == WeaponType.Bow))
                        quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillWithSingleHandShieldWeaponBowEquipped, 1);
                    
                    if (agentData.Inventory.Weapons.Exists((obj) => obj.WeaponType == WeaponType.Crossbow))
                        quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillWithSingleHandShieldWeaponCrossbowEquipped, 1);
                    break;
                case WeaponType.Polearm:
                    quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillWithPolearmSingleHandShieldWeapon, 1);
                    break;
                case WeaponType.Bow:
                    quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillWithBowWeapon, 1);
                    break;
                case WeaponType.Crossbow:
                    quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillWithCrossbow, 1);
                    break;
            }

            // Checked for every combat type, including ones that matched no case above.
            if (agentData.MovementAction == MovementAction.SprintForward)
                quests.OnObjectiveIncremented(killer.Player, QuestObjective.PlayerKillBeingChargedAsSoldier, 1);
        }

        /// <summary>
        /// Credits a player kill to the kill objective of the current server type. Other server
        /// types credit nothing.
        /// </summary>
        public void OnPlayerKilledPlayerServer(Sdk.Internals.Agent killer)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (killer.Player == null)
                return;

            // Read before the server check but not used in this method.
            var attackerAgentData = killer.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;

                switch (BattlegroundsServerController.ServerInitParams.Type)
                {
                    case global::BelroTo.Common.ServerType.CONQUEST:
                        quests.OnObjectiveIncremented(killer.Player, QuestObjective.ConquestPlayerKills, 1);
                        break;
                    case global::BelroTo.Common.ServerType.TEAMDEATHMATCH:
                        quests.OnObjectiveIncremented(killer.Player, QuestObjective.TDMPlayerKills, 1);
                        break;
                    case global::BelroTo.Common.ServerType.CHRONOS:
                        quests.OnObjectiveIncremented(killer.Player, QuestObjective.ChronosPlayerKills, 1);
                        break;
                }
            }
        }

        /// <summary>
        /// Adds the damage amount to the damage objective for the attacker's combat type.
        /// </summary>
        public void OnAgentDealtDamage(Sdk.Internals.Agent attacker, Sdk.Internals.Agent victim, int damage)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (attacker.Player == null)
                return;

            var attackerAgentData = attacker.Get<HumanAgentData>();

            // Zero or negative damage is ignored so objectives never shrink or count empty hits.
            if (damage <= 0)
                return;

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                // Damage an agent deals to itself does not count.
                if (victim != attacker)
                {
                    switch (attackerAgentData.Combat.CombatType)
                    {
                        case WeaponType.TwoHand:
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithTwoHandedWeapon, damage);
                            break;
                        case WeaponType.SpearShield:
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithRangedSingleHandShieldWeapon, damage);
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithPolearmSingleHandShieldWeapon, damage);
                            break;
                        case WeaponType.Spear:
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithPolearmSingleHandShieldWeapon, damage);
                            break;
                        case WeaponType.OneHandShield:
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithMeleeSingleHandShieldWeapon, damage);
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithRangedSingleHandShieldWeapon, damage);
                            break;
                        case WeaponType.OneHand:
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithMeleeSingleHandShieldWeapon, damage);
                            break;
                        case WeaponType.Polearm:
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithPolearmSingleHandShieldWeapon, damage);
                            break;
                        case WeaponType.Bow:
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithBowWeapon, damage);
                            break;
                        case WeaponType.Crossbow:
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithCrossbow, damage);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Adds blocked damage to the shield-block objective when the blocker's combat type carries
        /// a shield.
        /// </summary>
        public void OnAgentBlockedDamage(Sdk.Internals.Agent blocker, int damage)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (blocker.Player == null)
                return;

            var blockerData = blocker.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;

                switch (blockerData.Combat.CombatType)
                {
                    case WeaponType.OneHandShield:
                    case WeaponType.SpearShield:
                        quests.OnObjectiveIncremented(blocker.Player, QuestObjective.BlockDamageWithShield, damage);
                        break;
                }
            }
        }

        /// <summary>
        /// Credits block objectives by combat type. shield_block separates blocks made with a
        /// shield from other blocks.
        /// </summary>
        public void OnAgentBlocked(Sdk.Internals.Agent attacker, bool shield_block)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (attacker.Player == null)
                return;

            var attackerAgentData = attacker.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;

                switch (attackerAgentData.Combat.CombatType)
                {
                    case WeaponType.TwoHand:
                        if (!shield_block)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.BlockWithTwoHandedWeapon, 1);
                        break;
                    // With a spear and shield, the polearm objective counts every block, while the
                    // ranged objective counts only blocks not made with the shield.
                    case WeaponType.SpearShield:
                        quests.OnObjectiveIncremented(attacker.Player, QuestObjective.BlockWithPolearmSingleHandShieldWeapon, 1);

                        if (!shield_block)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.BlockWithRangedSingleHandShieldWeapon, 1);
                        break;
                    case WeaponType.Spear:
                        if (!shield_block)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.BlockWithRangedSingleHandShieldWeapon, 1);
                        break;
                    // With a one-hand weapon and shield, the polearm objective counts every block,
                    // while the melee objective counts only blocks not made with the shield.
                    case WeaponType.OneHandShield:
                        if (!shield_block)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.BlockWithMeleeSingleHandShieldWeapon, 1);

                        quests.OnObjectiveIncremented(attacker.Player, QuestObjective.BlockWithPolearmSingleHandShieldWeapon, 1);
                        break;
                    case WeaponType.OneHand:
                        if (!shield_block)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.BlockWithMeleeSingleHandShieldWeapon, 1);
                        break;
                    case WeaponType.Polearm:
                        if (!shield_block)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.BlockWithRangedSingleHandShieldWeapon, 1);
                        break;
                }
            }
        }

        /// <summary>
        /// Counts one headshot for bow, crossbow, polearm or spear-and-shield users; Polearm and
        /// SpearShield share one objective.
        /// </summary>
        public void OnAgentDealtHeadshot(Sdk.Internals.Agent attacker)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (attacker.Player == null)
                return;
            var attackerAgentData = attacker.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                switch (attackerAgentData.Combat.CombatType)
                {
                    case WeaponType.Bow:
                        quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithBowHeadshot, 1);
                        break;
                    case WeaponType.Crossbow:
                        quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithCrossbowHeadshot, 1);
                        break;
                    case WeaponType.Polearm:
                        quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithSingleHandShieldPolearmHeadshot, 1);
                        break;
                    case WeaponType.SpearShield:
                        quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithSingleHandShieldPolearmHeadshot, 1);
                        break;
                }
            }
        }

        /// <summary>
        /// Counts only leg shots that kill, and only with a bow.
        /// </summary>
        public void OnAgentDealtLegshot(Sdk.Internals.Agent attacker, bool kill) 
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (attacker.Player == null)
                return;
            var attackerAgentData = attacker.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                switch (attackerAgentData.Combat.CombatType)
                {
                    case WeaponType.Bow:
                        if (kill)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithKillBowLegshot, 1);

                        break;
                }
            }
        }

        /// <summary>
        /// Credits overhead kills: a two-hand objective by combat type and a heavy-weapon objective
        /// from the melee weapon's weight, whatever the combat type.
        /// </summary>
        public void OnAgentHitOverhead(Sdk.Internals.Agent attacker, bool kill) 
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (attacker.Player == null)
                return;
            var attackerAgentData = attacker.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                switch (attackerAgentData.Combat.CombatType)
                {
                    case WeaponType.TwoHand:
                        if (kill)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithKillTwoHandedOverhead, 1);

                        break;
                }

                // Both the weight test and kill are evaluated, and the objective is credited only
                // when both hold.
                if(attackerAgentData.Inventory.MeleeWeapon.Weight >= HEAVY_POLEARM_WEIGTH & kill) //Halberd Weight
                    quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithKillHeavyMeleeWeaponOverhead, 1);
            }
        }

        /// <summary>
        /// Counts a parry for one-hand users with or without a shield; both cases credit the same
        /// objective.
        /// </summary>
        public void OnAgentParried(Sdk.Internals.Agent attacker)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (attacker.Player == null)
                return;
            var attackerAgentData = attacker.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                switch (attackerAgentData.Combat.CombatType)
                {
                    case WeaponType.OneHand:
                        quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithParryOneHandSword, 1);
                        break;

                    case WeaponType.OneHandShield:
                        quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithParryOneHandSword, 1);
                        break;
                }
            }
        }

        /// <summary>
        /// Credits bot kills by server type and then runs the assist path for the killer. This
        /// method has no lobby check.
        /// </summary>
        public void OnPlayerKilledBot(Sdk.Internals.Agent killer, Bot bot)
        {
            if (killer.Player == null)
                return;
            var attackerAgentData = killer.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                var servertype = BattlegroundsServerController.ServerInitParams.Type;

                switch (servertype)
                {
                    case global::BelroTo.Common.ServerType.TEAMDEATHMATCHBOTS:
                        quests.OnObjectiveIncremented(killer.Player, QuestObjective.TDMBotKills, 1);
                        BelroTo.QuestEvents?.OnPlayerAssist(killer.Player);
                        break;
                    case global::BelroTo.Common.ServerType.CHRONOS:
                        quests.OnObjectiveIncremented(killer.Player, QuestObjective.ChronosBotKills, 1);
                        BelroTo.QuestEvents?.OnPlayerAssist(killer.Player);
                        break;
                    case global::BelroTo.Common.ServerType.HOLDYOURGROUND:
                        quests.OnObjectiveIncremented(killer.Player, QuestObjective.HYGBotKills, 1);
                        // Only the Hold Your Ground case also credits the kill by the bot's wave
                        // class.
                        OnWavesBotKilled(killer, bot);
                        BelroTo.QuestEvents?.OnPlayerAssist(killer.Player);
                        break;
                }
            }
        }
        
        /// <summary>
        /// Credits a per-class kill objective from the bot's wave class. The cast to WavesBot means
        /// the bot passed in must be one.
        /// </summary>
        public void OnWavesBotKilled(Sdk.Internals.Agent killer, Bot bot)
        {
            switch (((WavesBot) bot).WavesDuelBlackboard.Class)
            {
                case WavesClass.Peasant:
                    OnObjectiveIncremented(killer.Player, QuestObjective.HYGPeasantKills, 1);
                    break;
                case WavesClass.Knight:
                    OnObjectiveIncremented(killer.Player, QuestObjective.HYGKnightKills, 1);
                    break;
                case WavesClass.Warrior:
                    OnObjectiveIncremented(killer.Player, QuestObjective.HYGWarriorKills, 1);
                    break;
                case WavesClass.Scout:
                    OnObjectiveIncremented(killer.Player, QuestObjective.HYGScoutKills, 1);
                    break;
                case WavesClass.Charger:
                    OnObjectiveIncremented(killer.Player, QuestObjective.HYGChargerKills, 1);
                    break;
                case WavesClass.Guard:
                    OnObjectiveIncremented(killer.Player, QuestObjective.HYGGuardKills, 1);
                    break;
                case WavesClass.Assassin:
                    OnObjectiveIncremented(killer.Player, QuestObjective.HYGAssassinKills, 1);
                    break;
                case WavesClass.Boss:
                    OnObjectiveIncremented(killer.Player, QuestObjective.HYGBossKills, 1);
                    break;
            }
        }

        /// <summary>
        /// The wave number is passed as the value for the wave-completed objective.
        /// </summary>
        public void OnHYGWaveComplete(Sdk.Internals.Network.Player player, int wave)
        {
            if (player.Get<WavesPlayerData>().WaveJoined <= 1) //NB: This method will always fire for Client players given that they reverse count from the Server's index. Hence the <= 1
                OnObjectiveIncremented(player, QuestObjective.HYGWaveCompleted, wave);
        }

        /// <summary>
        /// Counts one shield bash on the server, whatever the combat type.
        /// </summary>
        public void OnAgentHitShieldbash(Sdk.Internals.Agent attacker)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;
            var attackerAgentData = attacker.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                BelroTo.QuestEvents.OnObjectiveIncremented(attacker.Player, QuestObjective.HitShieldBash, 1);
            }
        }

        /// <summary>
        /// Counts one arrow blocked with a shield on the server.
        /// </summary>
        public void OnAgentBlockedArrowWithShield(Sdk.Internals.Agent attacker)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (attacker.Player == null)
                return;
            var attackerAgentData = attacker.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                BelroTo.QuestEvents.OnObjectiveIncremented(attacker.Player, QuestObjective.BlockArrowWithShield, 1);
            }
        }

        /// <summary>
        /// Credits thrust kills by combat type. Spear, Polearm and SpearShield all credit the same
        /// spear and polearm objective, and non-kill thrusts credit nothing.
        /// </summary>
        public void OnAgentHitStab(Sdk.Internals.Agent attacker, bool kill)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (attacker.Player == null)
                return;
            var attackerAgentData = attacker.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                switch (attackerAgentData.Combat.CombatType)
                {
                    case WeaponType.TwoHand:
                        if (kill)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.DamageWithTwoHandThrust, 1);

                        break;
                    case WeaponType.Polearm:
                        if (kill)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.PlayerKillWithSpearAndPolearm, 1);

                        break;
                    case WeaponType.OneHand:
                        if (kill)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.PlayerKillWithMeleeOneHand, 1);

                        break;
                    case WeaponType.Spear:
                        if (kill)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.PlayerKillWithSpearAndPolearm, 1);

                        break;
                    case WeaponType.SpearShield:
                        if (kill)
                            quests.OnObjectiveIncremented(attacker.Player, QuestObjective.PlayerKillWithSpearAndPolearm, 1);

                        break;
                }
            }
        }

        /// <summary>
        /// Counts chest loots on Chronos servers and also credits a low-health loot.
        /// </summary>
        public void OnPlayerLootedChest(Sdk.Internals.Agent looter)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (looter.Player == null)
                return;
            var attackerAgentData = looter.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                switch (BattlegroundsServerController.ServerInitParams.Type)
                {
                    case global::BelroTo.Common.ServerType.CHRONOS:
                        quests.OnObjectiveIncremented(looter.Player, QuestObjective.ChronosChestLooted, 1);
                        // The cast to float avoids integer division. For example, 14 health of 100
                        // gives 0.14, which is at or below 0.15 and counts.
                        if (attackerAgentData.Health / (float)attackerAgentData.MaxHealth <= LOW_HP_PERCENTAGE)
                            quests.OnObjectiveIncremented(looter.Player, QuestObjective.ChronosLootWithCriticalHealth, 1);
                        break;
                }
            }
        }

        /// <summary>
        /// Credits a flag or objective capture by server type and a crossbow capture objective from
        /// the capturer's combat type.
        /// </summary>
        public void OnPlayerFlagCapture(Sdk.Internals.Network.Player capturer)
        {
            if (capturer == null || !capturer.Valid)
                return;
            // The agent may be missing, in which case the data is null and only the server-type
            // step runs.
            var attackerAgentData = capturer.Agent?.Get<HumanAgentData>();

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                switch (BattlegroundsServerController.ServerInitParams.Type)
                {
                    case global::BelroTo.Common.ServerType.CONQUEST:
                        quests.OnObjectiveIncremented(capturer, QuestObjective.ConquestFlagCaptures, 1);
                        break;
                    case global::BelroTo.Common.ServerType.TEAMDEATHMATCH:
                        quests.OnObjectiveIncremented(capturer, QuestObjective.TDMObjectiveCaptures, 1);
                        break;
                }

                // The crossbow capture objective is credited on any server type, including ones
                // with no capture case above.
                if (attackerAgentData != null)
                {
                    switch (attackerAgentData.Combat.CombatType)
                    {
                        case WeaponType.Crossbow:
                            quests.OnObjectiveIncremented(capturer, QuestObjective.ConquestFlagCapturesCrossbowWeapon, 1);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Counts the game as played before the lobby check; OnPlayerPlayedGamemode has its own
        /// lobby and server checks. A win is then credited for Conquest or Team Deathmatch.
        /// </summary>
        public void OnPlayerWonGamemode(Sdk.Internals.Network.Player winner)
        {
            OnPlayerPlayedGamemode(winner);
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                switch (BattlegroundsServerController.ServerInitParams.Type)
                {
                    case global::BelroTo.Common.ServerType.CONQUEST:
                        quests.OnObjectiveIncremented(winner, QuestObjective.ConquestGamesWon, 1);
                        break;
                    case global::BelroTo.Common.ServerType.TEAMDEATHMATCH:
                        quests.OnObjectiveIncremented(winner, QuestObjective.TDMGamesWon, 1);
                        break;
                }
            }
        }

        /// <summary>
        /// Like a win, an MVP first counts the game as played, then credits the MVP objective for
        /// Conquest or Hold Your Ground.
        /// </summary>
        public void OnPlayerMVPGamemode(Sdk.Internals.Network.Player winner)
        {
            OnPlayerPlayedGamemode(winner);
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                switch (BattlegroundsServerController.ServerInitParams.Type)
                {
                    case global::BelroTo.Common.ServerType.CONQUEST:
                        quests.OnObjectiveIncremented(winner, QuestObjective.ConquestMVP, 1);
                        break;
                    case global::BelroTo.Common.ServerType.HOLDYOURGROUND:
                        quests.OnObjectiveIncremented(winner, QuestObjective.HYGMVP, 1);
                        break;
                }
            }
        }

        /// <summary>
        /// Wrapper that credits one survived round, with no lobby or server check here.
        /// </summary>
        public void SurviveSkirmishRound(Sdk.Internals.Network.Player player)
        {
            OnObjectiveIncremented(player, QuestObjective.TDMSurviveRounds, 1);
        }

        /// <summary>
        /// Wrapper that credits one survived game, with no lobby or server check here.
        /// </summary>
        public void SurviveSkirmishGame(Sdk.Internals.Network.Player player)
        {
            OnObjectiveIncremented(player, QuestObjective.TDMSurviveGames, 1);
        }

        /// <summary>
        /// Wrapper that passes the caller's value straight to the Conquest objective.
        /// </summary>
        public void ForHonorAndGloryIncremented(Sdk.Internals.Network.Player player, int value)
        {
            OnObjectiveIncremented(player, QuestObjective.ConquestForHonorAndGlory, value);
        }

        /// <summary>
        /// Counts one played game for Conquest or Team Deathmatch, on the server and outside the
        /// lobby.
        /// </summary>
        public void OnPlayerPlayedGamemode(Sdk.Internals.Network.Player player)
        {
            if (BelroTo.Game as LobbyGamemode != null)
                return;

            if (Network.IsServer)
            {
                var quests = BelroTo.QuestEvents;
                switch (BattlegroundsServerController.ServerInitParams.Type)
                {
                    case global::BelroTo.Common.ServerType.CONQUEST:
                        quests.OnObjectiveIncremented(player, QuestObjective.ConquestPlayedGames, 1);
                        break;
                    case global::BelroTo.Common.ServerType.TEAMDEATHMATCH:
                        quests.OnObjectiveIncremented(player, QuestObjective.TDMPlayedGames, 1);
                        break;
                }
            }
        }        
    }
}
