/*
 * Shows a text label whose text, color, border and background are copied into a TextWidget, with
 * an optional 3D model drawn in a square ModelWidget on the same rectangle. ShowWidget builds both
 * widgets from the percent-based Position and Size, HideWidget removes them and nulls the fields,
 * and UpdateWidget only pushes the text. When a model is set, hovering the text widget subscribes
 * RotateWidget to the model widget's Frame event and leaving unsubscribes it, each time resetting
 * the pose from ResetModelTransform. Refresh re-reads TextFunction so the text can follow a live
 * value.
 */
namespace BelroTo.Mod
{
    using global::BelroTo.Sdk.Internals;

    using System;

    class GuiLabel : GuiControl
    {
        /// <summary>
        /// Both widgets exist only while the label is shown; HideWidget sets them back to null, and
        /// ModelWidget also stays null when no model is set.
        /// </summary>
        protected TextWidget Widget;
        protected ModelWidget ModelWidget;

        private string _text;

        private Model _model;
        /// <summary>
        /// Chooses the rest pose and the spin axis; it defaults to None, which makes the Model
        /// setter clear the model.
        /// </summary>
        private LabelModelType _modelType;

        private static readonly Font LabelFont = Assets.Get<Font>("/mod/ui/fonts/myriad_pro/regular");

        private GuiColor _textColor = new GuiColor(GuiNamedColor.Black);

        private GuiHorizontalAlignment _modelHorizontalAlignment = GuiHorizontalAlignment.Center;

        public enum LabelModelType
        {
            None,
            Item,
            Armor,
            Weapon,
            Prop
        }

        private GuiTextBorder _textBorder = new GuiTextBorder(0.0f);
        public GuiLabel()
        {
        }
        public GuiLabel(string text)
        {
            this._text = text;
            TextSize = 1.3f;
            // Width grows with text length: "Health" (6 characters) gives 6 / 1.6 = 3.75 wide by 2
            // high, in the same percent units as Position.
            Size = new GuiSize(text.Length/1.6f, 2f);
            BackColor = GuiColor.White;
        }


        public GuiHorizontalAlignment ModelHorizontalAlignment
        {
            get => _modelHorizontalAlignment;
            set => _modelHorizontalAlignment = value;
        }

        public Func<object> TextFunction { get; set; }

        public string Text
        {
            get => _text;
            set
            {
                // The value must be non-null because Equals is called on it; an unchanged text
                // skips Invalidate, so Refresh can assign on every call.
                if (!value.Equals(_text))
                {
                    _text = value;
                    Invalidate();
                }
            }
        }

        public GuiColor TextColor
        {
            get => _textColor;
            set
            {
                if (!value.Equals(_textColor))
                {
                    this._textColor = value;
                    Invalidate(true);
                }
            }
        }

        public GuiTextBorder TextBorder
        {
            get => _textBorder;
            set => _textBorder = value;
        }

        /// <summary>
        /// Write-only; set ModelType first, because with ModelType None (or a null value) the model
        /// is cleared and nothing is loaded.
        /// </summary>
        public string Model
        {
            set
            {
                if (value == null ||  ModelType == LabelModelType.None)
                {
                    this._model = null;
                    return;

                }

                // This one name switches the type to Prop, and the switch stays in place for later
                // assignments.
                if (value == "defaultEpic")
                    _modelType = LabelModelType.Prop;
                if (_modelType == LabelModelType.Prop)
                {
                    // Prop values name a blueprint: a full entity is created and the model of its
                    // first model instance is used, while every other type loads the value
                    // directly as a Model asset.
                    Entity e = Assets.Get<Blueprint>(value).CreateEntity(BlueprintCreationMode.Full);
                    _model = e.GetModelInstanceModel(0);
                }
                else
                    this._model = Assets.Get<Model>(value);
            }
        }

        public LabelModelType ModelType
        {
            get => _modelType;
            set => _modelType = value;
        }

        protected override void OnBackColorChanged()
        {
            base.OnBackColorChanged();
            Invalidate(true);
        }

        public override Widget ControlWidget => ModelWidget;

        protected override void HideWidget()
        {
            if (Widget != null)
            {
                Owner.RemoveWidget(Widget);
            }

            Widget = null;

            if (ModelWidget != null)
            {
                Owner.RemoveWidget(ModelWidget);
            }

            ModelWidget = null;
        }

        protected override void ShowWidget()
        {

            if (_model != null)
            {
                // The model area is a square whose side is the smaller label dimension; Position
                // and Size are percentages of UI.Size, so 25 across a 1920-wide UI is 480 pixels.
                float cubeSize = Math.Min(Size.Width, Size.Height);
                ModelWidget = new ModelWidget();
                ModelWidget.Size = new Vector2(cubeSize/100 * UI.Size.X, cubeSize/100 * UI.Size.Y);
                ModelWidget.Model = _model;
                ModelWidget.Transform = ResetModelTransform();
                // Only the X offset depends on alignment. With Position.X 10, width 20 and height
                // 4 the cube is 4: Center puts it at 10 + 10 - 2 = 18, Left at 10, Right at 10 +
                // 20 - 4 = 26, and Disabled drops the square and stretches over the whole label.
                switch (ModelHorizontalAlignment)
                {
                    case GuiHorizontalAlignment.Disabled:

                        ModelWidget.Position = new Vector2(Position.X / 100 * UI.Size.X, Position.Y / 100 * UI.Size.Y);
                        ModelWidget.Size = new Vector2(Size.Width / 100 * UI.Size.X, Size.Height / 100 * UI.Size.Y);
                        break;
                    case GuiHorizontalAlignment.Center:
                        ModelWidget.Position = new Vector2((Position.X + Size.Width / 2.0f- cubeSize/2 ) / 100 * UI.Size.X, Position.Y / 100 * UI.Size.Y);
                        break;
                    case GuiHorizontalAlignment.Left:
                        ModelWidget.Position = new Vector2((Position.X ) / 100 * UI.Size.X, Position.Y / 100 * UI.Size.Y);
                        break;
                    case GuiHorizontalAlignment.Right:
                        ModelWidget.Position = new Vector2((Position.X + Size.Width- cubeSize) / 100 * UI.Size.X, Position.Y / 100 * UI.Size.Y);
                        break;
                }
            
                Owner.AddWidget(ModelWidget);
            }

            Widget = new TextWidget();
            Widget.Text = _text;
            Widget.TextHorizontalAlignment = TextHorizontalAlignment;
            Widget.TextVerticalAlignment = TextVerticalAlignment;
            Widget.TextSizing = TextSizing.Byte7Point;

            Widget.Position = new Vector2(Position.X / 100 * UI.Size.X, Position.Y / 100 * UI.Size.Y);
            Widget.Size = new Vector2(Size.Width / 100 * UI.Size.X, Size.Height / 100 * UI.Size.Y);
            Widget.TextSize = new Vector2(TextSize / 100 * UI.Size.Y, TextSize / 100 * UI.Size.Y);
            Widget.TextColor = TextColor.Value;
            Widget.TextFont = LabelFont;
            Widget.TextBorder = TextBorder.ToBorder();
            // Hover events come from the text widget, which covers the full label rectangle.
            if (_model != null)
            {
                Widget.MouseLeave += StopModelWidgetRotate;
                Widget.MouseEnter += StartModelWidgetRotate;
            }
            Widget.BackgroundTint = BackColor.Value;
            // The default material is applied first so a background exists even without
            // BackMaterial, which replaces it when set.
            Widget.SetBackgroundMaterial(Assets.Get<Material>("/core/default"));
            if(BackMaterial !=null)
                Widget.SetBackgroundMaterial(BackMaterial);

            Owner.AddWidget(Widget);
        }

        private void StartModelWidgetRotate(Widget widget, ref bool handled)
        {
            if (ModelWidget == null)
                return;
            // Removing before adding keeps a single subscription if MouseEnter fires twice without
            // a MouseLeave in between.
            ModelWidget.Frame -= RotateWidget;
            ModelWidget.Frame += RotateWidget;
            ModelWidget.Transform = ResetModelTransform();
        }

        private void StopModelWidgetRotate(Widget widget, ref bool handled)
        {
            if (ModelWidget == null)
                return;
            ModelWidget.Frame -= RotateWidget;
            // Leaving restores the rest pose instead of freezing the model at its current angle.
            ModelWidget.Transform = ResetModelTransform();
        }

        /// <summary>
        /// Builds the rest pose for each model type from the origin: Item tilts -0.6 rad about up;
        /// Armor turns -π/2 about right, then π about up; Weapon adds -π/2 about forward on top of
        /// that; None and Prop only turn -π/2 about right.
        /// </summary>
        private Transform ResetModelTransform()
        {
            Transform transform;
            if (_modelType == LabelModelType.Item)
            {
                transform = new Transform(new Vector3(0, 0, 0));

                return transform.RotateUp((float) (-0.6));
            }

            if (_modelType == LabelModelType.Armor)
            {
                transform = new Transform(new Vector3(0, 0, 0));
                transform = transform.RotateRight((float) -Math.PI / 2);

                return transform.RotateUp((float) Math.PI);
            }

            if (_modelType == LabelModelType.Weapon)
            {
                transform = new Transform(new Vector3(0, 0, 0));
                transform = transform.RotateRight((float) -Math.PI / 2);
                transform = transform.RotateUp((float) Math.PI);
                return transform.RotateForward((float) (-Math.PI / 2));
            }

            transform = new Transform(new Vector3(0, 0, 0));

            return transform.RotateRight((float) (-Math.PI / 2));
        }

        private void RotateWidget(float time)
        {
            if (ModelWidget == null)
            {
                World.FrameStarted -= RotateWidget;
                return;
            }

            var transform = ModelWidget.Transform;
            // Each frame adds time × 3 radians to the current transform, about the forward axis
            // for Item and Weapon and about the up axis for the other types.
            if (_modelType == LabelModelType.Item || _modelType == LabelModelType.Weapon)
                transform = transform.RotateForward(time * 3);
            else
                transform = transform.RotateUp(time * 3);
            ModelWidget.Transform = transform;

        }

        protected override void UpdateWidget()
        {
            // Only the text is refreshed in place; color and back color changes go through
            // Invalidate(true) instead.
            Widget.Text = _text;
        }

        public override void Refresh()
        {
            base.Refresh();

            // The function's result is turned into a string and passed through the Text setter, so
            // an unchanged value does not invalidate.
            if(TextFunction!=null)
                Text = TextFunction.Invoke().ToString();
        }
    }
}
