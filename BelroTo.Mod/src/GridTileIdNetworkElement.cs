/*
 * Sends a grid tile identifier as a grid id in 3 bits, a tile id in 16 bits and a local id in 8
 * bits, read back in that order into a new GridTileIdDto.
 */
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Grid;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    internal class GridTileIdNetworkElement : AbstractNetworkElement<GridTileIdDto>
    {
        public GridTileIdNetworkElement(AbstractNetmsgAction action)
            : base(action)
        {
        }
        
        public override void MessagePut(Message message, GridTileIdDto value)
        {
            message.PutInt(value.GridId, 3);
            message.PutInt(value.TileId, 16);
            message.PutInt(value.LocalId, 8);
        }

        public override void MessageGet(Message message, Player sender)
        {
            // Fields are read in sequence, so the constructor arguments must follow the same order
            // as the writes in MessagePut.
            Value = new GridTileIdDto(
                    message.TakeInt(3),
                    message.TakeInt(16),
                    message.TakeInt(8));
        }
    }
}
