/*
 * Shows a 3D model inside a GUI control by hosting a ModelWidget that the control creates, lights
 * and adds to its content container in OnCreate. On each update, Draw copies the display
 * rectangle, the model and, unless UnlockRotation is set, the base Transform onto the widget. A
 * left mouse press subscribes a per-frame handler that turns the mouse offset since the press into
 * a rotation, and unsubscribes it once the button is up. _rotationDelta carries the total offset
 * from one drag to the next.
 */
using System;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Internals;

namespace BelroTo.Sdk.Gui
{
    /// <summary />
	public class ModelBox : Control
	{
        /// <summary/>
		private ModelWidget _widgetModel;

        /// <summary/>
        private Vector2 _handleMousePosOnKeyDown;
        /// <summary/>
        public bool UnlockRotation = false;
        /// <summary/>
        private Vector2 _rotationDelta;

        /// <summary/>
        private bool _rotateX;
        /// <summary/>
        private bool _rotateY;

        /// <summary/>
        private Model _model = Assets.Get<Model>( "/core/default" );
        /// <summary/>
		private Transform _transform = Transform.Identity;

        /// <summary/>
        public ModelBox()
        {
        }

        /// <summary/>
        public ModelBox( Appearance appearance )
            : base( appearance )
        {
        }

        /// <summary/>
        public Model Model
        {
            get { return _model; }
            set
            {
                _model = value;
                // With rotation locked, a new model drops the offset left by earlier drags, so the
                // next drag starts from the model's base orientation.
                if( !UnlockRotation )
                {
                    _rotationDelta = new Vector2( 0 );
                }

				// This runs after _model is stored and always assigns Transform through its
				// setter, so a Transform set before Model is replaced.
				SetTransformIfWeapon_HACK(_model);
                Invalidate();
            }
        }

        /// <summary/>
        public Transform Transform
        {
            get { return _transform; }
            set
            {
                _transform = value;
                Invalidate();
            }
        }

        /// <summary/>
        public bool RotateX
        {
            get
            {
                return _rotateX;
            }

            set
            {
                _rotateX = value;
            }
        }

        /// <summary/>
        public bool RotateY
        {
            get
            {
                return _rotateY;
            }

            set
            {
                _rotateY = value;
            }
        }

        /// <summary/>
        protected override void OnCreate()
		{
			base.OnCreate();

			_widgetModel = new ModelWidget();
			_widgetModel.View.SetSunLighting(new Vector4(10,10,10,10), new Vector3(0, -1, -1).Normalize(), (Texture)null, new Vector4());
            _widgetModel.View.SetAmbientLighting( new Vector4( 1, 1, 1, 1 ), null, null, null, null);
			// Only a left-button press starts a drag; HandleWidgetKeyDown ignores other keys.
			_widgetModel.KeyDown += HandleWidgetKeyDown;

			ContentContainer.AddWidget( _widgetModel );
			// Drawing once here gives the widget its rectangle and model before the first
			// OnUpdate.
			Draw();
		}

        /// <summary/>
        protected override void OnUpdate()
		{
			base.OnUpdate();

			Draw();
		}

        /// <summary/>
        protected override void OnDestroy()
        {
            ContentContainer.RemoveWidget(_widgetModel);
            _widgetModel = null;

            base.OnDestroy();
        }

        /// <summary/>
        private void Draw()
		{
            _widgetModel.Position = DisplayRect.XY;
            _widgetModel.Size = DisplayRect.WH;
            _widgetModel.Model = Model;

            // When UnlockRotation is true the widget transform is left alone, so the rotation from
            // a drag stays in place across updates instead of being reset to Transform.
            if( !UnlockRotation )
            {
                _widgetModel.Transform = Transform;
            }
        }

        /// <summary/>
        private void HandleWidgetKeyDown( Widget widget, KeyCode key, ref bool handled )
        {
            if( key != KeyCode.MouseLeft )
                return;

            // The frame handler stays subscribed until it sees the left button released.
            _widgetModel.Frame += HandleWidgetTrackFrame;
            _handleMousePosOnKeyDown = UI.MousePosition;
            // The press is left unhandled rather than being marked as consumed.
            handled = false;
        }

        /// <summary/>
        private void HandleWidgetTrackKeyUp( float xRotation, float yRotation )
        {
            _widgetModel.Frame -= HandleWidgetTrackFrame;
            // Keeping the total offset lets the next drag continue from this orientation, because
            // HandleWidgetTrackFrame adds it to the new mouse offset.
            _rotationDelta = new Vector2( xRotation, yRotation );
        }

        /// <summary/>
        private void HandleWidgetTrackFrame( float time )
        {
            // The stored offset plus the mouse movement since the press. For example, a stored X
            // of 50 and a 30-pixel move right gives 80, which becomes RotateUp(0.8) after the
            // divide by 100.
            Vector2 currentMousePos = _rotationDelta + UI.MousePosition - _handleMousePosOnKeyDown;
            var trans = Transform.Identity;

            if( _rotateX )
            {
                trans = trans.RotateUp( currentMousePos.X / 100 );
            }
            if ( _rotateY )
            {
                trans = trans.RotateRight( currentMousePos.Y / 100 );
            }

            if( UnlockRotation )
            {
                _widgetModel.Transform = trans;
            }
            else
            {
                // With rotation locked, the drag rotation is combined with the base _transform
                // through Parent, so the model keeps its preset orientation.
                _widgetModel.Transform = trans.Parent( _transform );
            }
            
            
            // The release check runs after the transform is applied, so the last frame's rotation
            // is shown before tracking stops.
            if( !Input.KeyDown( KeyCode.MouseLeft ) )
            {
                HandleWidgetTrackKeyUp(currentMousePos.X, currentMousePos.Y);
            }
        }

		/// <summary/>
		private void SetTransformIfWeapon_HACK(Model model)
		{
			// A model whose bounding-box Max.Y is more than twice its Max.Z (for example Y 3, Z 1)
			// gets a quarter turn through RotateRight and then an eighth turn through RotateUp.
			// Any other model, and a null one, gets Identity.
			if( model != null && model.BoundingVolume.Max.Y > (model.BoundingVolume.Max.Z * 2) )
			{
				var trans = Transform.Identity;
				trans = trans.RotateRight( (float)Math.PI / 2);
				trans = trans.RotateUp( (float)Math.PI / 4);

				this.Transform = trans;
			}
			else
			{
				this.Transform = Transform.Identity;
			}
		}
    }

}
