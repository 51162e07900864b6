/*
 * A type tag paired with a payload, written under the short JSON names "tp" and "do".
 */
using Newtonsoft.Json;
using System;

namespace BelroTo.Common
{
	[JsonObject(MemberSerialization.OptIn)]
	public class AbstractGenericDtoContainer<TType, TDto>
	{
		[JsonProperty(PropertyName = "tp")]
		public TType Type { get; set; }
		[JsonProperty(PropertyName = "do")]
		public TDto Dto { get; set; }
	}
}
