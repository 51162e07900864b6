/*
 * Sparring menu screen that only sets its title, leaving the inherited content panel empty.
 */
using BelroTo.Mod.Gui1;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using System.Collections.Concurrent;

namespace BelroTo.Mod.GameModes.Tutorial
{
    internal class SparringScreen : ScreenBase
    {
        protected override void Init()
        {
            Title = "Sparring session";
        }
    }
}
