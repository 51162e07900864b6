/*
 * Right-docked scrolling container that hosts one main panel at a time, plus any kingdom pickers
 * added beside it. ChangePanel tears down the current panel before adding the next one. Static
 * helpers rescale values laid out for 1920 × 1080 to the current UI size.
 */
using BelroTo.Common.Master;
using BelroTo.Common.Master.Dto.EpicNew;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.TheEpic.Gui
{
    internal class TheEpicGui : Panel
    {
        private TheEpicGuiPanel _main;

        private TheEpic _epic => TheEpic.Self;
        public static bool DebugHackKey = false;

        private Random2 _debugHackRnd;

        public static float ContainerWidth = 400;
        public static Size ElementsSize = new Size(340f, 30f);
        public static Size ElementsPadding = new Size(10f, 10f);

        public TheEpicGui()
        {
            _debugHackRnd = new Random2(1);
            AutoScroll = true;

            Anchor = AnchorStyle.Top | AnchorStyle.Right;
            Size = new Size(ContainerWidth, 100f);
            Margin = new Padding();
            Padding = new Padding();
            Dock = DockStyle.Right;
            AutoScroll = true;
        }

        /// <summary>
        /// Scales a size or position laid out for a 1920 x 1080 screen to the current screen.
        /// </summary>
        public static Size ScaleObject(Size size)
        {
            return new Size(size.Width * UI.Size.X / 1920f, size.Height * UI.Size.Y / 1080f);
        }

        /// <summary>
        /// Same scaling as for sizes; for example, X = 960 on a 2560-wide UI becomes 960 × 2560 /
        /// 1920 = 1280.
        /// </summary>
        public static Sdk.Gui.Point ScaleObject(Sdk.Gui.Point point)
        {
            return new Sdk.Gui.Point(point.X * UI.Size.X / 1920f, point.Y * UI.Size.Y / 1080f);
        }

        /// <summary>
        /// The picker is added as an ordinary child, so ChangePanel does not remove it.
        /// </summary>
        internal void ShowKingdomPicker(EpicRegisterDto response)
        {
            Children.Add(new EpicSelectKingdom(response), Alignment.TopCenter);
                
        }

        /// <summary>
        /// Passing null removes the current panel and leaves none.
        /// </summary>
        public void ChangePanel(TheEpicGuiPanel panel)
        {
            if (_main != null)
            {
                // The old panel is destroyed and disabled before removal, so it gets its Destroy
                // call before it leaves the tree.
                _main.Destroy();
                _main.Enabled = false;
                Children.Remove(_main);
            }

            _main = panel;
            if (_main != null)
            {
                Children.Add(_main);
            }

            Invalidate(true);
        }
    }
}
