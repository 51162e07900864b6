/*
 * Declares a settable, readable text property that a GUI control exposes as its tooltip content.
 */
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using Material = BelroTo.Sdk.Internals.Material;
using Mesh = BelroTo.Sdk.Internals.Mesh;

namespace BelroTo.EpicClient.TheEpic.GUI.Elements
{
    internal interface IEpicTooltipControl
    {
        string TooltipContent { set; get; }
    }
}
