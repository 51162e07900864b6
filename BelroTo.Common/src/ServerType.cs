/*
 * Lists server modes. Uninit, also named None, is 0; First is Duel at 1; and Max, aliased Count,
 * is 17, one past TEAMDEATHMATCHBOTS. The remaining aliases reuse the values of Waves and
 * Conquest.
 */
namespace BelroTo.Common {
    public enum ServerType {
        Uninit,
        Duel,
        SequentialBattle,
        TwoVsTwo,
        Skirmish,
        EpicBattle,
        Waves,
        Arena,
        Lobby,
        Raid,
        BattlegroundsDmArena,
        Conquest,
        Matchmaking,
        War,
        CHRONOS,
        TEAMDEATHMATCH,
        TEAMDEATHMATCHBOTS,
        Max,
        Count = Max,
        First = Duel,
        HYG = Waves,
        None = Uninit,
        CONQUEST = Conquest,
        BattlegroundsConquest = Conquest,
        HOLDYOURGROUND = Waves,
    }
}
