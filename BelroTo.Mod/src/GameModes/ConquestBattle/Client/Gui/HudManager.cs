/*
 * Builds the conquest battle HUD once from the shared battle state: a score strip docked at the
 * top and a status control centred near the bottom. UpdateData must run after construction, since
 * it pushes current reinforcement points and the battle end value into those two controls.
 */
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;

namespace BelroTo.Mod.GameModes.ConquestBattle.Client.Gui
{
  class HudManager
  {
    private static ConquestBattleState State => global::BelroTo.Mod.BelroTo.ConquestBattle.State;

    private ConquestBattleClient _client;
    private GuiManager _gui;
    private HudScore _score;
    private HudStatus _status;

    public HudManager(ConquestBattleClient client)
    {
      _client = client;
      _gui = client.Gui;
      Init();
    }

    public void UpdateData()
    {
      // Only the dictionary values are passed, so the score control receives them in the
      // dictionary's enumeration order, not keyed by team.
      _score.UpdateData(_client.ReinforcementPoints.Values.ToList());
      _status.UpdateData(State.BattleEnds);
    }

    private void Init()
    {
      _score = new HudScore(State.ConquestTeams);
      _score.Dock = DockStyle.Top;
      
      _status = new HudStatus();
      // The vertical position is the UI height minus 40; for example, a 1080-high UI gives 1040,
      // with the control centred horizontally.
      _status.Position = _gui.CenterHorizontal(_status, Sdk.Internals.UI.Size.Y - 40);
      _status.Anchor = AnchorStyle.Bottom;

      _gui.Add(_score, _status);
    }
  }
}
