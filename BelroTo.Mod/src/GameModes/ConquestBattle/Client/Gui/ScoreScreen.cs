/*
 * Score tab of the conquest menu: it sets only the title and description and adds nothing to the
 * content panel.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.ConquestBattle.Client.Gui
{
  internal class ScoreScreen : ScreenBase
  {

    protected override void Init()
    {
      base.Init();
      Title = "Score";
      Description = "Overview of the current score, briefing, etc..";
    }

  }
}
