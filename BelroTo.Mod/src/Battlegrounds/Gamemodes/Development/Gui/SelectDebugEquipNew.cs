/*
 * Builds a window for picking debug equipment separately for the player and for a bot, and reports
 * the picks through the Selected event. The constructor lays out two rows, one per side, each with
 * a weapon column, an offhand column and six armour columns. It wires every item button to one of
 * three selection handlers, with the side captured as a flag. The handlers keep the picks in
 * private fields and recolour buttons: weapons and offhands are stored as list positions, with -1
 * meaning none, and armour as a list of machine names that is null when empty. Clicking Done hides
 * the control and raises Selected with all six values.
 */
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk;
using BelroTo.Sdk.Internals;
using BelroTo.Mod.Gui1;

namespace BelroTo.Mod.Battlegrounds.Gamemodes.Development.Gui
{
    class SelectDebugEquipNew : Control
    {
        /// <summary>
        /// Receives the final picks. Weapon and offhand are positions in
        /// OrderedItems.AvailableWeapons and OrderedItems.AvailableShield, or -1 when nothing is
        /// chosen. Each equipment list holds machine names, or is null when that side has no armour
        /// picked.
        /// </summary>
        public delegate void EquipmentListEventHandler(int myWeapon, int myOffhand, List<string> myEquipment, int botWeapon, int botOffhand, List<string> botEquipment);

        /// <summary>
        /// Raised only from SelectDone, after the control has been hidden. The lists passed are the
        /// fields themselves, not copies.
        /// </summary>
        public event EquipmentListEventHandler Selected;

        /// <summary>
        /// Player-side picks. -1 means no weapon or offhand. _myEquipment stays null until the
        /// first armour click and goes back to null once emptied.
        /// </summary>
        int _myWeapon;
        int _myOffhand;
        List<string> _myEquipment;

        /// <summary>
        /// Bot-side picks, kept by the same rules as the player fields above.
        /// </summary>
        int _botWeapon;
        int _botOffhand;
        List<string> _botEquipment;

        /// <summary>
        /// Weapon and offhand buttons are tracked per side so a handler can clear every highlight
        /// in that column before marking the new pick. Armour buttons are not kept in any list.
        /// </summary>
        private List<Button> _weaponButtonsPlayer;

        private List<Button> _weaponButtonsBot;

        private List<Button> _offhandButtonsPlayer;

        private List<Button> _offhandButtonsBot;

        /// <summary>
        /// Read only while the constructor creates the buttons. Setting it in an object
        /// initializer, which runs after the constructor, or at any later time leaves existing
        /// buttons unchanged.
        /// </summary>
        public Appearance ButtonAppearance = Appearances.TextBox;

        /// <summary>
        /// Read at click time, so a change affects only highlights made afterwards.
        /// </summary>
        public Color SelectedColour = Color.Goldenrod.Alpha(0.25f);

        /// <summary>
        /// The control is 40 larger than these in each direction, giving 1190 by 800.
        /// </summary>
        public const float WIDTH = 1150;
        public const float HEIGHT = 760;
        /// <summary>
        /// Horizontal offset of each side's row inside the main panel.
        /// </summary>
        private const float CONTENT_MARGIN = 20;

        public SelectDebugEquipNew()
        {
            // -1 marks no selection. Any real pick is 0 or greater because it is a list position.
            _myWeapon = -1;
            _myOffhand = -1;

            _botWeapon = -1;
            _botOffhand = -1;

            _weaponButtonsPlayer = new List<Button>();
            _weaponButtonsBot = new List<Button>();

            _offhandButtonsPlayer = new List<Button>();
            _offhandButtonsBot = new List<Button>();

            ControlStyle = Appearances.WindowThinBorderWithBar;
            Size = new Size(WIDTH + 40, HEIGHT + 40);

            FlowLayoutPanel mainContent = new FlowLayoutPanel();
            mainContent.Size = new Size(WIDTH, 800);
            mainContent.FlowDirection = FlowDirection.LeftToRight;

            // Two passes build identical rows: j = 0 for the player and j = 1 for the bot.
            // Everything the click handlers capture in a pass belongs to that side.
            for (var j = 0; j < 2; j++)
            {
                FlowLayoutPanel content = new FlowLayoutPanel();
                content.Size = new Size(WIDTH, 380);
                // With HEIGHT 760, the player row sits at y 0 and the bot row at y 380, directly
                // below the 380-high player row.
                content.Position = new Point(CONTENT_MARGIN, j * HEIGHT / 2);
                content.FlowDirection = FlowDirection.TopToBottom;

                mainContent.Children.Add(content);

                // Declared inside the loop, so each pass's lambdas capture their own value and bot
                // buttons never write player fields.
                var isBot = j == 1;

                // Used only to build the column header text.
                var prefix = isBot ? "Bot " : "My ";

                #region Weapons

                var categoryWeapon = new FlowLayoutPanel();
                categoryWeapon.FlowDirection = FlowDirection.LeftToRight;
                categoryWeapon.Size = new Size(160, 360);
                categoryWeapon.Dock = DockStyle.Left;
                content.Children.Add(categoryWeapon);

                categoryWeapon.Children.Add(new Label()
                {
                    Text = $"{prefix}Weapon",
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(25),
                    Size = new Size(160, 50),
                    Dock = DockStyle.Left,
                    TextSizing = TextSizing.StayOnOneLineDontShrink
                });
                // Buttons are created in list order, so a button's position in
                // _weaponButtonsPlayer or _weaponButtonsBot equals the index it reports.
                for(var wi = 0; wi < OrderedItems.AvailableWeapons.Count; wi++)
                {
                    var weapon = OrderedItems.AvailableWeapons[wi];
                    // Per-iteration copy of the loop counter. A for loop has one shared counter,
                    // so a lambda capturing wi directly would see its final value, the list count,
                    // on every click.
                    var i = wi;

                    var weaponButton = new Button(ButtonAppearance);
                    weaponButton.Size = new Size(160, 30);
                    weaponButton.Text = GetMachineName(weapon);
                    weaponButton.TextSizing = TextSizing.SizeToFit;
                    // The stored value is the position in AvailableWeapons, not the int key of the
                    // item's pair.
                    weaponButton.Tag = i;
                    weaponButton.Click += sender => SelectWeapons(sender, i, isBot);

                    // Each button goes into its side's list so SelectWeapons can reset that whole
                    // column.
                    if (isBot)
                    {
                        _weaponButtonsBot.Add(weaponButton);
                    }
                    else
                    {
                        _weaponButtonsPlayer.Add(weaponButton);
                    }
                    categoryWeapon.Children.Add(weaponButton);
                }

                #endregion

                #region OffHands

                var categoryOffHand = new FlowLayoutPanel();
                categoryOffHand.FlowDirection = FlowDirection.LeftToRight;
                categoryOffHand.Size = new Size(160, 360);
                categoryOffHand.Dock = DockStyle.Left;
                content.Children.Add(categoryOffHand);

                categoryOffHand.Children.Add(new Label()
                {
                    Text = $"{prefix}OffHand",
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(25),
                    Size = new Size(160, 50),
                    Dock = DockStyle.Left,
                    TextSizing = TextSizing.StayOnOneLineDontShrink
                });
                // Same scheme as the weapons: positions in AvailableShield become the offhand
                // pick.
                for (var wi = 0; wi < OrderedItems.AvailableShield.Count; wi++)
                {
                    var equipment = OrderedItems.AvailableShield[wi];
                    // Copied for the same closure reason as in the weapon loop.
                    var i = wi;

                    var equipmentButton = new Button(ButtonAppearance);
                    equipmentButton.Size = new Size(160, 30);
                    equipmentButton.Text = GetMachineName(equipment);
                    equipmentButton.TextSizing = TextSizing.SizeToFit;
                    equipmentButton.Tag = i;
                    equipmentButton.Click += sender => SelectOffhands(sender, i, isBot);

                    if (isBot)
                    {
                        _offhandButtonsBot.Add(equipmentButton);
                    }
                    else
                    {
                        _offhandButtonsPlayer.Add(equipmentButton);
                    }
                    categoryOffHand.Children.Add(equipmentButton);
                }

                #endregion

                #region Body Clothing

                var categoryBodyClothing = new FlowLayoutPanel();
                categoryBodyClothing.FlowDirection = FlowDirection.LeftToRight;
                categoryBodyClothing.Margin = new Padding(5, 0, 0, 5);
                categoryBodyClothing.Size = new Size(160, 360);
                categoryBodyClothing.Dock = DockStyle.Left;
                content.Children.Add(categoryBodyClothing);

                categoryBodyClothing.Children.Add(new Label()
                {
                    Text = $"{prefix}Body clothing",
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(25),
                    Size = new Size(140, 50),
                    Dock = DockStyle.Left,
                    TextSizing = TextSizing.StayOnOneLineDontShrink
                });
                // Distinct drops repeated entries, so an item shows one button. Unlike weapons and
                // offhands, armour is identified by machine name rather than by position.
                foreach (var equipment in OrderedItems.AvailableBodyClothing.Distinct())
                {
                    var equipmentButton = new Button(ButtonAppearance);
                    equipmentButton.Text = GetMachineName(equipment);
                    equipmentButton.Size = new Size(160, 30);
                    equipmentButton.Tag = equipment;
                    // All six armour columns share SelectEquipment and differ only in the
                    // RandomItems list passed here. A new pick replaces the first name already
                    // held for this side that appears in that list.
                    equipmentButton.Click += sender => SelectEquipment(sender, GetMachineName(equipment), isBot, RandomItems.AvailableBodyClothing);
                    categoryBodyClothing.Children.Add(equipmentButton);
                }

                #endregion

                #region Body Padded

                var categoryBodyPadded = new FlowLayoutPanel();
                categoryBodyPadded.FlowDirection = FlowDirection.LeftToRight;
                categoryBodyPadded.Margin = new Padding(5, 0, 0, 5);
                categoryBodyPadded.Size = new Size(160, 360);
                categoryBodyPadded.Dock = DockStyle.Left;
                content.Children.Add(categoryBodyPadded);

                categoryBodyPadded.Children.Add(new Label()
                {
                    Text = $"{prefix}Body Padded",
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(25),
                    Size = new Size(140, 50),
                    Dock = DockStyle.Left,
                    TextSizing = TextSizing.StayOnOneLineDontShrink
                });
                foreach (var equipment in OrderedItems.AvailableBodyPadded.Distinct())
                {
                    var equipmentButton = new Button(ButtonAppearance);
                    equipmentButton.Text = GetMachineName(equipment);
                    equipmentButton.Size = new Size(160, 30);
                    equipmentButton.Tag = equipment;
                    // A padded click swaps out only a held name found in AvailableBodyPadded.
                    // Names held from other lists stay.
                    equipmentButton.Click += sender => SelectEquipment(sender, GetMachineName(equipment), isBot, RandomItems.AvailableBodyPadded);
                    categoryBodyPadded.Children.Add(equipmentButton);
                }

                #endregion

                #region Body Mail

                var categoryBodyMail = new FlowLayoutPanel();
                categoryBodyMail.FlowDirection = FlowDirection.LeftToRight;
                categoryBodyMail.Margin = new Padding(5, 0, 0, 5);
                categoryBodyMail.Size = new Size(160, 360);
                categoryBodyMail.Dock = DockStyle.Left;
                content.Children.Add(categoryBodyMail);

                categoryBodyMail.Children.Add(new Label()
                {
                    Text = $"{prefix}Body Mail",
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(25),
                    Size = new Size(140, 50),
                    Dock = DockStyle.Left,
                    TextSizing = TextSizing.StayOnOneLineDontShrink
                });
                foreach (var equipment in OrderedItems.AvailableBodyMail.Distinct())
                {
                    var equipmentButton = new Button(ButtonAppearance);
                    equipmentButton.Text = GetMachineName(equipment);
                    equipmentButton.Size = new Size(160, 30);
                    equipmentButton.Tag = equipment;
                    // The category check uses the RandomItems list, while the button set comes
                    // from the OrderedItems list.
                    equipmentButton.Click += sender => SelectEquipment(sender, GetMachineName(equipment), isBot, RandomItems.AvailableBodyMail);
                    categoryBodyMail.Children.Add(equipmentButton);
                }

                #endregion

                #region Body Top

                var categoryBodyTop = new FlowLayoutPanel();
                categoryBodyTop.FlowDirection = FlowDirection.LeftToRight;
                categoryBodyTop.Margin = new Padding(5, 0, 0, 5);
                categoryBodyTop.Size = new Size(160, 360);
                categoryBodyTop.Dock = DockStyle.Left;
                content.Children.Add(categoryBodyTop);

                categoryBodyTop.Children.Add(new Label()
                {
                    Text = $"{prefix}Body Top",
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(25),
                    Size = new Size(140, 50),
                    Dock = DockStyle.Left,
                    TextSizing = TextSizing.StayOnOneLineDontShrink
                });
                foreach (var equipment in OrderedItems.AvailableBodyTop.Distinct())
                {
                    var equipmentButton = new Button(ButtonAppearance);
                    equipmentButton.Text = GetMachineName(equipment);
                    equipmentButton.Size = new Size(160, 30);
                    equipmentButton.Tag = equipment;
                    // Tag holds the whole pair, but the handler and the event use only the machine
                    // name.
                    equipmentButton.Click += sender => SelectEquipment(sender, GetMachineName(equipment), isBot, RandomItems.AvailableBodyTop);
                    categoryBodyTop.Children.Add(equipmentButton);
                }

                #endregion

                #region Leg Armor

                var categoryLegArmor = new FlowLayoutPanel();
                categoryLegArmor.FlowDirection = FlowDirection.LeftToRight;
                categoryLegArmor.Margin = new Padding(5, 0, 0, 5);
                categoryLegArmor.Size = new Size(160, 360);
                categoryLegArmor.Dock = DockStyle.Left;
                content.Children.Add(categoryLegArmor);

                categoryLegArmor.Children.Add(new Label()
                {
                    Text = $"{prefix}Leg Armor",
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(25),
                    Size = new Size(140, 50),
                    Dock = DockStyle.Left,
                    TextSizing = TextSizing.StayOnOneLineDontShrink
                });
                foreach (var equipment in OrderedItems.AvailableLegArmor.Distinct())
                {
                    var equipmentButton = new Button(ButtonAppearance);
                    equipmentButton.Text = GetMachineName(equipment);
                    equipmentButton.Size = new Size(160, 30);
                    equipmentButton.Tag = equipment;
                    // Leg armour follows the same replace-or-toggle rule as the body columns.
                    equipmentButton.Click += sender => SelectEquipment(sender, GetMachineName(equipment), isBot, RandomItems.AvailableLegArmor);
                    categoryLegArmor.Children.Add(equipmentButton);
                }

                #endregion

                #region Head Armor

                var categoryHeadArmor = new FlowLayoutPanel();
                categoryHeadArmor.FlowDirection = FlowDirection.LeftToRight;
                categoryHeadArmor.Margin = new Padding(5, 0, 0, 5);
                categoryHeadArmor.Size = new Size(160, 360);
                categoryHeadArmor.Dock = DockStyle.Left;
                content.Children.Add(categoryHeadArmor);

                categoryHeadArmor.Children.Add(new Label()
                {
                    Text = $"{prefix}Head Armor",
                    ForeColor = Color.White,
                    Font = Appearances.SongStd.Regular(25),
                    Size = new Size(140, 50),
                    Dock = DockStyle.Left,
                    TextSizing = TextSizing.StayOnOneLineDontShrink
                });
                foreach (var equipment in OrderedItems.AvailableHeadArmor.Distinct())
                {
                    var equipmentButton = new Button(ButtonAppearance);
                    equipmentButton.Text = GetMachineName(equipment);
                    equipmentButton.Size = new Size(160, 30);
                    equipmentButton.Tag = equipment;
                    // Head armour is the last column of the row; after it the loop moves on to the
                    // bot row or ends.
                    equipmentButton.Click += sender => SelectEquipment(sender, GetMachineName(equipment), isBot, RandomItems.AvailableHeadArmor);
                    categoryHeadArmor.Children.Add(equipmentButton);
                }

                #endregion
            }

            // Added after both rows, so one Done button serves both sides.
            Button button = new Button(Appearances.HudButtonSmall);
            button.Text = "Done";
            button.Click += sender => SelectDone();
            button.Size = new Size(160, 30);
            mainContent.Children.Add(button, Alignment.BottomRight);

            Children.Add(mainContent);
        }

        /// <summary>
        /// Item lists hold pairs of an int key and a blueprint. Only the blueprint's MachineName is
        /// used, both as button text and as the armour identifier.
        /// </summary>
        private string GetMachineName(KeyValuePair<int, AbstractItemBlueprint> eq)
        {
            return eq.Value.MachineName;
        }

        /// <summary>
        /// Toggles a single weapon pick for one side. Every button in that side's column is cleared
        /// first, so at most one stays highlighted. Clicking the already-chosen position then
        /// unselects it, and any other click selects the new one. Example: with _myWeapon at 2,
        /// clicking position 2 sets it to -1, while clicking position 4 sets it to 4 and highlights
        /// that button.
        /// </summary>
        private void SelectWeapons(Control sender, int i, bool bot)
        {
            if (!bot)
            {
                _weaponButtonsPlayer.ForEach(x => x.BackColor = Color.Transparent);

                if (_myWeapon == i)
                {
                    _myWeapon = -1;
                    sender.BackColor = Color.Transparent;
                }
                else
                {
                    _myWeapon = i;
                    sender.BackColor = SelectedColour;
                }
            }
            else
            {
                // Bot branch, identical in logic but reading and writing only the bot field and
                // bot button list.
                _weaponButtonsBot.ForEach(x => x.BackColor = Color.Transparent);

                if (_botWeapon == i)
                {
                    _botWeapon = -1;
                    sender.BackColor = Color.Transparent;
                }
                else
                {
                    _botWeapon = i;
                    sender.BackColor = SelectedColour;
                }
            }
        }

        /// <summary>
        /// Works like SelectWeapons but on the offhand fields and button lists, so each side holds
        /// at most one offhand position.
        /// </summary>
        private void SelectOffhands(Control sender, int i, bool bot)
        {
            if (!bot)
            {
                _offhandButtonsPlayer.ForEach(x => x.BackColor = Color.Transparent);

                if (_myOffhand == i)
                {
                    _myOffhand = -1;
                    sender.BackColor = Color.Transparent;
                }
                else
                {
                    _myOffhand = i;
                    sender.BackColor = SelectedColour;
                }
            }
            else
            {
                _offhandButtonsBot.ForEach(x => x.BackColor = Color.Transparent);

                if (_botOffhand == i)
                {
                    _botOffhand = -1;
                    sender.BackColor = Color.Transparent;
                }
                else
                {
                    _botOffhand = i;
                    sender.BackColor = SelectedColour;
                }
            }
        }

        /// <summary>
        /// Adds or removes one armour name for a side. A new name displaces the first held name
        /// that belongs to the same category list. The list is created on first use and reset to
        /// null once empty, so Selected gets null rather than an empty list.
        /// </summary>
        void SelectEquipment(Control sender, string i, bool bot, List<string> equipmentCategory)
        {
            if (bot)
            {
                if (_botEquipment == null)
                {
                    _botEquipment = new List<string>();
                }

                // Clicking a name not yet held selects it; clicking a held name unselects it.
                if (!_botEquipment.Contains(i))
                {
                    // FirstOrDefault yields null when no held name is in the category. Example:
                    // holding one name from equipmentCategory and clicking another name from it
                    // leaves only the new name in the list.
                    var existing = _botEquipment.FirstOrDefault(equipmentCategory.Contains);
                    if (existing != null)
                    {
                        _botEquipment.Remove(existing);
                    }

                    // The name is appended only after any same-category name is removed, so the
                    // list never holds both.
                    _botEquipment.Add(i);
                    sender.BackColor = SelectedColour;
                }
                else
                {
                    _botEquipment.Remove(i);
                    sender.BackColor = Color.Transparent;
                }

                // An emptied list is dropped so the event reports no armour as null, matching the
                // state before any click.
                if (_botEquipment.Count == 0)
                {
                    _botEquipment = null;
                }
            } 
            else
            {
                // Player branch mirrors the bot branch, working on _myEquipment instead.
                if (_myEquipment == null)
                {
                    _myEquipment = new List<string>();
                }

                if (!_myEquipment.Contains(i))
                {
                    var existing = _myEquipment.FirstOrDefault(equipmentCategory.Contains);
                    if (existing != null)
                    {
                        _myEquipment.Remove(existing);
                    }

                    _myEquipment.Add(i);
                    sender.BackColor = SelectedColour;
                }
                else
                {
                    _myEquipment.Remove(i);
                    sender.BackColor = Color.Transparent;
                }

                if (_myEquipment.Count == 0)
                {
                    _myEquipment = null;
                }
            }
            
        }

        /// <summary>
        /// The control is hidden before subscribers run. If no handler is attached, the picks are
        /// not passed anywhere.
        /// </summary>
        private void SelectDone()
        {
            Visible = false;
            Selected?.Invoke(_myWeapon, _myOffhand, _myEquipment, _botWeapon, _botOffhand, _botEquipment);
        }
    }
}
