/*
 * Carries a faction's id, name and rank over the network. NetmsgPut writes them as a long, a
 * string and an int. FromNetmsg reads them back in that same order, and both sides echo every
 * value as a game message.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
using BelroTo.Sdk.Internals.Network;
using Game = BelroTo.Sdk.Internals.Game;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic
{
    public class EpicFactionInfo : INetmsgTransmissionType
    {
        public long Id { get; set; }
        public string FactionName { get; set; }
        public FactionRank Rank { get; set; }

        public void NetmsgPut(Message message)
        {
            Game.Message("NetmsgPut "+Id);
            Game.Message("NetmsgPut "+FactionName);
            Game.Message("NetmsgPut "+Rank);
            message.PutLong(Id); 
            message.PutString(FactionName);
            // Rank travels as its underlying int and FromNetmsg casts it back, so both ends need
            // matching FactionRank values.
            message.PutInt((int) Rank);
        }

        public void FromNetmsg(Message message, Player sender)
        {
            Id = message.TakeLong();
            FactionName = message.TakeString();
            Rank = (FactionRank) message.TakeInt();
            Game.Message("FromNetmsg "+Id);
            Game.Message("FromNetmsg "+FactionName);
            Game.Message("FromNetmsg "+Rank);
        }
    }
}
