/*
 * Float progress value for one construction site prop, keyed by its grid tile id.
 */
namespace BelroTo.Common
{
    public class ConstructionSiteProgressUpdateDto
    {
        public GridTileIdDto PropId { get; set; }
        public float Progress { get; set; }
    }
}
