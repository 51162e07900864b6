/*
 * Builds one horizontal row of fixed-width cells, each a Label that hosts one control, so callers
 * can place controls side by side with fractional widths. GetLineElements makes one cell per size
 * entry, places the controls into the cells in order and docks the row to the top.
 */
using System.Linq;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    class TheEpicGuiLine : FlowLayoutPanel
    {
        private Label[] _elements;

        public TheEpicGuiLine(DimensionTransform transform)
        {
            FlowDirection = FlowDirection.LeftToRight;
            WidthTransform = transform;
        }

        public static TheEpicGuiLine GetLineElement(Control element)
        {
            return GetLineElements(new[] { 1f }, new[] { element });
        }
        public static TheEpicGuiLine GetLine2Elements(float size1,float size2,params Control[] elements)
        {
            return GetLineElements(new[] {size1,size2}, elements);
        }
        public static TheEpicGuiLine GetLineElements(float[] size,params Control[] elements)
        {
            // Equal fractions, such as the single 1 from GetLineElement, use
            // DimensionTransform.All, and mixed fractions use VerticalOnly. An empty size array
            // makes First throw.
            var result = new TheEpicGuiLine(size.All(x => x == size.First())?DimensionTransform.All:DimensionTransform.VerticalOnly)
            {
                Size = new global::BelroTo.Sdk.Gui.Size(0.1f, TheEpicGui.ElementsSize.Height),
                _elements = new Label[size.Length]
            };

            for (int i = 0; i < size.Length; i++)
                result._elements[i] = CreateLabel(size[i]);
            result.FillElements(elements);
            foreach (var e in result._elements)
                result.Children.Add(e);
            result.Margin = new Padding(2, 2, 2, 2);
            result.Padding=new Padding();

            result.Dock = DockStyle.Top;

            return result;
        }

        private void FillElements(Control[] elements)
        {
            // Controls beyond the number of cells are ignored, and null entries leave their cell
            // empty.
            for (int i = 0; i < elements.Length; i++)
                if (_elements.Length > i && elements[i] != null)
                    _elements[i].Children.Add(elements[i]);

        }

        public static Label CreateLabel(float width)
        {
            // Cell width is the fraction of ElementsSize.Width minus twice the padding width; with
            // a width of 400 and a padding of 10, a fraction of 0.5 gives 180.
            return new Label
            {
                Size = new global::BelroTo.Sdk.Gui.Size((width * TheEpicGui.ElementsSize.Width) - TheEpicGui.ElementsPadding.Width * 2, TheEpicGui.ElementsSize.Height),
                Margin = new Padding(0, 0, TheEpicGui.ElementsPadding.Width, 0),
                Padding = new Padding(TheEpicGui.ElementsPadding.Width / 2, TheEpicGui.ElementsPadding.Width / 2, TheEpicGui.ElementsPadding.Width / 2, 0)
            };
        }
    }
}
