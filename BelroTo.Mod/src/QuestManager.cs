/*
 * Keeps the client's list of quests plus an on/off tracking flag per quest type, and notifies
 * listeners when either changes. UpdateIncrementedQuests updates or adds a quest and then calls
 * RefreshQuests. RefreshQuests rebuilds the tracking map from the current quests and raises
 * OnQuestsUpdated, while ToggleTrackedQuest raises OnQuestVisibilityChanged.
 */
using System.Collections.Generic;

using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Common;
using BelroTo.Mod.Systems.Barracks;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    public class QuestManager
    {
        public event VoidEventHandler OnQuestsUpdated;
        public event VoidEventHandler OnQuestVisibilityChanged;

        public List<QuestDto> Quests = new List<QuestDto>(); // All quests fetched from backend
        public Dictionary<QuestType, bool> TrackedQuests = new Dictionary<QuestType, bool>();

        /// <summary>
        /// The type must already be in TrackedQuests, or reading the flag throws
        /// KeyNotFoundException. The rebuild that follows drops the entry again if no quest of that
        /// type remains.
        /// </summary>
        public void ToggleTrackedQuest(QuestType type)
        {
            TrackedQuests[type] = !TrackedQuests[type];

            UpdateTrackedQuests();

            OnQuestVisibilityChanged?.Invoke();
        }

        /// <summary>
        /// For types still present, tracking keeps its old value. New types start as true, and
        /// types no longer in Quests are dropped.
        /// </summary>
        private void UpdateTrackedQuests()
        {
            Dictionary<QuestType, bool> NewtrackedQuests = new Dictionary<QuestType, bool>();

            for (int i = 0; i < Quests.Count; i++)
            {
                var questType = Quests[i].QuestType;

                if (TrackedQuests.ContainsKey(questType))
                {
                    // Assigning by key lets two quests share a type, for example the same type
                    // at two difficulties, without the key being added twice.
                    NewtrackedQuests[questType] = TrackedQuests[questType];
                }
                else
                {
                    NewtrackedQuests[Quests[i].QuestType] = true;
                }
            }

            TrackedQuests = NewtrackedQuests;
        }

        public void RefreshQuests()
        {
            UpdateTrackedQuests();

            OnQuestsUpdated?.Invoke();
        }

        /// <summary>
        /// Replaces the list without raising events or touching TrackedQuests; the leftover flag is
        /// removed on the next RefreshQuests.
        /// </summary>
        public void RemoveQuestsOfType(QuestType type)
        {
            List<QuestDto> quests = new List<QuestDto>();

            for (int i = 0; i < Quests.Count; i++)
            {
                if (Quests[i].QuestType != type)
                {
                    quests.Add(Quests[i]);
                }
            }

            Quests = quests;
        }

        /// <summary>
        /// Every quest matching both type and difficulty receives this same array reference. The id
        /// is used only when nothing matches and a new quest is added.
        /// </summary>
        public void UpdateIncrementedQuests(QuestType quest, int difficulty, int[] progress, long id)
        {
            bool found = false;

            for (int i = 0; i < Quests.Count; i++)
            {
                if (Quests[i].QuestType == quest && Quests[i].Difficulty == difficulty)
                {
                    Quests[i].ObjectiveProgress = progress;

                    found = true;
                }
            }

            if (!found)
            {
                Quests.Add(new QuestDto() { QuestType = quest, ObjectiveProgress = progress, Difficulty = difficulty, QuestId = id });

                BarracksSystem.Instance.LoadPartialData();
            }

            RefreshQuests();
        }
    }
}
