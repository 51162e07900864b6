using System;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod
{
    /// <summary>
    /// Signs the player up for the next scheduled battle while the current one runs. The master
    /// server is asked once a minute until it names an event; the message it returns is handed to
    /// the callback, and the event is joined when the player leaves this server
    /// (Gamemode.JoinEventOnExit).
    /// </summary>
    class AutoSignUp
    {
        private const double RequestInterval = 60;

        private readonly Action<string> _onSignedUp;
        private double _lastRequest = -RequestInterval;
        private bool _requestPending;

        public long NextEventSignedUpFor { get; private set; } = -1;

        public ServerType NextEventSignedUpForServerType { get; private set; }

        public AutoSignUp(Action<string> onSignedUp)
        {
            _onSignedUp = onSignedUp;
            BattleEvent.BattleFrameStarted(Update, true);
        }

        public void Stop()
        {
            BattleEvent.BattleFrameStarted(Update, false);
        }

        private void Update(float time)
        {
            if (NextEventSignedUpFor != -1 || _requestPending || Engine.Time - _lastRequest < RequestInterval)
                return;

            _lastRequest = Engine.Time;
            _requestPending = true;
            My.MasterServer.Get("api/Battlegrounds/BattleScheduler/AutoSignUp", typeof(AutoSignUpResultDto), task =>
            {
                _requestPending = false;
                if (!task.Response.IsSuccessStatusCode)
                    return;

                var result = (AutoSignUpResultDto)task.Data;
                if (result == null || result.EventID == -1)
                    return;

                NextEventSignedUpFor = result.EventID;
                NextEventSignedUpForServerType = result.EventServerType;
                if (result.Result != null)
                    _onSignedUp?.Invoke(StringLookup.GetString(result.Result));
            });
        }
    }
}
