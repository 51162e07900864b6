/*
 * Common statistics header carrying a game version string.
 */
namespace BelroTo.Common.Master.Dto.Statistics
{
    public class CommonInfoDto
    {
        public string GameVersion { get; set; }
    }
}
