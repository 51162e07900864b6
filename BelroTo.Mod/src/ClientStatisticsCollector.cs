using System;
using System.Collections.Generic;
using BelroTo.Common.Common;
using BelroTo.Common.Master.Dto.Statistics;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

namespace BelroTo.Mod
{
    /// <summary>
    /// Collects the client's session statistics (ClientSessionStatsDto): time spent per screen,
    /// XP and CP gained, vote proposals, frame rate and ping.
    /// </summary>
    internal class ClientStatisticsCollector
    {
        public ClientSessionStatsDto Stats { get; }

        private DateTime _spanStart;

        public ClientStatisticsCollector()
        {
            Stats = new ClientSessionStatsDto
            {
                SteamId = SuperKludge.ProcessSteamId(Engine.SteamId),
                StartTime = DateTime.UtcNow,
                VoteProposals = new List<VotingStatisticsDto>()
            };
            _spanStart = DateTime.UtcNow;
        }

        /// <summary>
        /// Closes the span started by the previous call: its seconds are added to the counter of
        /// the same name (e.g. "BarracksCharacter"); a name without a counter is not counted.
        /// </summary>
        public void TrackSpentTime(object sender, string name)
        {
            var now = DateTime.UtcNow;
            var field = typeof(ClientSessionStatsDto).GetField(name);
            if (field != null && field.FieldType == typeof(long))
                field.SetValue(Stats, (long) field.GetValue(Stats) + (long) (now - _spanStart).TotalSeconds);
            _spanStart = now;
        }

        public void TrackXPGained(object sender, Tuple<int, XpRewards> xp)
        {
            Stats.SessionGainedXp += xp.Item1;
        }

        public void TrackCPGained(object sender, Tuple<int, CpRewards> cp)
        {
            Stats.SessionGainedCp += cp.Item1;
        }

        public void TrackPlayerVoting(VotingReason reason, long targetSteamId)
        {
            Stats.VoteProposals.Add(new VotingStatisticsDto
            {
                Reason = reason,
                TargetSteamId = targetSteamId,
                PlayerSteamId = Stats.SteamId,
                Timestamp = DateTime.UtcNow
            });
        }

        public void UpdateFPSAndPing(object sender, double fps)
        {
            Stats.FPS = (int) fps;
            if (Network.IsClient && Network.MyPlayer != null)
                Stats.Ping = Network.MyPlayer.Ping;
        }
    }
}
