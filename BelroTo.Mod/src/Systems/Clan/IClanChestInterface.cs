/*
 * Reads chest and player currency, clan name, upkeep and id; UpdateLocalValues sets both amounts.
 */
using Steamworks;

namespace BelroTo.Mod.Systems.Clan
{
    public interface IClanChestInterface
    {
        int GetChestCurrency();
        int GetPlayerCurrency();
        void UpdateLocalValues(int chestAmount, int playerAmount);
        string GetClanName();
        int GetUpkeep();
        int GetClanID();
    }
}
