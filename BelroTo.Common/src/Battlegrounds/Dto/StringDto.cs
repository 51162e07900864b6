/*
 * Pairs a StringID with a list of string parameters for it.
 */
using System.Collections.Generic;

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class StringDto
    {
        public StringID Id { get; set; }
        public List<string> Params { get; set; }
    }
}
