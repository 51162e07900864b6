/*
 * Draws a horizontal health or stamina bar whose filled fraction is Value, between 0 and 1.
 * Setting Type or Value calls an overridable hook that invalidates the control, but only on
 * change. Refresh runs from OnCreate and OnUpdate, picks the foreground material from Type and
 * splits the width between foreground and background.
 */
using System;

using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk;

namespace BelroTo.Mod.Gui1.Controls.Hud
{
	class StatusBar : Control
	{
		public enum StatusBarType
		{
			Health,
			Stamina,
		}

		private const float WIDTH = 320;
		private const float HEIGHT = 21;

		private static Material _materialBackground = Assets.Get<Material>( "/mod/ui/hud/statusbars/background" );
		private static Material _materialHealth = Assets.Get<Material>( "/mod/ui/hud/statusbars/health" );
		private static Material _materialStamina = Assets.Get<Material>( "/mod/ui/hud/statusbars/stamina" );

		private StatusBarType _type;

		private float _value;

		public StatusBar()
		{
			Size = new Size( WIDTH, HEIGHT );
		}

		public StatusBarType Type
		{
			get
			{
				return _type;
			}
			set
			{
				if ( _type == value )
				{
					return;
				}

				_type = value;

				OnTypeChanged();
			}
		}

		public float Value
		{
			get
			{
				return _value;
			}
			set
			{
				// Values outside 0 to 1 throw ArgumentOutOfRangeException and leave the bar
				// unchanged.
				if ( value < 0 || value > 1 )
				{
					throw new ArgumentOutOfRangeException( "value" );
				}

				if ( _value == value )
				{
					return;
				}

				_value = value;

				OnValueChanged();
			}
		}

		protected virtual void OnTypeChanged()
		{
			Invalidate( false );
		}

		protected virtual void OnValueChanged()
		{
			Invalidate( false );
		}

		protected override void OnCreate()
		{
			base.OnCreate();

			Refresh();
		}

		protected override void OnUpdate()
		{
			base.OnUpdate();

			Refresh();
		}

		private void Refresh()
		{
			Material foreground = null;

			switch ( Type )
			{
				case StatusBarType.Health:
					foreground = _materialHealth;
					break;

				case StatusBarType.Stamina:
					foreground = _materialStamina;
					break;

				// Reached only for StatusBarType values cast from integers other than the two
				// named members.
				default:
					throw new InvalidOperationException( string.Format( "Unknown type {0}.", Type ) );
			}

			// Example: Value 0.25 draws the foreground from x 0 with width 80 and the background
			// from x 80 with width 240. Each part is skipped when its width would be zero, and the
			// first components of its Vector2 arguments cover the same fraction.
			if ( Value < 1 )
			{
				ControlContainer.AddPart(
					_materialBackground,
					Color.White,
					WIDTH * Value, 0,
					WIDTH * ( 1 - Value ), HEIGHT,
					new Vector2( Value, 1 ),
					new Vector2( 1, 0 ),
					0, 0,
					1
					);
			}

			if ( Value > 0 )
			{
				ControlContainer.AddPart(
					foreground,
					Color.White,
					0, 0,
					WIDTH * Value, HEIGHT,
					new Vector2( 0, 1 ),
					new Vector2( Value, 0 ),
					0, 0,
					1
					);
			}
		}
	}
}
