/*
 * Carries an integer value for one quest objective and identifies the character both by character
 * id and by Steam id.
 */
using BelroTo.Common.Common;

namespace BelroTo.Common
{
    public class ObjectiveIncrementDto
    {
        public long CharacterId { get; set; }
        public long SteamId { get; set; }
        public QuestObjective QuestObjective { get; set; }
        public int Value { get; set; }
    }
}
