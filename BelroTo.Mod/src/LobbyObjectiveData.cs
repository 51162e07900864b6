/*
 * Holds the display texts for lobby objectives; ArcheryTraining has a title, a description and a
 * short prompt. The "10 shots" in its description is a literal, separate from
 * ArcheryTrainingEvent.MAX_SHOTS.
 */
using System;
using System.Collections.Generic;

namespace BelroTo.Mod
{
	public class LobbyObjectiveData
	{
		public static List<Tuple<LobbyObjective, string, string, string>> objectives = new List<Tuple<LobbyObjective, string, string, string>>()
		{
			new Tuple<LobbyObjective, string, string, string>(LobbyObjective.ArcheryTraining, "Sharpshooter Challenge", 
				$"You have 10 shots to shoot as many targets as you can!", "Shoot The Targets")
		};
	}
}
