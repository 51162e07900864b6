/*
 * Empty base type whose opt-in attribute makes Json.NET write only members marked with
 * JsonProperty.
 */
using Newtonsoft.Json;

namespace BelroTo.Common
{
	[JsonObject(MemberSerialization.OptIn)]
	public class AbstractGenericDto
	{
	}
}
