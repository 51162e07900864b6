/*
 * Shows a bar whose fill is Value's position between Minimum and Maximum, drawn by a
 * ProgressBarWidget that OnCreate adds and OnDestroy removes. The property setters keep Minimum <=
 * Value <= Maximum and call Invalidate, and every OnUpdate pushes the normalized value, direction
 * and tint to the widget.
 */
using System;
using System.Linq;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
	/// <summary/>
	public class ProgressBar : Control
	{
		ProgressBarWidget _widgetProgressBar;

		TypedBindingCollection<ProgressBar> _typedDataBinding = null;
		ProgressBarDirection _direction;
		float _minimum;
		float _maximum = 1;
		float _step = 1;
		float _value;

		/// <summary />
		public ProgressBar()
		{

		}

		/// <summary />
        public ProgressBar( Appearance appearance )
            : base( appearance )
        {
        }

		/// <summary/>
		public TypedBindingCollection<ProgressBar> DataBinding
		{
			// The typed wrapper around base.DataBinding is created on first access and then
			// reused.
			get { return _typedDataBinding ?? ( _typedDataBinding = new TypedBindingCollection<ProgressBar>( base.DataBinding ) ); }
		}

		/// <summary />
		public ProgressBarDirection Direction
		{
			get { return _direction; }
			set
			{
				if( _direction == value )
					return;

				_direction = value;
				Invalidate();
			}
		}

		/// <summary />
		public float Minimum
		{
			get { return _minimum; }
			set
			{
				if( _minimum == value )
					return;

				_minimum = value;
				// Raising Minimum above Maximum pulls Maximum up and clamps Value. For example,
				// with range 0..1 and Value 0.5, setting Minimum to 2 gives range 2..2 and Value
				// 2.
				if( _minimum > _maximum )
					_maximum = _minimum;

				if( _value < _minimum )
					_value = _minimum;

				Invalidate();
			}
		}

		/// <summary />
		public float Maximum
		{
			get { return _maximum; }
			set
			{
				if( _maximum == value )
					return;

				_maximum = value;
				// This mirrors Minimum: lowering Maximum below Minimum pulls Minimum down and
				// clamps Value to the new top.
				if( _maximum < _minimum )
					_minimum = _maximum;

				if( _value > _maximum )
					_value = _maximum;

				Invalidate();
			}
		}

		/// <summary />
		public float Step
		{
			get { return _step; }
			set
			{
				// There is no Invalidate here, because Step only affects Increment and Decrement,
				// not the drawing.
				_step = value;
			}
		}

		/// <summary />
		public float Value
		{
			get { return _value; }
			set
			{
				if( _value == value )
					return;
				// Direct assignment outside the range throws. Increment and Decrement clamp first,
				// so they never reach this throw.
				if( value < _minimum || value > _maximum )
					throw new ArgumentOutOfRangeException( "value", string.Format( "Value ({0}) must be between Minimum ({1}) and Maximum ({2}).", value, Minimum, Maximum ) );

				_value = value;
				Invalidate();
			}
		}

		/// <summary />
		public void Increment()
		{
			// For example, with range 0..1, Value 0.5 and Step 1, the sum 1.5 is clamped to 1.
			Value = Math.Min( Math.Max( _value + _step, _minimum ), _maximum );
		}

		/// <summary />
		public void Decrement()
		{
			Value = Math.Min( Math.Max( _value - _step, _minimum ), _maximum );
		}

		/// <summary />
		protected override void OnCreate()
		{
			base.OnCreate();

			_widgetProgressBar = new ProgressBarWidget();
			ContentContainer.AddWidget( _widgetProgressBar );
			Draw();
		}

		/// <summary />
		protected override void OnUpdate()
		{
			base.OnUpdate();

			Draw();
		}

        /// <summary/>
        protected override void OnDestroy()
        {
            ContentContainer.RemoveWidget(_widgetProgressBar);
            _widgetProgressBar = null;

            base.OnDestroy();
        }

		/// <summary />
		private void Draw()
		{
			_widgetProgressBar.Position = DisplayRect.XY;
			_widgetProgressBar.Size = DisplayRect.WH;
			_widgetProgressBar.Direction = _direction;
			_widgetProgressBar.BarTint = ForeColor.Value;
			_widgetProgressBar.SetBarMaterial( Assets.Get<Material>( "core/default" ) );
			// The widget takes a 0..1 fraction. For example, Minimum 10, Maximum 20 and Value 15
			// give 0.5.
			_widgetProgressBar.Value = ( _value - _minimum ) / (_maximum - _minimum);
		}
	}
}
