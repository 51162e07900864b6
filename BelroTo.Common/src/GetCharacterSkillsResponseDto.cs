/*
 * Response pairing a character id with skill points keyed by string name.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class GetCharacterSkillsResponseDto
    {
        public long CharacterId { get; set; }
        public virtual IDictionary<string, int> Points { get; set; }
    }
}
