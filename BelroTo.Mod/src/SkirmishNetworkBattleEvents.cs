/*
 * Client-side handlers for three skirmish network messages: a round status change, a team's round
 * win and a flag spawn. Each handler is a nested AbstractNetmsgAction exposed through a static
 * field. These fields are filled only when an instance of this class is constructed, so server
 * code that sends through them, such as SkirmishRound.TeamWin and SpawnFlag, needs that
 * construction to happen first or it finds them null. Each handler writes what it receives into
 * the shared BelroTo.Skirmish state.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    class SkirmishNetworkBattleEvents
    {
        public static AbstractNetmsgAction TeamWin;
        public static AbstractNetmsgAction StatusChanged;
        public static AbstractNetmsgAction FlagSpawned;

        /// <summary>
        /// Assigns the static actions; constructing another instance replaces them with new action
        /// objects.
        /// </summary>
        public SkirmishNetworkBattleEvents()
        {
            TeamWin = new TeamWinNetworkAction();
            StatusChanged = new RoundStatusChanged();
            FlagSpawned = new FlagSpawnedNetworkAction();
        }

        private class RoundStatusChanged : AbstractNetmsgAction
        {
            private EnumNetworkElement<SkirmishRoundStatus> _status;

            public RoundStatusChanged()
            {
                _status = new EnumNetworkElement<SkirmishRoundStatus>(this);
            }

            public override string Name => "RoundStatusChanged";

            /// <summary>
            /// Copies the server's new status into local state, then runs the client effects for
            /// the stage entered; any other status only updates the stored value.
            /// </summary>
            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.InitializedClient)
                    throw new Exception("Client-only method");

                Sdk.Internals.Game.Message("Received status changed: " + _status.Value);
                BelroTo.Skirmish.Status = _status.Value;

                if (_status.Value == SkirmishRoundStatus.Preparing)
                {
                    // Entering Preparing begins a new round: play the stage sound, clear corpses
                    // and detach model instance 0 from the old flag, then clear Flag so the next
                    // FlagSpawned message starts with no flag.
                    SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_stage_one"].GetSound());
                    My.Gamemode.CorpsesManager.RemoveAllCorpses();
                    if (BelroTo.Skirmish.Flag != null)
                    {
                        BelroTo.Skirmish.Flag.Prop.Entity.RemoveModelInstance(0);
                        BelroTo.Skirmish.Flag = null;
                    }
                }
                else if (_status.Value == SkirmishRoundStatus.Started)
                {
                    BelroTo.Skirmish.RoundStarted = World.Time;
                    // The deadline is 300 after the local World.Time at receipt, the same length
                    // that the server's SecsToEnd counts down from.
                    BelroTo.Skirmish.RoundEnd = World.Time + 300d;
                }
                else if (_status.Value == SkirmishRoundStatus.PostBattle)
                {
                    BelroTo.Skirmish.BattleEnded = Engine.Time;
                }
                else if (_status.Value == SkirmishRoundStatus.WaitingForRound)
                {
                    if (BelroTo.Skirmish.Flag != null)
                    {
                        // The flag stays assigned between rounds but is disabled, as the server
                        // does in TeamWin; it is cleared only when the next round enters
                        // Preparing.
                        BelroTo.Skirmish.Flag.Enabled = false;
                    }
                }
            }
        }

        private class TeamWinNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _teamId;

            public TeamWinNetworkAction()
            {
                // The team id is sent in 3 bits, so ids sent by SkirmishRound.TeamWin must fit
                // that width; a draw sends 0.
                _teamId = new IntNetworkElementBits(this, 3);
            }

            public override string Name => "TeamWin";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.InitializedClient)
                    throw new Exception("Client-only method");

                // When no team matches the id, no win is counted and LastWinner becomes null.
                // WinCount is raised through its setter, which on a client also passes the new
                // count to BelroTo.Skirmish.Client.
                var team = BelroTo.Skirmish.GetTeam(_teamId.Value);
                if (team != null)
                {
                    team.WinCount += 1;
                }

                BelroTo.Skirmish.LastWinner = team;
            }
        }

        private class FlagSpawnedNetworkAction : AbstractNetmsgAction
        {
            private IntNetworkElementBits _flagId;

            public FlagSpawnedNetworkAction()
            {
                // The capturable point id is sent in 6 bits, so server point ids must fit that
                // width.
                _flagId = new IntNetworkElementBits(this, 6);
            }

            public override string Name => "SkirmishFlagSpawned";

            public override void OnMessageReceived(Player sender, NetmsgConnection connection)
            {
                if (connection != NetmsgConnection.InitializedClient)
                {
                    throw new Exception();
                }

                // Resolves the server-sent id against this client's own capturable points manager.
                var capturablePoint = (ActivatableCapturablePoint)BelroTo.Game.NewCapturablePointsManager.Points
                    .Where(point => point.Id == _flagId.Value)
                    .FirstOrDefault();

                // With an unknown id, Flag keeps its old value and only a message is logged.
                if (capturablePoint == null)
                {
                    Sdk.Internals.Game.Message("Trying to spawn flag of ID " + _flagId.Value + " but it doesn't exists? Map: " + SuperKludge.MapName);
                    return;
                }

                BelroTo.Skirmish.Flag = capturablePoint;

                // Attaches the flag model and flushes the entity with an animation change so that
                // it shows. It is then tinted with the activating team's color, if one is set.
                var modelDef = Assets.Get<Model>("/mod/props/flags/flags_hanged/flag_big_3");
                capturablePoint.Prop.Entity.AddModelInstance(modelDef, Transform.Identity);
                capturablePoint.Prop.Entity.EndUpdate(EntityUpdateFlags.AnimationChange);

                if (capturablePoint.ActivatedTeam != null)
                {
                    capturablePoint.Prop.Entity.SetColor(capturablePoint.ActivatedTeam.Color.Value, -1);
                }

                GeneralClientMessages.AddMessage("Capture the flag!", GuiColor.White);
            }
        }
    }
}
