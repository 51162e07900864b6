/*
 * Internal character record for sequential battles: items held and items used in two lists, gold,
 * stats and a 3D position.
 */
using System.Collections.Generic;
using BelroTo.Common.Master.Dto.SequentialBattle;

namespace BelroTo.Common.Master.Dto
{
    internal class SequentialBattleCharacterDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public IList<SequentialBattleItemDto> ContainedItems { get; set; }
        public IList<SequentialBattleItemDto> UsedItems { get; set; }
        /// <summary>
        /// Gold is the only virtual member of this class.
        /// </summary>
        public virtual int Gold { get; set; }
        public IbStatsDto IbStats { get; set; }
        public Vector3Dto Position { get; set; }
    }
}
