/*
 * Drives the info panel shown when a map objective is selected. Open picks a stronghold or generic
 * info view and stores the objective, travel time and fog state; Refresh then rebuilds three
 * action buttons from the objective's attack status, the player's clan stronghold and the need to
 * defend. A raid event controller shows the objective's attack event and is laid out beside the
 * objective every battle frame while the container is visible. Button callbacks open the
 * contribute-to-chest or enlisting dialogs, or start an attack after troop and upkeep checks. The
 * nested ClanChest feeds data-model values to the chest contribution dialog.
 */
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Systems.BattleScheduler;
using BelroTo.Mod.Systems.Clan;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelroTo.Mod.Systems.StrategicMap
{
    class StrategicMapObjectiveInfoController
    {
        /// <summary>
        /// Pairs a scheduler event with the time of its last update.
        /// </summary>
        class EventCacheEntry
        {
            public BattleSchedulerEventDto Event;
            public double LastUpdateTime;
        }

        AbstractObjectiveInfoView infoView;
        StrategicMapObjectiveInfoView objectiveView;
        StrategicMapStrongholdInfoView strongholdView;
        StrategicMapRaidEventView eventView;
        StrategicMapObjectiveButtonsView buttonsView;
        Vector3 objectivePos;
        Panel container;
        NotificationScreen notification;
        MapObjectiveDto currentObjective;
        int currentTravelTime;
        const double eventCacheTime = 30;
        bool signupInProgress;
        bool _fogRevealed;
        public delegate void GetSignUpMessageDelegate(long eventID, bool isAttack, Action<string> onSuccess, Action onError);
        public Action OnInvalidatePlayerLists;
        public GetSignUpMessageDelegate GetSignUpMessage;
        BattleSchedulerController.ShowConfirmationDelegate ShowConfirmation;
        ControlEventHandler initiateAttackCallback;
        StrategicMapDataModel model;
        Dictionary<long, EventCacheEntry> eventCache = new Dictionary<long, EventCacheEntry>();
        long pendingEventRequest = -1;

        ContributeToChestController contributeController;
        StrategicMapEnlistingController enlistController;
        StrategicMapRaidEventController eventController;

        public StrategicMapObjectiveInfoController(GuiManager gui, StrategicMapDataModel m, ControlMouseEventHandler RecordMouseTime, Action<int> onTroopsUpdated)
        {
            model = m;

            // A full-screen container, hidden until Open; Refresh and Update check its Visible
            // flag to decide whether to do any work.
            container = new Panel()
            {
                Size = new Sdk.Gui.Size(UI.Size.X, UI.Size.Y),
                Anchor = AnchorStyle.Top | AnchorStyle.Bottom | AnchorStyle.Left | AnchorStyle.Right,
                Visible = false
            };

            Control parentPanel = container;
            // Builds a chain of five nested fill-docked panels; the views are added to the
            // innermost one.
            for (int i = 0; i < 5; ++i)
            {
                Panel nextPanel = new Panel()
                {
                    Dock = DockStyle.Fill
                };

                parentPanel.Children.Add(nextPanel);
                parentPanel = nextPanel;
            }

            objectiveView = new StrategicMapObjectiveInfoView();
            strongholdView = new StrategicMapStrongholdInfoView();
            contributeController = new ContributeToChestController(ShowNotification, My.Gamemode.NewGui);
            enlistController = new StrategicMapEnlistingController(ShowNotification, My.Gamemode.NewGui, model, onTroopsUpdated, RecordMouseTime);
            eventView = new StrategicMapRaidEventView();
            buttonsView = new StrategicMapObjectiveButtonsView();
            // Mouse down and up events on every view, and on the contribute view, are reported to
            // the caller's RecordMouseTime handler.
            objectiveView.MouseDown += RecordMouseTime;
            strongholdView.MouseDown += RecordMouseTime;
            eventView.MouseDown += RecordMouseTime;
            buttonsView.MouseDown += RecordMouseTime;
            objectiveView.MouseUp += RecordMouseTime;
            strongholdView.MouseUp += RecordMouseTime;
            eventView.MouseUp += RecordMouseTime;
            buttonsView.MouseUp += RecordMouseTime;
            contributeController.GetView().MouseDown += RecordMouseTime;
            contributeController.GetView().MouseUp += RecordMouseTime;
            parentPanel.Children.Add(objectiveView);
            parentPanel.Children.Add(strongholdView);
            parentPanel.Children.Add(eventView);
            parentPanel.Children.Add(buttonsView);
            gui.Add(container);
            // Created hidden; ShowNotification and InitiateAttack display messages through it.
            notification = new NotificationScreen(25)
            {
                Visible = false
            };
            gui.Add(notification);
            // The event controller receives GetAdditionalButton so its view can offer the
            // enlist-to-defend action.
            eventController = new StrategicMapRaidEventController(gui, eventView, buttonsView, model, RecordMouseTime, ShowNotification, container, GetAdditionalButton);

            BattleEvent.BattleFrameStarted(Update);
        }

        public void AddOnJoinBattle(Action<BattleSchedulerEventDto> action)
        {
            eventController.OnJoinBattle += action;
        }

        /// <summary>
        /// Offers enlisting only when the current objective has been marched on and is held by the
        /// player's clan; -2 stands in for a missing occupier's ID. It reads currentObjective, so
        /// Open must have run first. When it returns false, the texts are empty and the action is
        /// null.
        /// </summary>
        private bool GetAdditionalButton(out string additionalButton, out string additionalButtonShort, out ControlEventHandler additionalButtonAction)
        {
            if (currentObjective.Status.MarchedOn &&
                (currentObjective.Status.OccupyingClan?.Id ?? -2) == model.GetStatus().ClanID)
            {
                additionalButton = "ENLIST TROOPS TO DEFEND";
                additionalButtonShort = "ENLIST TROOPS";
                additionalButtonAction = OnEnlistClicked;
                return true;               
            }

            additionalButton = "";
            additionalButtonShort = "";
            additionalButtonAction = null;
            return false;
        }

        private void OnContributeClicked(Control sender)
        {
            // Opens the chest dialog for the occupying clan, with a callback that refreshes the
            // stronghold view's chest display after a contribution; with no occupier, the clicked
            // button is hidden instead.
            if (currentObjective.Status.OccupyingClan != null)
                contributeController.Open(new ClanChest(currentObjective.Status.OccupyingClan.Id, model, () => { strongholdView.UpdateChest(model); }));
            else
                sender.Visible = false;
        }

        private void OnEnlistClicked(Control sender)
        {
            enlistController.Open(currentObjective);
        }

        /// <summary>
        /// InitiateAttack uses this delegate to confirm attacks on marched-on objectives, so it
        /// must be set before such an attack; the enlisting controller receives the same delegate.
        /// </summary>
        public void SetShowConfirmation(BattleSchedulerController.ShowConfirmationDelegate onConfirm)
        {
            ShowConfirmation = onConfirm;
            enlistController.SetShowConfirmation(onConfirm);
        }

        void ShowNotification(string title, string message, Action onClosed)
        {
            // Compares against the looked-up text, so only the insufficient-troops message also
            // asks the model to refresh its data.
            if (message == StringLookup.GetString(StringID.YouHaveInsufficientTroops))
            {
                notification.ShowNotification(title, message, onClosed);
                model.RequestRefresh();
            }
            else notification.ShowNotification(title, message, onClosed);
        }

        public void Open(MapObjectiveDto objective, Vector3 pos, int travelTime, bool fogRevealed)
        {
            currentObjective = objective;
            currentTravelTime = travelTime;
            objectivePos = pos;
            container.Visible = true;
            objectiveView.Visible = false;
            strongholdView.Visible = false;
            // The stronghold view is used for a stronghold that is its occupier's own stronghold,
            // or for any stronghold while fog is not revealed; every other case uses the generic
            // objective view.
            infoView = (objective.Type == MapObjectiveType.Stronghold && (objective.Status.OccupyingClan?.StrongholdID == objective.Id || !fogRevealed)) ? (AbstractObjectiveInfoView)strongholdView : objectiveView;
            _fogRevealed = fogRevealed;
            // A fogged non-stronghold shows no info view, while a fogged stronghold still shows
            // its details.
            if (!fogRevealed && objective.Type != MapObjectiveType.Stronghold)
            {
                infoView.Visible = false;
            }
            else
            {
                infoView.Visible = true;
                infoView.SetDetails(objective, travelTime, model, fogRevealed);
            }
            eventView.Visible = false;
            // The callback fixes travelTime from this call but reads currentObjective when the
            // button is clicked.
            initiateAttackCallback = (Control c) => { InitiateAttack(currentObjective, travelTime); };
            // Refresh runs before Update so the buttons and event view are set before the first
            // layout.
            Refresh();
            Update(0);
        }

        public void Refresh()
        {
            if (!container.Visible)
                return;

            if (infoView.Visible)
                infoView.SetDetails(currentObjective, currentTravelTime, model, _fogRevealed);

            // With a known attack status other than insufficient troops and the fog revealed, only
            // button 3 is shown, carrying the status text.
            if(currentObjective.Status.CanInitiateAttack != StringID.UnknownPleaseCheckItemIsProtected && currentObjective.Status.CanInitiateAttack != StringID.YouHaveInsufficientTroops && _fogRevealed)
            {
                buttonsView.SetActionButton1Text(null);
                buttonsView.SetActionButton2Text(null);
                if (currentObjective.Status.CanInitiateAttack == StringID.YouCanNextInitiateAnAttackOn)
                { 
                    // Days left is 14 minus the owning stronghold's DaysSinceStronghold. For
                    // example, 10 gives "4 days" and 13 gives "1 day"; if any link in the chain is
                    // null, the result is "0 days".
                    int daysLeft = model.GetObjective(currentObjective.StrongholdID)?.Status?.OccupyingClan?.DaysSinceStronghold is int DaysSinceStr ? 14 - DaysSinceStr : 0;
                    buttonsView.SetActionButton3Text(StringLookup.GetString(currentObjective.Status.CanInitiateAttack, daysLeft + " day" + (daysLeft == 1 ? "" : "s")));
                }
                else buttonsView.SetActionButton3Text(StringLookup.GetString(currentObjective.Status.CanInitiateAttack));
                // Only SelectAttack makes the button clickable; any other status is shown as text
                // with no handler.
                if (currentObjective.Status.CanInitiateAttack == StringID.SelectAttack)
                {
                    buttonsView.SetOnActionButton3Clicked(initiateAttackCallback);
                }
                else
                {
                    buttonsView.SetOnActionButton3Clicked(null);
                }
                buttonsView.Visible = true;
            }
            // Might already be in progress with troops we sent, or got enlisted for someone else's battle, etc
            else if (currentObjective.Type == MapObjectiveType.Stronghold && currentObjective.Id == model.GetStatus().ClanStrongholdID)
            {
                // For the player's own stronghold, an army retreating from it gets contribute and
                // enlist on buttons 1 and 2; otherwise only contribute is offered, on button 3.
                if (model.GetStatus().Armies.Any(a => a.Order?.Type == ArmyOrderState.InRetreat && a.Order.StartLocation.ObjectiveID == currentObjective.Id))
                {
                    buttonsView.SetActionButton1Text("ADD TO TREASURY");
                    buttonsView.SetActionButton2Text("ENLIST TROOPS");
                    buttonsView.SetActionButton3Text(null);
                    buttonsView.SetOnActionButton1Clicked(OnContributeClicked);
                    buttonsView.SetOnActionButton2Clicked(OnEnlistClicked);
                }
                else
                {
                    buttonsView.SetActionButton3Text("ADD TO TREASURY");
                    buttonsView.SetActionButton1Text(null);
                    buttonsView.SetActionButton2Text(null);
                    buttonsView.SetOnActionButton3Clicked(OnContributeClicked);
                }
                buttonsView.Visible = true;
            }
            else if (currentObjective.Status.MarchedOn && (currentObjective.Status.OccupyingClan?.Id ?? -2) == model.GetStatus().ClanID)
            {
                // Same condition as GetAdditionalButton: a marched-on objective held by the
                // player's clan.
                buttonsView.SetActionButton3Text("ENLIST TROOPS TO DEFEND");
                buttonsView.SetActionButton1Text(null);
                buttonsView.SetActionButton2Text(null);
                buttonsView.SetOnActionButton3Clicked(OnEnlistClicked);
                buttonsView.Visible = true;
            }
            else
            {
                buttonsView.Visible = false;
            }

            // An AttackEvent ID above zero opens that event in the event controller; otherwise the
            // event controller is closed.
            if (currentObjective.Status.AttackEvent > 0)
                eventController.Open(currentObjective.Status.AttackEvent);
            else
                eventController.Close();
        }

        public bool IsModalDialogOpen()
        {
            // The panel counts as modal while the event controller reports a modal dialog or any
            // of the three sub-dialogs is visible.
            return eventController.IsModalDialogOpen() || contributeController.IsVisible() || enlistController.IsVisible() || enlistController.troopsController.IsVisible();
        }

        void InitiateAttack(MapObjectiveDto objective, int travelTime)
        {
            var status = model.GetStatus();
            // Attacks are refused when the player's available troops are below the objective's
            // minimum army size.
            if (status.PlayerAvailableTroops < objective.CalcMinimumCreateArmyTroops())
            {
                notification.ShowNotification(StringLookup.GetString(StringID.MilitaryOrders137), StringLookup.GetString(StringID.MilitaryOrders138), null);
                return;
            }

            // DateTime.MinValue means no upkeep lockout. A set value is treated as UTC and shown
            // in local time as weekday, day, month name and 24-hour time.
            if (status.UpkeepLockoutUntil != DateTime.MinValue)
            {
                DateTime upkeep = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(status.UpkeepLockoutUntil, DateTimeKind.Utc), TimeZoneInfo.Local);
                notification.ShowNotification("ERROR", StringLookup.GetString(StringID.YourClanCannotSendOrReceiveLordOrMilitary, upkeep.ToString("ddd d MMMM HH:mm")),
                    null);
                return;
            }

            // Opens the army-creation troop dialog with the available-troop count read at the
            // start of this call.
            Action onYes = () => { enlistController.troopsController.OpenForCreateArmy(objective, status.PlayerAvailableTroops, null); };
            // Attacking a marched-on objective needs confirmation, and choosing "NO" does nothing;
            // other objectives go straight to the troop dialog.
            if (objective.Status.MarchedOn)
                ShowConfirmation("CONFIRM", StringLookup.GetString(StringID.YouMayAttackBattleForInProgress),
                    onYes, () => { }, "YES", "NO");
            else 
                onYes();
        }

        /// <summary>
        /// Hiding the container also stops the per-frame layout in Update.
        /// </summary>
        public void Close()
        {
            container.Visible = false;
            contributeController.Close();
            eventController.Close();
        }

        public void Update(float time)
        {
            // The event layout is recomputed every frame, but only while the panel is open.
            if (container.Visible)
            {
                eventController.PerformLayout(objectivePos, infoView);
            }
        }

        /// <summary>
        /// Supplies the chest dialog with values from the data model. Chest, player currency and
        /// upkeep come from the player's status, and only GetClanName and UpdateLocalValues look
        /// the clan up by ID.
        /// </summary>
        public class ClanChest : IClanChestInterface
        {
            int clanID;
            StrategicMapDataModel model;
            Action onContributedAction;

            public ClanChest(int clan, StrategicMapDataModel m, Action onContributed)
            {
                clanID = clan;
                model = m;
                onContributedAction = onContributed;
            }
            public int GetChestCurrency()
            {
                return model.GetStatus().ClanChestCurrency;
            }

            public int GetPlayerCurrency()
            {
                return model.GetStatus().PlayerCurrency;
            }

            public void UpdateLocalValues(int chestAmount, int playerAmount)
            {
                // The new amounts are written and the callback invoked only when the model knows
                // the clan.
                if (model.GetClan(clanID) != null)
                {
                    model.GetStatus().ClanChestCurrency = chestAmount;
                    model.GetStatus().PlayerCurrency = playerAmount;
                    onContributedAction?.Invoke();
                }
            }

            public string GetClanName()
            {
                return model.GetClan(clanID)?.Name;
            }

            public int GetUpkeep()
            {
                return model.GetStatus().ClanUpkeep;
            }

            public int GetClanID()
            {
                return clanID;
            }
        }
    }
}
