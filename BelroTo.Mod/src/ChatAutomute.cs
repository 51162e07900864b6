/*
 * Holds the ids of muted players in a set that starts empty and ignores duplicates.
 */
using System.Collections.Generic;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class ChatAutomute
    {
        public HashSet<int> MutedPlayers { get; set; } = new HashSet<int>();
    }
}
