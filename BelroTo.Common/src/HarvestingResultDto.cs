/*
 * Harvest result: the prop id and version, the character id, and the resources to add.
 */
using System.Collections.Generic;

namespace BelroTo.Common
{
	public class HarvestingResultDto
	{
		public long Prop { get; set; }
		public int PropVersion { get; set; }
		public long CharacterId { get; set; }
		public List<EpicResourceDto> ResourcesToAdd { get; set; }
    }

}
