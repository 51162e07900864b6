/*
 * Shared frame for the conquest menu screens: a 900 by 500 bordered panel with a title, a
 * description, a bottom button strip and a content area. Subclasses fill it by overriding Init and
 * using the Title, Description, Content and Buttons members.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.GameModes.ConquestBattle.Client.Gui
{
  abstract class ScreenBase : Panel
  {
    private Label _title;
    private Label _description;
    private Panel _content;
    private Panel _buttons;

    public ScreenBase()
    {
      _title = new Label { Text = "Title", Font = DefaultAppearances.FontType.Regular(30), Size = new Size(100, 30), TextAlign = Alignment.MiddleLeft, Dock = DockStyle.Top };
      _description = new Label { Text = "Description.", Font = DefaultAppearances.FontType.Regular(15), Size = new Size(100, 15), TextAlign = Alignment.MiddleLeft, Margin = new Padding(0, 5, 0, 0), Dock = DockStyle.Top };
      _buttons = new Panel { Size = new Size(100, 60), Dock = DockStyle.Bottom };
      _content = new Panel { Dock = DockStyle.Fill };

      // The fill-docked content panel is added after the three edge-docked parts.
      Children.Add(_title, _description, _buttons, _content);

      ControlStyle = new Style { Skin = Skin.CreateSimpleOutsetBorder(2, Color.Gray) };

      Padding = new Padding(10);
      Size = new Size(900, 500);

      // This call is virtual and made from the base constructor, so a subclass's Init runs before
      // that subclass's constructor body. Overrides must not rely on state set there.
      Init();
    }

    protected virtual void Init() { }

    protected string Title { get { return _title.Text; } set { _title.Text = value; } }

    protected string Description { get { return _description.Text; } set { _description.Text = value; } }

    protected Panel Content { get { return _content; } }
    protected Panel Buttons { get { return _buttons; } }
  }
}
