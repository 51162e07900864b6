/*
 * Holds a title's id, its CharacterTitleType, and its text.
 */
using System;

namespace BelroTo.Common.Battlegrounds.Dto
{
	public class TitleDto
	{
		public Int32 Id { get; set; }
        public CharacterTitleType Type { get; set; }
		public String Text { get; set; }
	}
}
