/*
 * Lists every XP reward reason, numbered 0 to 22, with Default last.
 */
namespace BelroTo.Mod.Battlegrounds.Logic.Battlegrounds
{
    public enum XpRewards
    {
        /// <summary>
        /// Values are set explicitly; any code that casts these to or from int depends on them
        /// staying fixed.
        /// </summary>
        Kill = 0,
        SoloKill = 1,
        Assist = 2,
        Vicinity = 3,
        ShieldBreaker = 4,
        Headshot = 5,
        Disruption = 6,
        FlagActivated = 7,
        FlagCaptured = 8,
        FirstStageWon = 9,
        RoundWon = 10,
        RoundPlayed = 11,
        BattleWon = 12,
        BattlePlayed = 13,
        DailyWin = 14,
        DuelParticipation = 15,
        VoluntaryTeamSwap = 16,
        BotWavesRound = 17,
        BotWavesMVP = 18,
        Chest = 19,
        CompleteTutorial = 20,
        Sharpshooter = 21,
        Default = 22
    }
}
