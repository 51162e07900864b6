/*
 * Test hook for a radial menu. Pressing numpad 1 while ContextualString is polled registers and
 * shows a TestGuiRadial panel. Its layout holds a nested crafting submenu and four top-level
 * buttons, and every button posts a test message. The layout's close callback removes the panel by
 * name.
 */
using BelroTo.Sdk.Internals;
using Steamworks;

namespace BelroTo.Mod
{
    public class GuiTest
    {
        public GuiTest()
        {
        }

        internal string ContextualString()
        {
            // The key is checked each time the context text is requested, and the same call
            // returns the help text.
            if(InputHandler.KeyClicked(KeyCode.NumberPad1))
                SetUpSystem("radial");
            return "[1] Radial\n";
        }

        public void SetUpSystem(string type)
        {
            if (type == "radial")
            {
                Game.Message("radial");
                // The control is registered under the same name that CloseGui removes.
                BelroTo.Game.GuiManager.AddControl("TestGuiRadial", new TestGuiRadial());
                BelroTo.Game.GuiManager.ShowControl("TestGuiRadial");
            }
            
        }
    }

    class TestGuiRadial : GuiPanel
    {
        public const string Name = "TestGuiRadial";

        public TestGuiRadial()
        {
            // CloseGui is handed to the layout as its close callback.
            GuiRadialLayout layout = new GuiRadialLayout(this.CloseGui);

            var subMenu = new GuiSubMenu("craft");

            subMenu.AddChild(new GuiButton("action in crafting", DisplayTestMessage));
            subMenu.AddChild(new GuiButton("action2 in crafting", DisplayTestMessage));

            var subsubMenu = new GuiSubMenu("craftSubMenu");

            subsubMenu.AddChild(new GuiButton("action1 in crafting2", DisplayTestMessage));
            subsubMenu.AddChild(new GuiButton("action2 in crafting2", DisplayTestMessage));
            subsubMenu.AddChild(new GuiButton("action3 in crafting2", DisplayTestMessage));


            layout.AddChild(subMenu);
            // The nested submenu is attached inside subMenu, so its buttons sit two levels deep.
            subMenu.AddChild(subsubMenu);
            layout.AddChild(new GuiButton("do something else", DisplayTestMessage));
            layout.AddChild(new GuiButton("do another thing", DisplayTestMessage));
            layout.AddChild(new GuiButton("and another", DisplayTestMessage));
            layout.AddChild(new GuiButton("one more", DisplayTestMessage));
            this.Layout = layout;

            Game.Message("show radial");
        }

        private void DisplayTestMessage()
        {
            Game.Message("test");
        }

        public void CloseGui()
        {
            // Uses the Name constant, which matches the key used in SetUpSystem.
            BelroTo.Game.GuiManager.RemoveControl(TestGuiRadial.Name);
        }
    }
}
