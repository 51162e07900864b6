/*
 * Builds a scrollable panel with one button per entry in RandomItems.AvailableWeapons. Clicking a
 * button hides the panel by its Name and raises Selected with that entry's index.
 */
using BelroTo.Sdk;

namespace BelroTo.Mod
{
    internal class SelectWeaponPanel: GuiScrollablePanel
    {
        public const string Name = "SelectWeapons";

        public delegate void IntEventHandler(int i);
        public event IntEventHandler Selected;

        public SelectWeaponPanel()
        {
            BackColor = GuiDefaultStyle.TransparentPanelBackground;

            GuiVBoxLayout vBox = new GuiVBoxLayout();

            for (int i = 0; i < RandomItems.AvailableWeapons.Count; i++)
            {
                var item = RandomItems.AvailableWeapons[i];
                // Each closure captures its own copy of the index, so every button reports its own
                // entry.
                int innerI = i;
                // The button is labelled with the entry's first string, or "unarmed" when the
                // entry is empty.
                vBox.AddChild(GuiDefaultStyle.CreateButton(item.Length != 0 ? item[0] : "unarmed", () =>
                {
                    SelectWeapons(innerI);
                }));
            }
            

            Layout = vBox;
        }

        private void SelectWeapons(int i)
        {
            // The panel is hidden before subscribers are notified.
            BelroTo.Game.GuiManager.HideControl(Name);

            Selected?.Invoke(i);
        }
    }
}
