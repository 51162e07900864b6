/*
 * Keeps a character's ordered list of AI orders and a cursor into it, where -1 means no order is
 * running. StartFromFirstOrder resets the cursor and, on a dedicated server, starts the first
 * order. ExecuteNextOrder advances the cursor as orders finish and returns the character to an
 * idle task after the last one. The list and cursor are sent over the network together, and
 * IsChanged compares two settings order by order.
 */
using System.Collections.Generic;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Orders;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai.Tasks;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Ai
{
    internal class EpicCharacterAiSettings : INetmsgTransmissionType
    {
        public List<AbstractEpicAiOrder> Orders { get; set; }
        public int CurrentOrderIndex { get; set; }

        public EpicCharacterAiSettings()
        {
            Orders = new List<AbstractEpicAiOrder>();
            CurrentOrderIndex = -1;
        }

        private EpicCharacterAiSettings(List<AbstractEpicAiOrder> orders, int currentOrderIndex)
        {
            Orders = orders;
            CurrentOrderIndex = currentOrderIndex;
        }

        /// <summary>
        /// One static serializer is shared by every instance; FromNetmsg reads the decoded list
        /// from its Value right after MessageGet fills it.
        /// </summary>
        private static ListNetworkElement<AbstractEpicAiOrder> _orderNetworkElement = new ListNetworkElement<AbstractEpicAiOrder>(
            null, 8, new EpicAiOrderNetworkElement(null));

        public void StartFromFirstOrder(EpicCharacter character)
        {
            // The character is set idle first, so with no orders it ends on an idle task rather
            // than whatever it was doing before.
            character.CurrentAiTask = new EpicIdleAiTask();

            if (Orders.Count == 0)
            {
                CurrentOrderIndex = -1;
                return;
            }
            CurrentOrderIndex = 0;

            // Only a dedicated server actually starts the order; on any other instance only the
            // cursor is moved.
            if(Game.IsDedicatedServer)
                Orders[0].StartWorkingOn(character);
        }

        public void RestartCurrentOrder(EpicCharacter character)
        {
            // The running task is interrupted before it is replaced, so it can release what it
            // holds, such as a container interaction or a crafting process.
            character.CurrentAiTask.InterruptTask(character);
            character.CurrentAiTask = new EpicIdleAiTask();
            CurrentOrder?.StartWorkingOn(character);
        }

        public AbstractEpicAiOrder CurrentOrder
        {
            get
            {
                // Any index other than -1 is used directly, so the cursor must stay inside the
                // list; FromNetmsg and ExecuteNextOrder both keep it there.
                return CurrentOrderIndex != -1 ? Orders[CurrentOrderIndex] : null;
            }
            set
            {
                if (value == null)
                {
                    CurrentOrderIndex = -1;
                    return;
                }
                // IndexOf returns -1 for an order that is not in the list, so assigning a foreign
                // order clears the current order just as null does.
                CurrentOrderIndex = Orders.IndexOf(value);
            }
        }

        public void NetmsgPut(Message message)
        {
            _orderNetworkElement.MessagePut(message, Orders);
            // The cursor is written after the list, with the same arguments FromNetmsg uses to
            // read it back, so writer and reader must stay in step.
            message.PutInt(CurrentOrderIndex, 8, -1);
        }

        public void FromNetmsg(Message message, Player sender)
        {
            _orderNetworkElement.MessageGet(message, sender);
            Orders = _orderNetworkElement.Value;
            var currentOrderIndex = message.TakeInt(8, -1);
            // A null list or an out-of-range index falls back to -1, so CurrentOrder never indexes
            // past the list. With 3 orders, a received 3 becomes -1.
            CurrentOrderIndex = Orders != null && currentOrderIndex >= 0 && currentOrderIndex < Orders.Count
                ? currentOrderIndex
                : -1;
        }

        /// <summary>
        /// Comparison is positional, so the same orders in swapped positions count as a change.
        /// </summary>
        public bool IsChanged(EpicCharacterAiSettings settings)
        {
            if (Orders.Count != settings.Orders.Count)
            {
                return true;
            }
            for (var i = 0; i < Orders.Count; i++)
            {
                if (!Orders[i].IsSame(settings.Orders[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public void ExecuteNextOrder(EpicCharacter character)
        {
            // With 3 orders the cursor goes 0 to 1 and 1 to 2; at 2 it equals Count-1 and
            // execution ends. An empty list gives -1 == -1, which also takes the ending branch.
            if (CurrentOrderIndex != Orders.Count - 1)
            {
                // The index is advanced before the order starts, so CurrentOrder already returns
                // the new order while StartWorkingOn runs.
                Orders[++CurrentOrderIndex].StartWorkingOn(character);
                Game.Message($"Switched to order number {CurrentOrderIndex}");
            }
            else
            {
                CurrentOrderIndex = -1;
                character.CurrentAiTask = new EpicIdleAiTask();
                Game.Message("Last order, cancel execution");
            }
        }
    }
}
