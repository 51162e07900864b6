/*
 * A square reward popup whose text label is built once from the loot type, amount, name and
 * rarity, and whose background icon grows in after ShowPopup. ShowPopup hides the label, records
 * the start time and clears the drawn parts. Each game frame, UpdateAnimations scales the backing
 * over 0.25 seconds and redraws; after that it sets full size and shows the label. Draw adds the
 * backing material for the loot type to the container.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Common;
using System.Collections.Generic;

namespace BelroTo.Mod
{
    public class LootPopup : Control
    {
        public const int SIZE = 300;

        private LootType _lootType;

        //Backgrounds
        public Dictionary<LootType, Material> PrizeBackings = new Dictionary<LootType, Material>()
        {
            { LootType.Gold, (Assets.Get<Material>("mod/ui/icons/rewards/gold_m"))},
            { LootType.XP, (Assets.Get<Material>("mod/ui/icons/rewards/xp_m"))},
            { LootType.Troops, (Assets.Get<Material>("mod/ui/icons/rewards/troops_m"))},
            { LootType.Item, (Assets.Get<Material>("mod/ui/icons/rewards/gear_m"))},
            { LootType.Masterwort, (Assets.Get<Material>("mod/ui/icons/rewards/masterwort_m"))},
        };

        /// <summary>
        /// Current size of the backing, rising from 0 to SIZE during the animation.
        /// </summary>
        private int backing_size = SIZE;
     
        private Label _infoLabel;

        public LootPopup(LootType loot_type, int value, string name = "", Rarity rarity = Rarity.Common)
        {
            SuppressedInput = true;
            Size = new Size(SIZE, SIZE);

            // center label
            _infoLabel = new Label
            {
                Text = "PLACEHOLDER ITEM",
                Size = new Size(SIZE, SIZE / 2),
                Anchor = AnchorStyle.None,
                TextAlign = Alignment.BottomCenter,
                ForeColor = Color.White,
                Visible = true,
                Font = Gui1.Appearances.SongStd.Regular(40),
                SuppressedInput = true,
            };

            switch (loot_type)
            {
                case LootType.Gold:
                    // Example: 1 gives "1 Coin" and 5 gives "5 Coins".
                    _infoLabel.Text = value + " " + (value == 1 ? "Coin" : "Coins");
                    break;
                case LootType.XP:
                    _infoLabel.Text = value + " XP";
                    break;
                case LootType.Item:
                    // A count above one is shown as a number. One item, or zero, shows its
                    // bracketed name coloured by rarity, looked up by the enum's integer value.
                    if (value > 1)
                    {
                        _infoLabel.Text = value + " Items";
                    }
                    else
                    {
                        _infoLabel.Text = "[" + name + "]";
                        _infoLabel.ForeColor = new Color(RewardsManager.RarityColours[(int)rarity].Value);
                    }
                    break;
                case LootType.Troops:
                    // Only values above one get the plural, so 1 reads "1 Troop".
                    _infoLabel.Text = value + " Troop" + (value > 1 ? "s" : "");
                    break;
                case LootType.Masterwort:
                    _infoLabel.Text = value + " Masterwort";
                    break;
            }
            
            _lootType = loot_type;
            Children.Add(_infoLabel);

            BattleEvent.GameFrameStarted(UpdateAnimations);
        }


        /// <summary>
        /// World time when ShowPopup was called. At its default of 0, the else branch runs once
        /// World.Time passes 0.25, so the label stays visible before any show.
        /// </summary>
        private float start_time;
        private float anim_ratio;
        private const float ANIMATION_TIME = 0.25f;

        public void ShowPopup()
        {
            Visible = true;
            _infoLabel.Visible = false;
            start_time = (float)World.Time;

            if (ControlContainer != null)
                ControlContainer.ClearParts();
        }

        private void UpdateAnimations(float time)
        {
            if (start_time + ANIMATION_TIME > World.Time)
            {
                // Example: 0.1 seconds after ShowPopup gives a ratio of 0.4, a backing size of 120
                // and an anim_ratio of 0.4.
                float time_ratio = ((float)World.Time - start_time) / ANIMATION_TIME;
                backing_size = (int)Mathf.Round(SIZE * time_ratio);
                anim_ratio = time_ratio;

                Draw();
            }
            else
            {
                backing_size = SIZE;
                _infoLabel.Visible = true;
            }
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();

            Draw();
        }

        protected override void OnCreate()
        {
            base.OnCreate();

            Draw();
        }

        private void Draw()
        {
            if (ControlContainer != null)
            {
                // A loot type without an entry in PrizeBackings would make this lookup throw. The
                // 40 or 10 argument is chosen by whether ScaleFactor is at least about 1.
                ControlContainer.AddPart(PrizeBackings[_lootType], Color.White, 0f, 1.0f - ScaleFactor <= float.Epsilon ? 40f : 10f, backing_size * ScaleFactor, backing_size * ScaleFactor, 0f, anim_ratio * 0.7f);
            }
        }
    }
}
