/*
 * Provides the targets through which GUI controls add and remove engine widgets. GuiPanelRenderer
 * forwards to one panel. GuiTopLevelRenderer forwards to the container stored in the manager
 * renderer's UserData when there is one, and otherwise to that renderer itself. The shared base
 * also exposes the manager's pressed button, mouse switch and hotkey registration, and ImageHelper
 * reads pixel sums from an image file.
 */
using BelroTo.Sdk.Internals;
using GuiManager = BelroTo.Mod.GuiControls.GuiManager;

namespace BelroTo.Mod
{
    internal class GuiPanelRenderer : AbstractGuiRenderer
    {
        private readonly AbstractGuiPanel _panel;

        public GuiPanelRenderer(GuiManager manager, AbstractGuiPanel panel)
            : base(manager)
        {
            _panel = panel;
        }

        public override void AddWidget(Widget widget)
        {
            _panel.AddWidget(widget);
        }

        public override void RemoveWidget(Widget widget)
        {
            _panel.RemoveWidget(widget);
        }
    }

    internal class GuiTopLevelRenderer : AbstractGuiRenderer
    {
        public GuiTopLevelRenderer(GuiManager manager)
            : base(manager)
        {
        }

        /// <summary>
        /// Widgets go into the renderer's UserData when it is a ContainerWidget, and otherwise
        /// straight into the renderer.
        /// </summary>
        public override void AddWidget(Widget widget)
        {
            ((Manager.Renderer.UserData as ContainerWidget) ?? Manager.Renderer).AddWidget(widget);
        }

        public override void RemoveWidget(Widget widget)
        {
            ((Manager.Renderer.UserData as ContainerWidget) ?? Manager.Renderer).RemoveWidget(widget);
        }
    }

    internal abstract class AbstractGuiRenderer
    {
        public GuiManager Manager;

        public abstract void AddWidget(Widget widget);
        public abstract void RemoveWidget(Widget widget);

        public AbstractGuiRenderer(GuiManager manager)
        {
            Manager = manager;
        }

        /// <summary>
        /// Passes through to the manager, so all renderers of one manager share the same
        /// pressed-button state.
        /// </summary>
        public GuiButton ButtonMouseDown
        {
            get { return Manager.ButtonMouseDown; }
            set { Manager.ButtonMouseDown = value; }
        }

        public bool MouseEnabled
        {
            get { return Manager.Renderer.MouseEnabled; }
            set { Manager.Renderer.MouseEnabled = value; }
        }

        public void RegisterHotkey(KeyCode key, System.Action action)
        {
            Manager.RegisterHotkey(key, action);
        }

        public void RemoveHotkey(KeyCode key)
        {
            Manager.RemoveHotkey(key);
        }
    }


    /// <summary>
    /// Pixels of an image file (e.g. a biome map), read through System.Drawing.
    /// </summary>
    public class ImageHelper
    {
        private readonly System.Drawing.Bitmap _bitmap;

        public ImageHelper(string path)
        {
            _bitmap = new System.Drawing.Bitmap(path);
        }

        public int Width => _bitmap.Width;

        public int Height => _bitmap.Height;

        /// <summary>
        /// Sum of the red, green and blue values, 0 to 765.
        /// </summary>
        public int GetPixelValue(int x, int y)
        {
            // x and y must lie within Width and Height, or GetPixel throws; alpha does not count
            // toward the sum.
            var pixel = _bitmap.GetPixel(x, y);
            return pixel.R + pixel.G + pixel.B;
        }
    }
}
