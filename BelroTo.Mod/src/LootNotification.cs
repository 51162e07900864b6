/*
 * A full-screen chest reward screen. ShowScreen adds one LootPopup for each positive reward field,
 * lays the popups out on a circle and subscribes UpdateAnimations to frame start. UpdateAnimations
 * fades the backdrop in over FADE_TIME, then reveals one popup every POPUP_DELAY with a money
 * sound, and shows the DONE button once all are revealed. The button calls HideScreen, which
 * removes and clears the popups, raises OnWindowDismissed, hides the control and passes false for
 * the same frame handler. Popups are cleared only in HideScreen, so a second ShowScreen without it
 * appends to the existing list.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common;
using BelroTo.Mod.Gui1;
using BelroTo.Mod.Systems.Barracks;

namespace BelroTo.Mod
{
    public class LootNotification : Control
    {
        private const float FADE_TIME = 0.5f;
        private const float POPUP_DELAY = 0.1f;

        public VoidEventHandler OnWindowDismissed;

        private Button _dismissButton;

        private List<LootPopup> _lootPopups = new List<LootPopup>();
        private Control inner;

        private float start_time;
        private float last_popup;
        private int popup_index;
        
        public LootNotification(int depth = 10)
        {
            Size = new Size(UI.Size.X, UI.Size.Y);
            Anchor = AnchorStyle.All;
            inner = this;
            // Builds a chain of depth nested fill-docked panels; inner ends at the innermost one,
            // which receives the backdrop colour, the button and the popups. With depth 0, inner
            // stays this control.
            for (int i = 0; i < depth; i++)
            {
                var subpanel = new Panel();
                subpanel.Dock = DockStyle.Fill;
                // For nice scaled UI auto-squish
                inner.Size = Size;

                inner.Children.Add(subpanel);

                inner = subpanel;

            }
            inner.BackColor = Color.Black.Alpha(128);

            _dismissButton = new Button(Appearances.HudButtonSmall);
            _dismissButton.Size = new Size(250, 75);
            _dismissButton.Position = new Point((UI.Size.X - _dismissButton.Size.Width) / 2, (UI.Size.Y - _dismissButton.Size.Height) / 2);
            _dismissButton.Anchor = AnchorStyle.None;
            _dismissButton.Text = "DONE";
            _dismissButton.Font = Appearances.SongStd.Regular(20);
            _dismissButton.ForeColor = new Color(255, 255, 255, 255);
            _dismissButton.TextSizing = TextSizing.Shrink;
            _dismissButton.TextAlign = Alignment.MiddleCenter;
            _dismissButton.Click += (sender) =>
            {
                HideScreen();
            };
            inner.Children.Add(_dismissButton, Alignment.Center);
        }

        public void UpdateAnimations(float time)
        {
            // For the first FADE_TIME seconds after ShowScreen, delta runs from 0 to 1 and Alpha
            // gets delta * 0.5. For example, 0.25 s in gives delta 0.5 and Alpha(0.25).
            if (start_time + FADE_TIME > World.Time)
            {
                var delta = ((float)World.Time - start_time) / FADE_TIME;
                inner.BackColor = Color.Black.Alpha(delta * 0.5f);
            } 
            else
            {
                // last_popup starts at the ShowScreen time, so the first popup appears on the
                // first frame after the fade, because at least 0.5 s > POPUP_DELAY has passed.
                if (World.Time - last_popup > POPUP_DELAY)
                {
                    if (popup_index < _lootPopups.Count)
                    {
                        _lootPopups[popup_index].ShowPopup();
                        last_popup = (float)World.Time;
                        popup_index++;
                        // Play sound for mon total
                        SoundSystem.PlaySoundEvent(SoundRules.SoundRuleDict["_earn_money"].GetSound());
                    }
                    else
                    {
                        // After the last popup, this branch runs on every frame once POPUP_DELAY
                        // has elapsed, because last_popup no longer advances.
                        _dismissButton.Visible = true;
                    }
                }
            }
        }

        public void ShowScreen(ChestRewardsDto rewards)
        {
            Visible = true;
            // Resets the fade and reveal timers so UpdateAnimations starts again from the fade.
            start_time = (float)World.Time;
            last_popup = (float)World.Time;
            popup_index = 0;

            if (rewards.CP > 0)
            {
                _lootPopups.Add(new LootPopup(LootType.Gold, rewards.CP, "", Rarity.Common));
            }
            if (rewards.XP > 0)
            {
                _lootPopups.Add(new LootPopup(LootType.XP, rewards.XP, "", Rarity.Common));
            }
            if (rewards.Troops > 0)
            {
                _lootPopups.Add(new LootPopup(LootType.Troops, rewards.Troops, "", Rarity.Common));
            }
            if (rewards.RespecItems > 0)
            {
                _lootPopups.Add(new LootPopup(LootType.Masterwort, rewards.RespecItems, "", Rarity.Common));
            }
            if (rewards.NumberOfItems > 0)
            {
                // If no unlockable item matches the id, the popup gets an empty name and Common
                // rarity.
                var item = BarracksSystem.Instance.UnlockableItems.Where(a => rewards.UnlockableItemId == a.Id).FirstOrDefault();
                var itemName = item?.Name ?? "";

                _lootPopups.Add(new LootPopup(LootType.Item, rewards.NumberOfItems, itemName, item != null ? GetItemRarity(item) : Rarity.Common));
            }

            // Do a circle
            var lpCount = _lootPopups.Count;
            for (int i = 0; i < lpCount; i++)
            {
                // 360 / lpCount is integer division, so the spacing is a whole number of degrees
                // starting at 180. For example, 3 popups sit at 180, 300 and 420 degrees, and 7
                // popups are spaced 51 degrees apart. With no rewards the loop body never runs, so
                // the division never sees zero.
                var angle = Mathf.Radians(180 + i * (360 / lpCount));
                var dist = (int)Mathf.Round(200 * ScaleFactor);
                // The radius is 3 * dist, which is 600 * ScaleFactor rounded. At 180 degrees, hor
                // is 0 and ver is -3 * dist.
                var hor = dist * 3 * Mathf.Sin(angle);
                var ver = dist * 3 * Mathf.Cos(angle);
                inner.Children.Add(_lootPopups[i], Alignment.Center, new Padding(0,ver,hor,0));
                // Hidden until UpdateAnimations calls ShowPopup on it in list order.
                _lootPopups[i].Visible = false;
            }

            _dismissButton.Visible = false;
            BattleEvent.GameFrameStarted(UpdateAnimations);
        }

        /// <summary>
        /// Threshold -2 maps to Mythic. Any other value below 10, including other negatives, maps
        /// to Common; 10 to 19 maps to Rare; 20 and above maps to Epic. For example, 15 gives Rare.
        /// </summary>
        private Rarity GetItemRarity(UnlockableItemDto item)
        {
            var rarity = Rarity.Common;
            if (item.Threshold == -2)
            {
                rarity = Rarity.Mythic;
            } else if (item.Threshold < 10) 
            {
                rarity = Rarity.Common;
            } 
            else if (item.Threshold < 20) 
            {
                rarity = Rarity.Rare;
            } 
            else
            {
                rarity = Rarity.Epic;
            }
            return rarity;
        }

        public void HideScreen()
        {
            // The popups are removed from inner before the list is cleared, so they are not left
            // attached to the screen.
            foreach (LootPopup lp in _lootPopups)
            {
                inner.Children.Remove(lp);
            }
            _lootPopups.Clear();
            // Call dismissed if there is a method that handles it
            OnWindowDismissed?.Invoke();
            Visible = false;
            BattleEvent.GameFrameStarted(UpdateAnimations, false);
        }
    }
}
