namespace BelroTo.Common.Master.Dto.SequentialBattle
{
    /// <summary>
    /// One sequence within a sequential battle.
    /// </summary>
    class SequentialBattleItemDto
    {
        public virtual long Id { get; set; }
        public virtual int LocalId { get; set; }// The Number of the sequence in the the current battle (Sequence 1, Sequence 2, ...)
        /// <summary>
        /// Kind of sequence; the meaning of each value lies outside this type.
        /// </summary>
        public int TypeId { get; set; }
    }
}
