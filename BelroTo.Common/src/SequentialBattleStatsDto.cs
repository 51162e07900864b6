namespace BelroTo.Common
{
    /// <summary>
    ///     Represents battle stats as they are meant to be sent to the server when tracking win streaks and activating flag runs.
    /// </summary>
    public class SequentialBattleStatsDto : AbstractBattleStatsDto
    {
        /// <summary>
        ///     Changes the amount of tracked activating flag runs.
        /// </summary>
        public int ActivatingFlag { get; set; }

        /// <summary>
        ///     Empties the values.
        /// </summary>
        public override void Clear()
        {
            // The base call also clears the forced join flag, not just the shared counts.
            base.Clear();
            ActivatingFlag = 0;
        }

        /// <summary>
        ///     Checks whether the battle stats have been assigned some non-zero values.
        /// </summary>
        /// <returns>True when all stats have zero values.</returns>
        public override bool IsEmpty() => base.IsEmpty() && ActivatingFlag == 0;

        /// <summary>
        /// Returns a separate instance, so the original can be cleared while the copy is still
        /// waiting to be sent.
        /// </summary>
        public override AbstractBattleStatsDto Copy()
        {
            var copy = new SequentialBattleStatsDto();
            CopyTo(copy);
            // CopyTo only knows the base fields, so ActivatingFlag has to be set here.
            copy.ActivatingFlag = ActivatingFlag;
            return copy;
        }
    }
}
