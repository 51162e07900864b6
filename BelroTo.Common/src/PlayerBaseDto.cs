/*
 * Minimal player record: id, name and faction info.
 */
namespace BelroTo.Common
{
    public class PlayerBaseDto
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public FactionInfoDto FactionInfo { get; set; }
    }
}
