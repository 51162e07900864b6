/*
 * Client spectator camera that holds the free camera on one spawn transform and moves to the next
 * one each time E is clicked.
 */
using BelroTo.Sdk.Internals;
using System.Collections.Generic;

namespace BelroTo.Mod
{
	/// <summary>
	/// Handles specate camera
	/// </summary>
    public class LobbyMinigameClientController
	{
		protected List<Transform> SpectatorsSpawns = new List<Transform>();
		private int currentSpectatorPosition;

		public void UpdateSpecCam()
		{
			// The list must hold at least one transform before this runs.
			BelroTo.Game.LogicCamera.FreeCamOverride = SpectatorsSpawns[this.currentSpectatorPosition];
			if (InputHandler.KeyClicked(KeyCode.E))
			{
				// Wraps around: with 3 spawns, index 2 becomes 3 % 3 = 0.
				this.currentSpectatorPosition = ++this.currentSpectatorPosition % this.SpectatorsSpawns.Count;
			}
		}
	}
}
