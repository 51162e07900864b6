/*
 * Builds a top menu bar of clickable text buttons from two action lists, primary ones docked left
 * and secondary ones right. UpdateActions clears actualPanel and builds a new ActionButton for
 * each ActionItem, so button looks always come from the items' flags. It runs after every change
 * to the lists and from OnCreate, OnUpdate and OnSizeChanged. A click raises Action with the
 * clicked button's Tag, which is the item's Data. In greyed mode the control fills the UI and
 * places the bar inside a child layer tinted translucent black.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Sdk;
using BelroTo.Sdk.Data;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Gui1.Controls.Navigation;

class TopMenuBar : Control
{
    public const float HEIGHT = 84;
    public const float MARGIN = 27;
    public const float BUTTON_HEIGHT = 55.5f;

    public List<ActionItem> PrimaryActions
    {
        get
        {
            return _primaryActions;
        }
    }

    public List<ActionItem> SecondaryActions
    {
        get
        {
            return _secondaryActions;
        }
    }

    /// <summary>
    /// Holds the buttons: this control itself, or in greyed mode a separate control nested in the
    /// tinted layer; Init sets it once.
    /// </summary>
    public Control actualPanel;

    public TopMenuBar(bool greyed = false)
    {
        Init(greyed);
    }

    private TypedBindingCollection<TopMenuBar> _typedDataBinding;
    /// <summary>
    /// Wraps base.DataBinding in the typed collection on first access and returns that same wrapper
    /// afterwards.
    /// </summary>
    public new TypedBindingCollection<TopMenuBar> DataBinding => _typedDataBinding ??= new(base.DataBinding);

    public ActionItem AddPrimaryAction(string label, object data = null, bool important = false, bool gold = false, bool flash = false)
    {
        // The buttons are rebuilt at once; the returned item can be changed later and shows its
        // new flags at the next rebuild.
        var item = new ActionItem(label,data, important,gold,flash);
        _primaryActions.Add(item);
        UpdateActions();
        return item;
    }

    /// <summary>
    /// An inactive action is shown greyed and its clicks are not reported.
    /// </summary>
    public ActionItem AddSecondaryAction(string label, object data = null, bool important = false, bool gold = false, bool flash = false, bool isInactive = false)
    {
        // The constructor has no Inactive parameter, so Inactive is set through the initializer.
        var item = new ActionItem(label, data, important, gold, flash) { Inactive = isInactive };
        _secondaryActions.Add(item);
        UpdateActions();
        return item;
    }

    /// <summary>
    /// Matches on the string form of each child's Tag, which is the action's Data, so Data must be
    /// non-null and its ToString must equal optionname. The "joinfight" entry restores to white,
    /// the others to light grey. The action keeps the state, so the buttons rebuilt at the next
    /// update keep it too.
    /// </summary>
    public void SetOptionGreyed(string optionname, bool greyed)
    {
        foreach (var action in _primaryActions.Concat(_secondaryActions))
        {
            // Every action whose Data string matches is changed, not only the first.
            if(action.Data.ToString() == optionname)
                action.Greyed = greyed;
        }
        foreach (var item in actualPanel.Children)
        {
            if(item.Tag.ToString() == optionname)
            {
                // The restore colour ignores the Important and Gold flags, so a gold button turns
                // white or light grey until the next rebuild recolours it from its item.
                var color = item.Tag.ToString() == "joinfight" ? Color.White : new Color(200, 200, 200);
                item.ForeColor = greyed ? new Color(100, 100, 100, 100) : color;
            }
        }
    }


    readonly List<ActionItem> _primaryActions = new();
    readonly List<ActionItem> _secondaryActions = new();

    public event EventHandler<object?> Action;

    /// <summary>
    /// Set at the end of Init; UpdateActions does nothing while it is false, so actualPanel is
    /// never used before it is assigned.
    /// </summary>
    bool _initialized;
    /// <summary>
    /// Builds the layout once. In greyed mode "parent" ends as the innermost filled child, which takes
    /// the 0.6-alpha black backdrop and then hosts actualPanel. In the other mode actualPanel is
    /// this control.
    /// </summary>
    private void Init(bool greyed)
    {
        Control parent = this;

        if (greyed)
        {
            // In greyed mode the control covers the whole UI and fills its parent, so the tinted
            // layer spans the screen behind the bar.
            Size = new Size(UI.Size.X, UI.Size.Y);
            Anchor = AnchorStyle.All;
            Dock = DockStyle.Fill;

            // Runs once, adding a single filled layer; each pass moves parent into the new child.
            for (var i = 0; i < 1; ++i)
            {
                var blank = new BlankControl();
                blank.Dock = DockStyle.Fill;
                parent.Children.Add(blank);
                parent = blank;
            }

            parent.BackColor = Color.Black.Alpha(0.6f);

            actualPanel = new BlankControl();
        }
        else
        {
            actualPanel = this;
        }

        actualPanel.Size = new Size(500, HEIGHT);
        actualPanel.Dock = DockStyle.Top;
        // Half the margin on each side and 28.5 below, inside the 84-unit height.
        actualPanel.Padding = new Padding(MARGIN / 2, 0, MARGIN / 2, 28.5f);
        actualPanel.ControlStyle = new Style {
            Skin = Skin.CreateHorizontallySlicedTiled(64, 112, "/mod/ui/elements/topmenubar/bar/")};
        actualPanel.ControlStyle.Scale(Appearances.HD_DOWNSCALE);

        if (greyed)
        {
            // Added after the layer is tinted, and docked to the top of that layer.
            parent.Children.Add(actualPanel);
        }

        _initialized = true;
    }

    void UpdateActions()
    {
        if (!_initialized)
        {
            return;
        }
        // Old buttons are discarded, not reused, so anything set on them directly survives only
        // through the item's own flags.
        actualPanel.Children.Clear();
               
        foreach (var action in _primaryActions)
        {
            var button = new ActionButton(action);
            button.Click += ActionClick;
            button.Dock = DockStyle.Left;
            actualPanel.Children.Add(button);
        }

        foreach (var action in _secondaryActions)
        {
            var button = new ActionButton(action);
            // Primary buttons are wired whatever their Inactive flag, so an inactive primary item
            // is drawn grey but still raises Action.
            if (!action.Inactive)
                button.Click += ActionClick;
            button.Dock = DockStyle.Right;
            actualPanel.Children.Add(button);
        }        
    }


    void ActionClick(Control sender)
    {
        // The sender's Tag carries the item's Data, which is null when the action was added
        // without data.
        Action?.Invoke(this, sender.Tag);
    }

    public void ClearActions()
    {
        _primaryActions.Clear();
        _secondaryActions.Clear();
        this.UpdateActions();
    }

    public void ClearPrimaryActions()
    {
        _primaryActions.Clear();
        this.UpdateActions();
    }

    public void ClearSecondaryActions()
    {
        _secondaryActions.Clear();
        this.UpdateActions();
    }

    /// <summary>
    /// Rebuilds the buttons on demand, for example after an ActionItem's properties were changed
    /// directly.
    /// </summary>
    public void ForceUpdateActions()
    {
        this.UpdateActions();
    }

    protected override void OnCreate()
    {
        base.OnCreate();
        this.UpdateActions();
    }

    /// <summary>
    /// Buttons are recreated on every update, so a flash phase lasts only until the next update; a
    /// colour set with SetOptionGreyed comes back from the action's Greyed.
    /// </summary>
    protected override void OnUpdate()
    {
        base.OnUpdate();
        this.UpdateActions();
    }

    protected override void OnSizeChanged()
    {
        base.OnSizeChanged();
        this.UpdateActions();
    }

    /// <summary>
    /// An empty control used only as a layout layer in greyed mode.
    /// </summary>
    class BlankControl : Control
    {
    }

    /// <summary>
    /// Mutable description of one button; its properties are read only when an ActionButton is
    /// built from it.
    /// </summary>
    public class ActionItem
    {
        public ActionItem(string label, object data, bool important, bool gold, bool flash)
        {
            Label = label;
            Data = data;
            Important = important;
            Gold = gold;
            Flash = flash;
        }

        public string Label { get; set; }
        public object Data { get; set; }
        public bool Important { get; set; }
        public bool Gold { get; set; }
        public bool Flash { get; set; }
        public bool Inactive { get; set; }
        public bool Greyed { get; set; }
    }

    class ActionButton : Label
    {
        private readonly bool flash;
        private readonly Color originalColour;
        public ActionButton(ActionItem item)
        {
            this.Text = item.Label;
            this.Tag = item.Data;
            this.Padding = new Padding(MARGIN / 2, 0, MARGIN / 2, 0);
            // Important items use white and a size-32 font, others light grey and size 22. Gold
            // overrides the colour in both cases, and Inactive or Greyed overrides any colour with
            // translucent grey.
            if (item.Important)
            {
                ForeColor = item.Gold ? Color.Gold : Color.White;
                this.Font = Appearances.SongStd.Regular(16 * 2);
            }
            else
            {
                ForeColor = item.Gold ? Color.Gold : new Color(200, 200, 200);
                this.Font = Appearances.SongStd.Regular(11 * 2);
            }
            if (item.Inactive || item.Greyed)
                ForeColor = new Color(100, 100, 100, 100);
            // Captured after greying, so a flashing greyed button blinks between the grey and a
            // fainter grey.
            originalColour = this.ForeColor;

            // Width is the measured label plus MARGIN of padding in total, 13.5 on each side.
            var textWidth = this.Font.MeasureText(item.Label) + this.Padding.LeftRight;
            Size = new Size(textWidth, BUTTON_HEIGHT);        
            flash = item.Flash;
        }

        protected override void OnFrame(float time)
        {
            base.OnFrame(time);

            if (flash)
            {
                // Full colour in the first half of each second of World.Time and 0.3 alpha in the
                // second half: 3.2 gives full colour, 3.7 the faded one.
                if (World.Time % 1f <0.5f)
                {
                    this.ForeColor = originalColour;
                }
                else
                {
                    this.ForeColor = originalColour.Alpha(0.3f);
                }
            }
        }
    }
}
