/*
 * Shows XP reward notices one at a time, each with an icon, an amount and a description. Add makes
 * the first reward the current item and queues the rest. OnFrame keeps an item at full alpha for 5
 * seconds, fades it over 1 second, then takes the next one from the queue. Draw runs on create and
 * on update. It adds the icon at the current alpha, fills the labels, and hides them all when no
 * item is current. SetCp sets a coin label on its own, but Draw decides when that label is
 * visible.
 */
using System.Collections.Concurrent;

using BelroTo.Mod.Battlegrounds.Logic;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod.Gui1.Controls.Hud
{
    internal class XpStatus : Control
    {
        /// <summary>
        /// One queued reward: its type and XP amount.
        /// </summary>
        private class Item
        {
            public Item(Battlegrounds.Logic.Battlegrounds.XpRewards type, int amount)
            {
                Type = type;
                Amount = amount;
            }

            public Battlegrounds.Logic.Battlegrounds.XpRewards Type { get; set; }
            public int Amount { get; set; }
        }

        /// <summary>
        /// Rewards waiting behind the current one, shown in arrival order.
        /// </summary>
        private readonly ConcurrentQueue<Item> _queue = new ConcurrentQueue<Item>();

        /// <summary>
        /// Alpha of the last draw: 1 during display, falling to 0 while fading.
        /// </summary>
        public float CurrentAlpha;

        private Item _item;
        /// <summary>
        /// Seconds since the current phase began; it goes back to 0 at each phase change.
        /// </summary>
        private float _timer;
        /// <summary>
        /// True during the fade phase and false during the full-alpha display phase.
        /// </summary>
        private bool _removing;

        private const float WIDTH = 404;
        private const float HEIGHT = 104;
        private const float DISPLAY_SECONDS = 5.0f;
        private const float FADEOUT_SECONDS = 1.0f;

        /// <summary>
        /// Add ignores rewards of this type.
        /// </summary>
        private const Battlegrounds.Logic.Battlegrounds.XpRewards DEFAULT_REWARD = Battlegrounds.Logic.Battlegrounds.XpRewards.Default;

        private const string _materialPath = @"/mod/ui/hud/status/xp/";

        private static Material _materialReason = Assets.Get<Material>($@"{_materialPath}reason/default");

        private global::BelroTo.Sdk.Gui.Label _labelXp;
        private global::BelroTo.Sdk.Gui.Label _labelDescription;
        private global::BelroTo.Sdk.Gui.Label _labelCp;

        public XpStatus()
        {
            Size = new Size(WIDTH, HEIGHT);

            _labelXp = new global::BelroTo.Sdk.Gui.Label();
            _labelXp.Font = Appearances.SongStd.Regular(50);
            _labelXp.ForeColor = Color.White;
            _labelXp.TextAlign = global::BelroTo.Sdk.Gui.Alignment.RightBottom;
            // The XP and description labels are right-aligned in a box from x 114 to 404, which is
            // the control width.
            _labelXp.Position = new Point(114, 40);
            _labelXp.Size = new Size(290, 40);
            _labelXp.Visible = false;

            _labelCp = new global::BelroTo.Sdk.Gui.Label();
            _labelCp.Font = Appearances.SongStd.Regular(50);
            _labelCp.ForeColor = Color.Gold;
            _labelCp.TextAlign = global::BelroTo.Sdk.Gui.Alignment.RightBottom;
            _labelCp.Position = new Point(274, 40);
            _labelCp.Size = new Size(290, 40);
            _labelCp.Visible = false;

            _labelDescription = new global::BelroTo.Sdk.Gui.Label();
            _labelDescription.Font = Appearances.SongStd.Regular(20);
            _labelDescription.ForeColor = Color.White;
            _labelDescription.TextAlign = global::BelroTo.Sdk.Gui.Alignment.RightBottom;
            _labelDescription.Position = new Point(114, 20);
            _labelDescription.Size = new Size(290, 20);
            _labelDescription.Visible = false;

            Children.Add(_labelXp, _labelDescription, _labelCp);
        }

        /// <summary>
        /// Marks the label visible, but Draw hides it again while no item is current. Zero clears
        /// the text. Example: 5 gives "+ 5 Coins" and 1 gives "+ 1 Coin".
        /// </summary>
        public void SetCp(int amount)
        {
            _labelCp.Visible = true;

            if (amount == 0)
            {
                _labelCp.Text = "";

                return;
            }

            string currencyName = amount == 1 ? "Coin" : "Coins";

            _labelCp.Text = $"{(amount >= 0 ? "+" : "-")} {amount} " + currencyName;
        }

        /// <summary>
        /// The first reward shows at once; later ones wait in the queue until OnFrame finishes the
        /// current one.
        /// </summary>
        public void Add(Battlegrounds.Logic.Battlegrounds.XpRewards type, int amount)
        {
            if (type == DEFAULT_REWARD)
            {
                return;
            }

            if (_item == null)
            {
                _item = new Item(type, amount);
            }
            else
            {
                _queue.Enqueue(new Item(type, amount));
            }

            Invalidate(false);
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
            // With no current item every label is hidden, the coin label included.
            if (_item == null)
            {
                _labelCp.Visible = _labelXp.Visible = _labelDescription.Visible = false;

                return;
            }

            float alpha = 1.0f;

            if (_removing)
            {
                // Alpha falls linearly during the fade. Example: _timer 0.25 gives timeLeft 0.75,
                // so alpha is 0.75, which becomes byte 191.
                float timeLeft = FADEOUT_SECONDS - _timer;
                alpha =  timeLeft > 0 ? timeLeft / FADEOUT_SECONDS : 0;
            }

            CurrentAlpha = alpha;
            // The icon is drawn as a HEIGHT by HEIGHT square at the control's origin.
            ControlContainer.AddPart(_materialReason, Color.White.Alpha((byte) (255 * alpha)), 0, 0, HEIGHT, HEIGHT, 0, 0, false, false, ScaleFactor);

            // Example: amount 50 gives "+ 50 XP".
            _labelXp.Text = $"{(_item.Amount >= 0 ? "+" : "-")} {_item.Amount} XP";

            // Known types get a fixed sentence. Disruption and Default keep whatever text was
            // there before. Any other value shows its enum name.
            switch (_item.Type)
            {
                case Battlegrounds.Logic.Battlegrounds.XpRewards.Kill:
                    _labelDescription.Text = "You killed someone.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.SoloKill:
                    _labelDescription.Text = "You killed someone single-handedly.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.Vicinity:
                    _labelDescription.Text = "You were close to action.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.Assist:
                    _labelDescription.Text = "You assisted in killing someone.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.FlagActivated:
                    _labelDescription.Text = "You helped with capturing the flag.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.FlagCaptured:
                    _labelDescription.Text = "You helped with taking the area.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.RoundWon:
                    _labelDescription.Text = "You won the round.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.RoundPlayed:
                    _labelDescription.Text = "You played a round.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.BattleWon:
                    _labelDescription.Text = "You won the battle.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.BattlePlayed:
                    _labelDescription.Text = "You played a battle.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.FirstStageWon:
                    _labelDescription.Text = "You successfully captured the flag.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.ShieldBreaker:
                    _labelDescription.Text = "You have broken the enemy's shield.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.Headshot:
                    _labelDescription.Text = "Headshot!";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.DailyWin:
                    _labelDescription.Text = "First win of the day!";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.DuelParticipation:
                    _labelDescription.Text = "You participated in duel.";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.VoluntaryTeamSwap:
                    _labelDescription.Text = "You volunteered for team swap";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.BotWavesRound:
                    _labelDescription.Text = "You defeated a wave of bots!";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.BotWavesMVP:
                    _labelDescription.Text = "You were MVP in a wave of bots!";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.Chest:
                    _labelDescription.Text = "You looted a Chest!";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.CompleteTutorial:
                    _labelDescription.Text = "You completed a Tutorial!";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.Sharpshooter:
                    _labelDescription.Text = "You completed the Sharpshooting Challenge!";
                    break;
                case Battlegrounds.Logic.Battlegrounds.XpRewards.Disruption:
                case Battlegrounds.Logic.Battlegrounds.XpRewards.Default:
                    break;
                default:
                    _labelDescription.Text = _item.Type.ToString();
                    break;
            }

            // Labels fade together with the icon.
            _labelXp.ForeColor = _labelDescription.ForeColor = Color.White.Alpha((byte) (255 * alpha));
            _labelCp.ForeColor = Color.Gold.Alpha((byte) (255 * alpha));

            _labelCp.Visible = _labelXp.Visible = _labelDescription.Visible = true;
        }

        /// <summary>
        /// Runs two phases per item: display until _timer passes 5 seconds, then fade until it
        /// passes 1 more second. An item stays about 6 seconds in all.
        /// </summary>
        protected override void OnFrame(float time)
        {
            base.OnFrame(time);

            if (_item == null)
            {
                return;
            }

            _timer += time;

            if (_removing)
            {
                // After the fade the next queued reward becomes current, or none if the queue is
                // empty. The timer restarts so the next item gets its full display time.
                if (_timer > FADEOUT_SECONDS)
                {
                    if (!_queue.TryDequeue(out _item))
                    {
                        _item = null;
                    }

                    _timer = 0;
                    _removing = false;
                }

                // Redraws every fading frame so the alpha updates. The display phase needs no
                // redraw because it stays at full alpha.
                Invalidate(false);
            }
            else
            {
                if (_timer > DISPLAY_SECONDS)
                {
                    _timer = 0;
                    _removing = true;
                }
            }
        }
    }
}
