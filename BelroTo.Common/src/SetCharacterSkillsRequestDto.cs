/*
 * Request carrying skill points keyed by string name.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class SetCharacterSkillsRequestDto
    {
        public virtual IDictionary<string, int> Points { get; set; }
    }
}
