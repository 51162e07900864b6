/*
 * Shows a HUD panel for the selected projectile group: how many projectiles are left out of a
 * fixed total, the group's name, and its cut, pierce and blunt damage. Update copies values into
 * the properties, and each setter calls Invalidate only when its value changes. Draw runs from
 * OnCreate and OnUpdate, tints the background by the remaining count and writes the label texts
 * from the stored fields.
 */
using System;

using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Gui1.Controls.Hud
{

	class ProjectilesWidget : Control
	{
		private const float WIDTH = 150;
		private const float HEIGHT = 90;

		private static Material _materialDefault = Assets.Get<Material>( "/mod/ui/hud/status/projectile/default" );

		private Label _labelCount;
		private Label _labelDescription;
		private Label _labelStats;

		private int _total;
		private int _left;
		private int _cut;
		private int _pierce;
		private int _blunt;
		private string _name;

		/// <summary>
		/// Labels are stacked by Y position: stats at 12, name at 25 and the large count at 39,
		/// each centred across the full width. The first Draw replaces their initial texts.
		/// </summary>
		public ProjectilesWidget()
		{
			Size = new Size( WIDTH, HEIGHT );

			_labelCount = new Label();
			_labelCount.Font = Appearances.SongStd.Regular( 39 );
			_labelCount.ForeColor = Color.White;
			_labelCount.TextAlign = Alignment.Center;
			_labelCount.Size = new Size( WIDTH, 40 );
			_labelCount.Position = new Point( 0, 39 );

			_labelDescription = new Label();
			_labelDescription.Font = Appearances.SongStd.Regular( 16 );
			_labelDescription.ForeColor = Color.White;
			_labelDescription.TextAlign = Alignment.Center;
			_labelDescription.Size = new Size( WIDTH, 16 );
			_labelDescription.Position = new Point( 0, 25 );
			_labelDescription.Text = "ARROWS LEFT";

			_labelStats = new Label();
			_labelStats.Font = Appearances.SongStd.Regular( 16 );
			_labelStats.ForeColor = Color.White;
			_labelStats.TextAlign = Alignment.Center;
			_labelStats.Size = new Size( WIDTH, 16 );
			_labelStats.Position = new Point( 0, 12 );
			_labelStats.Text = "C: P: B: ";

			Children.Add( 
				_labelCount,
				_labelDescription,
				_labelStats
				);
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if ( _name == value )
				{
					return;
				}

				_name = value;

				Invalidate( false );
			}
		}

		public int Total
		{
			get
			{
				return _total;
			}
			set
			{
				if ( _total == value )
				{
					return;
				}

				_total = value;

				Invalidate( false );
			}
		}

		public int Left
		{
			get
			{
				return _left;
			}
			set
			{
				if ( _left == value )
				{
					return;
				}

				_left = value;

				Invalidate( false );
			}
		}

		public int Cut
		{
			get
			{
				return _cut;
			}
			set
			{
				if ( _cut == value )
				{
					return;
				}

				_cut = value;

				Invalidate( false );
			}
		}

		public int Pierce
		{
			get
			{
				return _pierce;
			}
			set
			{
				if ( _pierce == value )
				{
					return;
				}

				_pierce = value;

				Invalidate( false );
			}
		}

		public int Blunt
		{
			get
			{
				return _blunt;
			}
			set
			{
				if ( _blunt == value )
				{
					return;
				}

				_blunt = value;

				Invalidate( false );
			}
		}

		/// <summary>
		/// A null pack or null projectile list resets only Total, Left and Name, so Cut, Pierce and
		/// Blunt keep their previous values. Otherwise selected and items must be non-null, because
		/// both are dereferenced.
		/// </summary>
		public void Update( ProjectilePackInstance projectilePack, ProjectileGroupInstance selected, ProjectileType type, AgentItems items )
		{
			if ( projectilePack == null || projectilePack.Projectiles == null )
			{
				Total = 0;
				Left = 0;
				Name = "";

				return;
			}

			Total = 30;
			// Example: with 12 projectiles used, Left becomes 18 and the count label reads 18/30.
			// Left is not clamped, so more than 30 used gives a negative count.
			Left = 30 - items.ProjectilesUsed();
			Name = selected.Type.Name;

			Cut = selected.Type.Damage.Cut;
			Blunt = selected.Type.Damage.Blunt;
			Pierce = selected.Type.Damage.Pierce;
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

		private void Draw()
		{
			// The tint turns red once Left is zero or below. The part starts at -35,-35 and is 160
			// wide and tall, so it extends past the 150x90 control.
			ControlContainer.AddPart( _materialDefault, ( Left > 0 ) ? Color.White : Color.Red, -35, -35, 160, 160, 0, 0, false, false, ScaleFactor );

			_labelCount.Text = string.Format( "{0}/{1}", Left, Total );
			_labelDescription.Text = _name;
			_labelStats.Text = "C: " + _cut + " P: " + _pierce + " B: " + _blunt;
		}
	}
}
