/*
 * Defines two quest network messages: one runs on clients to apply a quest progress update and can
 * play a completion sound, the other runs on the server to refresh the sending player's quests.
 * Each message's handler throws if it arrives on the wrong side.
 */
using System;
using BelroTo.Common.Common;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    public class QuestNetworkMessages
    {
        public QuestNetworkMessages()
        {
            // The static properties are set only here, so they stay null until an instance is
            // built, and each new instance replaces them.
            UpdateQuestData = new UpdateQuestDataNetworkAction();
            ForceRefreshQuestData = new ForceRefreshQuestDataNetworkAction();
        }

        public static AbstractNetmsgAction UpdateQuestData { get; private set; }
        public static AbstractNetmsgAction ForceRefreshQuestData { get; private set; }

        private class UpdateQuestDataNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "UpdateQuestDataNetworkAction";

            public UpdateQuestDataNetworkAction()
            {
                _quest = new EnumNetworkElement<QuestType>(this);
                // Each progress entry is sent as a 14-bit integer.
                _progress = new ListNetworkElement<int>(this, 4, new IntNetworkElementBits(null, 14));
                // Difficulty gets only 4 bits, so just a small range of values fits.
                _difficulty = new IntNetworkElementBits(this, 4);
                _objectiveIncremented = new BoolNetworkElement(this);
                _id = new LongNetworkElement(this, 64);
            }

            private readonly EnumNetworkElement<QuestType> _quest;
            private readonly ListNetworkElement<int> _progress;
            private readonly IntNetworkElementBits _difficulty;
            private readonly BoolNetworkElement _objectiveIncremented;
            private readonly LongNetworkElement _id;

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection == NetmsgConnection.Client)
                {
                    // The progress list is copied to an array before being handed to the quest
                    // manager.
                    BarracksSystem.Instance.QuestManager.UpdateIncrementedQuests(_quest.Value, _difficulty.Value, _progress.Value.ToArray(), _id.Value);
                    // The quest data is applied first; the sound plays only when the sender
                    // flagged that an objective was incremented.
                    if (_objectiveIncremented.Value)
                    {
                        SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_tut_act_compl"].GetSound());
                    }
                }
                else
                {
                    throw new Exception("Client-only method");
                }
            }
        }

        private class ForceRefreshQuestDataNetworkAction : AbstractNetmsgAction
        {
            public override string Name => "ForceRefreshQuestDataNetworkAction";

            public override void OnMessageReceived(Sdk.Internals.Network.Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.Server)
                {
                    throw new Exception("Server-only method");
                }
                // If QuestEvents is null, the null-conditional call skips the refresh without
                // reporting anything.
                BelroTo.QuestEvents?.ForceRefreshQuests(sender.Get<BattlegroundsPlayerData>());
            }
        }
    }
}
