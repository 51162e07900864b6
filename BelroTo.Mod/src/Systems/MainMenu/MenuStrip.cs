/*
 * Builds the main menu's left-docked strip. The constructor loads the title logo material and adds
 * four image buttons, each wired to an action on the given MainMenuSystem. Draw paints the logo on
 * every create and update pass, rescaling the cached texture size by the current scale factor each
 * time.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Systems.MainMenu
{
	class MenuStrip : Control
	{
		MainMenuSystem _system;

		Material _logo;
		Vector2 _logoSize;

		Appearance _large;
		Appearance _small;

		public MenuStrip(MainMenuSystem system)
		{
			_system = system;

			_logo = Assets.Get<Material>("/mod/ui/mainmenu/background/title");

			// With no textures, _logoSize stays zero and Draw adds a zero-sized logo part.
			if (_logo.TextureCount > 0)
			{
				_logoSize = new Vector2(_logo.GetTexture(0).Size.X, _logo.GetTexture(0).Size.Y);
			}

			Size = new Size(380, 100);
			Margin = new Padding(100, 50, 100, 0);
			Dock = DockStyle.Left;
			SuppressedInput = true;

			// The last argument becomes each button's top padding inside the strip, so it sets the
			// vertical spacing.
			AddMenuOption("/mod/ui/mainmenu/buttons/play_btn", "/mod/ui/mainmenu/buttons/play_hover", _system.PlayAction, 285);
			AddMenuOption("/mod/ui/mainmenu/buttons/options_btn", "/mod/ui/mainmenu/buttons/options_hover", _system.OptionsAction, 345);
			AddMenuOption("/mod/ui/mainmenu/buttons/credits_btn", "/mod/ui/mainmenu/buttons/credits_hover", _system.CreditsAction, 395);
			AddMenuOption("/mod/ui/mainmenu/buttons/exit_btn", "/mod/ui/mainmenu/buttons/exit_hover", _system.QuitAction, 445);
		}

		protected override void OnCreate()
		{
			base.OnCreate();
			Draw();
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();
			Draw();
		}

		void AddMenuOption(string normalMaterial, string hoverMaterial, System.Action click, float top, bool enabled = true)
		{
			var appearance = new Appearance
			{
				Control = new StyleCollection
				{
					Default = new Style()
					{
						Skin = Skin.CreateSimple(normalMaterial)
					},
					Highlight = new Style()
					{
						Skin = Skin.CreateSimple(hoverMaterial)
					}
				}
			};

			var btn = new Label(appearance);
			// Button size is the normal skin's first texture scaled by 1.2, e.g. 200x40 gives
			// 240x48.
			var size = appearance.Control.Default.Skin.Inner.Material.GetTexture(0).Size;
			btn.Size = new Size(size.X*1.2f, size.Y*1.2f);

			if (enabled)
			{
				btn.Click += (sender) => { if (click != null) click(); };
				btn.ClickSound = "_confirm_button";
			}
			else
			{
				btn.ForeColor = Color.Gray;
				btn.Enabled = false;
			}

			Children.Add(btn, Alignment.Center, new Padding(67, top, 0, 0));
		}


		void Draw()
		{
			// The logo's left edge sits 75 scaled units in, and its bottom sits 65 scaled units
			// above the strip's bottom: with scale 1, height 600 and a 200-high logo, y is 600 -
			// 65 - 200 = 335.
			var logoSize = _logoSize * ScaleFactor;
			ControlContainer.AddPart(_logo, Color.White, 75 * ScaleFactor, Size.Height - 65 * ScaleFactor - logoSize.Y, logoSize.X, logoSize.Y);
		}
	}
}
