namespace BelroTo.Common
{
    /// <summary>
    ///     Represents battle stats as they are meant to be sent to the server.
    /// </summary>
    public abstract class AbstractBattleStatsDto
    {
        /// <summary>
        /// Set only through ForceSendJoin and CopyTo; while true, IsEmpty reports false even if
        /// every count is zero.
        /// </summary>
        private bool _sendJoin;

        /// <summary>
        ///     Changes the amount of tracked kills.
        /// </summary>
        public int Kills { get; set; }

        /// <summary>
        ///     Changes the amount of tracked deaths.
        /// </summary>
        public int Deaths { get; set; }

        /// <summary>
        ///     Changes the amount of tracked assists.
        /// </summary>
        public int Assists { get; set; }

        /// <summary>
        ///     Changes the amount of tracked wins.
        /// </summary>
        public int Wins { get; set; }

        /// <summary>
        ///     Changes the amount of tracked losses.
        /// </summary>
        public int Loses { get; set; }

        /// <summary>
        ///     Empties the values.
        /// </summary>
        public virtual void Clear()
        {
            // Zero counts with no pending join make IsEmpty true, so nothing is reported until new
            // activity or ForceSendJoin.
            Kills = Deaths = Assists = Wins = Loses = 0;
            // A forced join is one-shot per batch: clearing after a send stops it being repeated.
            _sendJoin = false;
        }

        // Permits forced sending of a join event to the websocket, regardless of whether the stats are populated or not
        public virtual void ForceSendJoin(bool send = true) => _sendJoin = send;

        /// <summary>
        ///     Checks whether the battle stats have been assigned some non-zero values.
        /// </summary>
        /// <returns>True when all stats have zero values.</returns>
        public virtual bool IsEmpty() => !_sendJoin && Kills == 0 && Deaths == 0 && Assists == 0 && Wins == 0 && Loses == 0;

        /// <summary>
        /// Copies the base counts and the join flag; subclasses call this and then copy their own
        /// fields.
        /// </summary>
        protected void CopyTo(AbstractBattleStatsDto copy)
        {
            copy.Kills = Kills;
            copy.Deaths = Deaths;
            copy.Assists = Assists;
            copy.Wins = Wins;
            copy.Loses = Loses;
            // Without carrying the flag, a copy holding only a forced join would look empty and be
            // skipped.
            copy.ForceSendJoin(_sendJoin);
        }

        /// <summary>
        /// Each subclass must return its own type so that its extra fields survive the copy.
        /// </summary>
        public abstract AbstractBattleStatsDto Copy();
    }
}
