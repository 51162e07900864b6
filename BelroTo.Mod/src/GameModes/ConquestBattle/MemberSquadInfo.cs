/*
 * Network form of one squad member. The id, name and rank are written and read in the same order,
 * with the same bit widths.
 */
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod.GameModes.ConquestBattle
{
    public class MemberSquadInfo : INetmsgTransmissionType
    {
        public int PlayerId { get; set; }
        public string PlayerName { get; set; }
        public SquadPlayerRank PlayerRank { get; set; }

        public void NetmsgPut(Message message)
        {
            Game.Message($"NetmsgPut MemberSquadInfo {PlayerId}");
            // Uses 16 bits, the same width ConquestSquad uses for squad ids.
            message.PutInt(PlayerId, 16);
            message.PutString(PlayerName);
            message.PutInt((int) PlayerRank, 32);
        }

        public void FromNetmsg(Message message, Player sender)
        {
            PlayerId = message.TakeInt(16);
            Game.Message($"FromNetmsg MemberSquadInfo {PlayerId}");
            PlayerName = message.TakeString();
            // The integer is cast back to SquadPlayerRank without a range check.
            PlayerRank = (SquadPlayerRank) message.TakeInt(32);
        }
    }
}
