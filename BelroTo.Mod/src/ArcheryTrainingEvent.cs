/*
 * Runs one player's ten-shot archery challenge. The constructor calls ResetProjectiles on the
 * participant's agent, marks them Busy, picks a target, shows the objective and focus on their
 * client, and passes Update to BattleEvent.BattleFrameStarted with true. The archery area
 * controller reports each shot through OnTargetHit or OnTargetMissed, and a hit moves focus to a
 * new target. The event ends at ten shots with an XP award, or earlier when Update finds the
 * participant gone, dead, invalid or out of the area. Ending clears the client UI, restores
 * Duelist, removes the event from ActiveEvents and passes Update again with false.
 */
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
	public class ArcheryTrainingEvent
	{
		public Player Participant;
		public Prop CurrentTarget;

		private const int BASE_XP = 5;
		private const int XP_PER_SHOT = 2;
		private const int MAX_SHOTS = 10;
		public int ShotsFired;
		public int ShotsHit;

		public ArcheryTrainingEvent(Player participant, Entity proc)
		{
			Participant = participant;
			BelroTo.Lobby.LobbyServerController.ResetProjectiles(Participant.Agent);
			
			Participant.Get<LobbyPlayerData>().SetHostility(LobbyHostility.Busy);
			// The entity whose hit started the event is excluded, unless it is the only target.
			CurrentTarget = BelroTo.Lobby.ArcheryAreaController.GetRandomTarget(proc);
			
			ObjectivesNetworkMessages.ShowObjective.SendToClient(Participant, LobbyObjective.ArcheryTraining, MAX_SHOTS, 0);
			ObjectivesNetworkMessages.FocusObject.SendToClient(Participant, CurrentTarget.Id);
			
			ShotsHit = 0;
			ShotsFired = 0;
			
			BattleEvent.BattleFrameStarted(Update, true);
		}

		private void FocusNextTarget()
		{
			CurrentTarget = BelroTo.Lobby.ArcheryAreaController.GetRandomTarget(CurrentTarget.Entity);
			ObjectivesNetworkMessages.FocusObject.SendToClient(Participant, CurrentTarget.Id);
		}

		public void OnTargetHit()
		{
			ShotsHit++;
			ShotsFired++;
			// Focus moves before the shot count is checked, so on the tenth shot EndEvent
			// defocuses the newly picked target.
			FocusNextTarget();
			UpdateEventStatus();
		}
		
		public void OnTargetMissed()
		{
			ShotsFired++;
			UpdateEventStatus();
		}

		private void Update(float time) 
		{
			// Checked every frame; EndEvent runs as soon as any one condition holds.
			if (Participant.Id == -1 || Participant.Agent == null || Participant.Agent.IsDead || !Participant.Agent.Valid || !BelroTo.Lobby.ArcheryAreaController.IsInRange(Participant.Agent.Position.Translation))
			{
				EndEvent();
			}
		}

		private void UpdateEventStatus()
		{
			if (ShotsFired >= MAX_SHOTS)
			{
				// XP is 5 plus 2 per hit, so 7 hits out of 10 shots earn 5 + 14 = 19.
				Participant.Get<BattlegroundsPlayerData>().EarnXp(BASE_XP + (XP_PER_SHOT * ShotsHit), XpRewards.Sharpshooter);
				EndEvent();
				return;
			}

			ObjectivesNetworkMessages.UpdateObjective.SendToClient(Participant, LobbyObjective.ArcheryTraining, MAX_SHOTS, ShotsHit);
		}

		private void EndEvent()
		{
			ObjectivesNetworkMessages.HideObjective.SendToClient(Participant, LobbyObjective.ArcheryTraining, MAX_SHOTS, ShotsHit);
			ObjectivesNetworkMessages.DefocusObject.SendToClient(Participant, CurrentTarget.Id);
			
			Participant.Get<LobbyPlayerData>().SetHostility(LobbyHostility.Duelist);
			BelroTo.Lobby.ArcheryAreaController.ActiveEvents.Remove(this);
			
			BattleEvent.BattleFrameStarted(Update, false);
		}
	}
}
