/*
 * Per-bot state: world time of the bot's last target search.
 */
namespace BelroTo.Mod
{
    class ArenaBlackboard
    {
        public double LastTargetChecking { get; set; }
    }
}
