/*
 * Declares a faction controller type that holds no state and has only an empty parameterless
 * constructor.
 */
namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Controllers {
  using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Entities;
  using global::BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types;
    
  internal class EpicFactionController
  {
        public EpicFactionController()
        {
            
        }
  }
}
