/*
 * Defines a GUI element in a parent and owner tree, with size, position and alignment, that can
 * hide, render, refresh and invalidate itself.
 */
namespace BelroTo.Mod
{
    internal interface ILayoutable
    {
        void Invalidate(bool requiresRedraw, bool invalidateParent);

        ILayoutable Parent { get; set; }
        AbstractGuiRenderer Owner { get; set; }

        GuiSize Size { get; }
        GuiPoint Position { get; set; }

        GuiHorizontalAlignment HorizontalAlignment { get; set; }
        GuiVerticalAlignment VerticalAlignment { get; set; }

        bool Visible { get; }
        void Hide();

        void Render();

        void Refresh();
    }
}
