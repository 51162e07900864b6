/*
 * Keeps the client's copy of a battle's preparation countdown and each team's capture progress.
 * Reset sets the totals and stops both timers. SetPreparationTimer starts the countdown.
 * SetTeamTimers loads held times and starts the capture clock, and FreezeTeamTimers stops it.
 * Update is registered in the constructor and advances whichever timer is running; the phase flags
 * and HoldingTeam read the result.
 */
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;

namespace BelroTo.Mod.GameModes.SequentialBattle.Client
{
    class ClientTimers
    {
        public float PrepTime { get; private set; }
        public float PrepTimeLeft { get; private set; }
        public float Team1CaptureTime { get; private set; }
        public float Team2CaptureTime { get; private set; }
        public float Team1HeldTime { get; private set; }
        public float Team2HeldTime { get; private set; }
        /// <summary>
        /// Both phase flags are false until Reset has run once. The capture phase depends on Update
        /// clamping PrepTimeLeft to exactly 0.
        /// </summary>
        public bool IsInPrepPhase => _initialized && PrepTimeLeft > 0;
        public bool IsInCapturePhase => _initialized && PrepTimeLeft == 0;

        public int HoldingTeam 
        {
            get 
            { 
                // -1 means no team holds the point: either preparation is still running or neither
                // team has any held time yet. Otherwise the holder is the team last given to
                // SetTeamTimers.
                if (PrepTimeLeft > 0 || (Team1HeldTime == 0 && Team2HeldTime == 0))
                    return -1;
                else
                    return _team1IsHolding ? 1 : 2;
            } 
        }

        public float TeamHeldTime(int teamId)
        {
            if (teamId == 1)
                return Team1HeldTime;
            else if (teamId == 2)
                return Team2HeldTime;
            else
                throw new ArgumentException("Can only be 1 or 2.", nameof(teamId));
        }

        private bool _initialized;

        public ClientTimers()
        {
            BattleEvent.BattleFrameStarted(Update);
        }

        private bool _captureTimerActive;
        private bool _prepTimerActive;

        private bool _team1IsHolding;

        /// <summary>
        /// Scales capture progress only, not the countdown. Example: with a divider of 2, an Update
        /// of 0.5 adds 0.25 to the holder's time. With a divider of 0 the float division gives
        /// infinity, so Math.Min jumps straight to the capture time.
        /// </summary>
        private int _timeDivider = 1;

        public void SetTimeDivider(int v) => _timeDivider = v;
        
        private void Update(float time)
        {
            if (_captureTimerActive)
            {
                // Only the holding team's time grows, and it stops at that team's capture time.
                if (_team1IsHolding && Team1HeldTime < Team1CaptureTime)
                    Team1HeldTime = Math.Min(Team1CaptureTime, Team1HeldTime + time / _timeDivider);
                else if (!_team1IsHolding && Team2HeldTime < Team2CaptureTime)
                    Team2HeldTime = Math.Min(Team2CaptureTime, Team2HeldTime + time / _timeDivider);
            }
            if (_prepTimerActive && PrepTimeLeft > 0)
            {
                PrepTimeLeft -= time;
                // Clamping to 0 lets IsInCapturePhase, which compares with exactly 0, turn true
                // once the countdown overshoots.
                if (PrepTimeLeft < 0)
                    PrepTimeLeft = 0;
            }
        }

        public void SetPreparationTimer(int time)
        {
            PrepTimeLeft = time;

            _prepTimerActive = true;
        }

        public void SetTeamTimers(int team1Time, int team2Time, bool team1Leading)
        {
            DebugMessage.List(team1Time, team2Time, team1Leading);

            Team1HeldTime = team1Time;
            Team2HeldTime = team2Time;

            _team1IsHolding = team1Leading;

            _captureTimerActive = true;
        }

        public void FreezeTeamTimers()
        {
            _captureTimerActive = false;
        }

        public void Reset(int prepTime, int team1, int team2)
        {
            DebugMessage.List(prepTime, team1, team2);

            _initialized = true;

            _captureTimerActive = false;
            _prepTimerActive = false;

            // Both timers stay stopped until SetPreparationTimer runs, and that method changes
            // PrepTimeLeft but not PrepTime. A prepTime of 0 puts the timers straight into the
            // capture phase.
            PrepTime = PrepTimeLeft = prepTime;

            Team1HeldTime = 0;
            Team2HeldTime = 0;

            Team1CaptureTime = team1;
            Team2CaptureTime = team2;
        }
    }
}
