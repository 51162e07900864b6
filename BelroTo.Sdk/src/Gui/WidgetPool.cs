using System.Collections.Generic;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary>
    /// Reuses plain text and container widgets, so controls that are rebuilt often do not create a
    /// native widget each time. Widgets of other types handed to Free are simply let go.
    /// </summary>
    public static class WidgetPool
    {
        private static readonly Stack<TextWidget> _textWidgets = new Stack<TextWidget>();
        private static readonly Stack<ContainerWidget> _containerWidgets = new Stack<ContainerWidget>();

        public static TextWidget AllocateTextWidget()
        {
            return _textWidgets.Count > 0 ? _textWidgets.Pop() : new TextWidget();
        }

        public static ContainerWidget AllocateContainerWidget()
        {
            return _containerWidgets.Count > 0 ? _containerWidgets.Pop() : new ContainerWidget();
        }

        /// <summary>
        /// Takes back a widget that has already been removed from its container. Its parts, and a
        /// container's child widgets, are cleared before it is reused.
        /// </summary>
        public static void Free(Widget widget)
        {
            if (widget == null || widget.IsDisposed)
                return;

            if (widget.GetType() == typeof(TextWidget))
            {
                widget.ClearParts();
                _textWidgets.Push((TextWidget)widget);
            }
            else if (widget.GetType() == typeof(ContainerWidget))
            {
                var container = (ContainerWidget)widget;
                container.ClearParts();
                for (int i = container.WidgetCount - 1; i >= 0; i--)
                    container.RemoveWidget(container.GetWidget(i));
                _containerWidgets.Push(container);
            }
        }
    }
}
