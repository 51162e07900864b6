/*
 * Carries the id, name and auth token returned when an account authenticates.
 */
using Newtonsoft.Json;

namespace BelroTo.Common
{
	public class AccountAuthenticateResponseDto
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string AuthToken { get; set; }
	}
}
