/*
 * Describes an Epic action by its name and ActionType; it fills an EpicActionContents panel's
 * requirements and output layouts and returns each one.
 */
using BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Client.GUI.Elements;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Epic.Types.Actions
{
    internal interface IEpicAction
    {
        string ActionName();

        ActionType ActionType();

        GuiAbstractBoxLayout PopulateRequirementsLayout(EpicActionContents panel);

        GuiAbstractBoxLayout PopulateOutputLayout(EpicActionContents panel);
    }
}
