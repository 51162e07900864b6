/*
 * Response giving the player record and one server string per character id.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
    public class PlayEpicResponse
    {
        public PlayerDto Player { get; set; }
        public Dictionary<long, string> ServersByCharacters { get; set; }
    }
}
