/*
 * Shows a details panel for one army on the strategic map, with one contextual action button
 * (retreat, schedule attack or ambush), a raid event panel and a modal popup for creating attacks.
 * Open stores the army and its map position, and Refresh reads the army from the model to pick the
 * button and to open or close the event controller. Update, hooked to each battle frame, keeps the
 * event layout placed at the army. Scheduling opens the create popup directly, while ambushing
 * first goes through a troop picker, with the shared ambushClicked flag telling OnAttackCreated
 * which path it is finishing. Retreat asks for confirmation and then posts a disband request to
 * the master server.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Systems.BattleScheduler;
using BelroTo.Mod.Systems.RaidMode;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using static BelroTo.Sdk.Internals.UI;
using Color = BelroTo.Sdk.Color;
using Panel = BelroTo.Sdk.Gui.Panel;
using Size = BelroTo.Sdk.Gui.Size;

namespace BelroTo.Mod.Systems.StrategicMap
{
    class StrategicMapArmyInfoController
    {
        public StrategicMapArmyInfoView infoView;

        /// <summary>
        /// World position given to Open, used by Update every frame to place the event layout.
        /// </summary>
        private Vector3 armyPos;

        private Panel container;
        /// <summary>
        /// Id of the army being shown, read by every button handler; Retreat reads it when the
        /// server response arrives, not when the request is sent.
        /// </summary>
        private int currentArmy;
        /// <summary>
        /// Target objective of the current army, set by Refresh, so Refresh must run before
        /// OnScheduleClicked or OnAttackCreated use it.
        /// </summary>
        private long objectiveId;
        private StrategicMapDataModel model;


        /// <summary>
        /// Troop count chosen in the picker, kept until OnAmbushCreated builds the ambush army.
        /// </summary>
        private int troopsCreated;
        private Panel createViewContainer;
        private NotificationScreen notification;
        private RaidCreateAttackView createView;
        private RaidCreateAttackController createController;
        /// <summary>
        /// Must be set through SetShowConfirmation before the retreat button is used, since
        /// OnRetreatClicked invokes it.
        /// </summary>
        private BattleSchedulerController.ShowConfirmationDelegate ShowConfirmation;
        private StrategicMapRegimentTroopsController troopsController;
        /// <summary>
        /// True after OnAmbushClicked and false after the retreat or schedule handlers;
        /// OnAttackCreated branches on it.
        /// </summary>
        private bool ambushClicked;
        private StrategicMapRaidEventController eventController;
        private StrategicMapRaidEventView eventView;
        private StrategicMapObjectiveButtonsView buttonsView;

        public StrategicMapArmyInfoController(GuiManager gui,
                                              StrategicMapDataModel m,
                                              ControlMouseEventHandler RecordMouseTime)
        {
            model = m;

            // Screen-sized root that starts hidden; the views sit inside five levels of
            // Fill-docked panels beneath it.
            container = new Panel();
            container.Size = new Size(UI.Size.X, UI.Size.Y);
            container.Anchor = AnchorStyle.All;
            container.Visible = false;

            Control lastContainer = container;
            for (int i = 0; i < 5; i++)
            {
                var newContainer = new Panel();
                newContainer.Dock = DockStyle.Fill;
                lastContainer.Children.Add(newContainer);
                lastContainer = newContainer;
            }


            infoView = new StrategicMapArmyInfoView();
            lastContainer.Children.Add(infoView);


            eventView = new StrategicMapRaidEventView();
            buttonsView = new StrategicMapObjectiveButtonsView();
            // Press and release on the event and button views are reported through
            // RecordMouseTime.
            eventView.MouseDown += RecordMouseTime;
            buttonsView.MouseDown += RecordMouseTime;
            eventView.MouseUp += RecordMouseTime;
            buttonsView.MouseUp += RecordMouseTime;
            lastContainer.Children.Add(eventView);
            lastContainer.Children.Add(buttonsView);

            gui.Add(container);


            //popup create stuff
            createViewContainer = new Panel();
            createViewContainer.Size = new Size(UI.Size.X, UI.Size.Y);
            createViewContainer.Position = new Point(0, 0);
            createViewContainer.Anchor = AnchorStyle.All;
            createViewContainer.Visible = false;
            createViewContainer.MouseDown += RecordMouseTime;
            createViewContainer.MouseUp += RecordMouseTime;
            lastContainer = createViewContainer;
            // Fifteen nested Fill panels; only the innermost gets the half-transparent black
            // backdrop behind the popup.
            for (int i = 0; i < 15; i++)
            {
                var newContainer = new Panel();
                newContainer.Dock = DockStyle.Fill;
                lastContainer.Children.Add(newContainer);
                lastContainer = newContainer;
            }
            lastContainer.BackColor = Color.Black.Alpha(0.5f);

            createView = new RaidCreateAttackView();
            createView.Anchor = AnchorStyle.None;
            createView.Dock = DockStyle.None;
            lastContainer.Children.Add(createView);
            gui.Add(createViewContainer);
            // The view is centred on its parent. This uses createView.Size as it is right after
            // creation, so a later resize will not re-centre it.
            createView.Position = new Point((createViewContainer.Size.Width - createView.Size.Width) * 0.5f, (createViewContainer.Size.Height - createView.Size.Height) * 0.5f);

            notification = new NotificationScreen(25);
            notification.Visible = false;
            gui.Add(notification);

            createController = new RaidCreateAttackController(ShowNotification,
                                      OnAttackCreated,
                                      createView);

            // Closing the create view re-enables overview camera movement and hides its backdrop.
            createController.OnClose = () =>
                                       {
                                           OverviewMapCamera.SetAllowMovement(true);
                                           createViewContainer.Visible = false;
                                       };

            troopsController = new StrategicMapRegimentTroopsController(ShowNotification, gui, m, OnTroopsChosen,
                                                                        RecordMouseTime);


            // The event controller shares the panel and button views and gets GetAdditionalButton,
            // so it can offer the same contextual button; its two labels are overridden here.
            eventController = new StrategicMapRaidEventController(gui, eventView, buttonsView, model, RecordMouseTime,
                                                                  ShowNotification, container, GetAdditionalButton)
                              {
                                  AttackButtonText = "JOIN AMBUSH",
                                  DefendButtonText = "DEFEND"
                              };

            BattleEvent.BattleFrameStarted(Update, true);
        }


        /// <summary>
        /// Handlers are added to the event controller's OnJoinBattle, so each call adds another
        /// subscriber.
        /// </summary>
        public void AddOnJoinBattle(Action<BattleSchedulerEventDto> action)
        {
            eventController.OnJoinBattle += action;
        }

        /// <summary>
        /// Checks in priority order: retreat when the army is moving and its first clan regiment
        /// belongs to this player; else schedule when allowed; else ambush when PlayerCanAmbush is
        /// not NONE and the army has no event. For example, a moving army led by another player's
        /// regiment with PlayerCanSchedule set yields "SCHEDULE ATTACK" and "SCHEDULE". The ambush
        /// label is looked up, but it only gets a click action when its id is SCHEDULE_ATTACK.
        /// Returns false with empty texts when the army is missing or nothing applies.
        /// </summary>
        private bool GetAdditionalButton(out string additionalButton,
                                         out string additionalButtonShort,
                                         out ControlEventHandler additionalButtonAction)
        {
            // FirstOrDefault gives null when the army is not in the status list, which falls
            // through to the false case.
            var army = model.GetStatus().Armies.FirstOrDefault(a => a.Id == currentArmy);


            if (army != null)
            {
                //retreat
                if (army.Order.Type == ArmyOrderState.Moving &&
                    army.OurClanRegiments.Count > 0 &&
                    army.OurClanRegiments[0].PlayerId == model.GetStatus().PlayerID)
                {
                    additionalButton        = "RETREAT";
                    additionalButtonShort   = additionalButton;
                    additionalButtonAction  = OnRetreatClicked;
                    return true;
                }

                //schedule
                else if (army.PlayerCanSchedule)
                {
                    additionalButton        = "SCHEDULE ATTACK";
                    additionalButtonShort   = "SCHEDULE";
                    additionalButtonAction  = OnScheduleClicked;
                    return true;
                }
                //ambush
                else if (army.PlayerCanAmbush.Id != (int)StringID.NONE && army.EventID <= 0)
                {
                    additionalButton       = StringLookup.GetString(army.PlayerCanAmbush);
                    additionalButtonShort  = additionalButton;
                    additionalButtonAction = army.PlayerCanAmbush.Id == StringID.SCHEDULE_ATTACK ? OnAmbushClicked : null;
                    return true;
                }
            }

            additionalButton       = "";
            additionalButtonShort  = "";
            additionalButtonAction = null;
            return false;
        }

        public void SetShowConfirmation(BattleSchedulerController.ShowConfirmationDelegate onConfirm)
        {
            ShowConfirmation = onConfirm;
        }

        /// <summary>
        /// Called by the create controller once an attack exists, then the panel is refreshed from
        /// the model.
        /// </summary>
        private void OnAttackCreated(long eventID, int armyID, int regimentID, DateTime timeUTC)
        {
            if(ambushClicked)
                OnAmbushCreated(eventID, armyID, regimentID, timeUTC);
            else
            {
                model.CreateAttack(model.GetObjective(objectiveId), eventID, armyID, timeUTC);
            }
            Refresh();
        }

        private void OnAmbushCreated(long eventID, int armyID, int regimentID, DateTime timeUTC)
        {
            var newArmy = model.CreateAmbushArmy(armyID, regimentID, troopsCreated, currentArmy, timeUTC, eventID);

            // The time is forced to Utc kind because ConvertTimeFromUtc rejects a Local-kind
            // value; the format prints like "5 March 14:30".
            var localTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(timeUTC, DateTimeKind.Utc),
                                                            TimeZoneInfo.Local);
            // The number is 30% of the opposing army's troops, truncated: 1000 gives 300, 333
            // gives 99.
            string message = StringLookup.GetString(StringID.AMBUSH_CREATED_INFO, localTime.ToString("d MMMM HH:mm"),
                                                    (int)(model.GetArmy(newArmy.Order.OpposingArmyID).TroopTotal * 0.3f));

            // Dismissing this notification closes the whole info panel.
            ShowNotification("INFO", message, Close);
        }
        /// <summary>
        /// On the success message, dismissing also closes the create controller, and a model
        /// refresh is requested straight away rather than on dismissal; any other message is passed
        /// through unchanged.
        /// </summary>
        private void ShowNotification(string title, string message, Action onClosed)
        {
            if (message == StringLookup.GetString(StringID.SCHEDULE_ATTACK_SUCCESSFUL))
            {
                notification.ShowNotification(title, message, () =>
                {
                    createController?.Close();
                    onClosed?.Invoke();
                });
                model.RequestRefresh();
            }
            else
            {
                notification.ShowNotification(title, message, onClosed);
            }
        }

        public void Open(int armyID, Vector3 pos)
        {
            currentArmy = armyID;
            armyPos = pos;
            container.Visible = true;
            infoView.Visible = true;
            Refresh();
            // Lays out the event view at once instead of waiting for the next frame.
            Update(0);
        }

        public void Refresh()
        {
            // Nothing is updated while hidden, so Open must make the container visible before
            // calling this.
            if (!container.Visible)
                return;

            if (infoView.Visible)
            {
                var army = model.GetArmy(currentArmy);

                // The army may have left the model since the panel was opened, so every view is
                // hidden.
                if (army == null)
                {
                    container.Visible = false;
                    infoView.Visible = false;
                    buttonsView.Visible = false;
                    return;
                }

                objectiveId = army.Order.TargetLocation.ObjectiveID;
                infoView.SetDetails(army, model);

                if (GetAdditionalButton(out var additionalButton, out var additionalButtonShort,
                    out var additionalButtonAction))
                {
                    // Only the third button is used; the first two get null text.
                    buttonsView.SetActionButton3Text(additionalButton);

                    buttonsView.SetActionButton1Text(null);
                    buttonsView.SetActionButton2Text(null);
                    buttonsView.SetOnActionButton3Clicked(additionalButtonAction, true);
                    buttonsView.Visible = true;
                }
                else
                {
                    buttonsView.Visible = false;
                }
                //raid controller
                if (army.EventID > 0)
                {
                    eventController.Open(army.EventID);
                }
                else
                {
                    eventController.Close();
                }
            }
        }

        public bool IsModalDialogOpen()
        {
            // True while the create backdrop, an event dialog or the create controller is open.
            return createViewContainer.Visible || eventController.IsModalDialogOpen() || createController.IsOpen();
        }

        /// <summary>
        /// Callback from the troop picker; stores the count and opens the create controller in
        /// ambush mode for the current army.
        /// </summary>
        private void OnTroopsChosen(int troops)
        {
            troopsCreated = troops;
            createController.OpenForAmbush(model.GetStatus().ClanDataCenterName,
                                            model.GetStatus().ClanDataCenterID,
                                            model.GetArmy(currentArmy),
                                            model,
                                            troops);
            createViewContainer.Visible = true;
        }

        private void OnAmbushClicked(Control sender)
        {
            var army = model.GetArmy(currentArmy);

            // Repeats the label check so only SCHEDULE_ATTACK opens the picker; setting the flag
            // sends the later creation down the ambush path.
            if (army.PlayerCanAmbush.Id == StringID.SCHEDULE_ATTACK)
            {
                troopsController.OpenForCreateAmbush(army, model.GetStatus().PlayerAvailableTroops);
                ambushClicked = true;
            }
        }

        private void OnRetreatClicked(Control sender)
        {
            var army = model.GetArmy(currentArmy);
            ambushClicked = false;
            // Rechecks the retreat rule against the current model state, since the army may have
            // changed after the button was built; the "NO" answer does nothing.
            if (army.Order.Type == ArmyOrderState.Moving && army.OurClanRegiments.Count > 0 &&
                army.OurClanRegiments[0].PlayerId == model.GetStatus().PlayerID)
            {
                ShowConfirmation.Invoke("RETREAT ?", StringLookup.GetString(StringID.RETREAT_CONFIRMATION), Retreat,
                                         () => { }, "YES", "NO");

            }
        }

        private void OnScheduleClicked(Control sender)
        {
            // Clearing the flag makes OnAttackCreated create a plain attack on objectiveId with
            // this army's troop total.
            ambushClicked = false;
            var army = model.GetArmy(currentArmy);
            createController.Open(model.GetStatus().ClanDataCenterName,
                                  model.GetStatus().ClanDataCenterID,
                                  model.GetObjective(objectiveId),
                                  army.TroopTotal);
            createViewContainer.Visible = true;
        }

        private void Retreat()
        {
            // A non-success HTTP status shows the schedule-attack error text; otherwise the body
            // is read synchronously through Result and parsed as a StringDto. VALID disbands the
            // army in the model and closes the panel, and any other id shows its text and closes
            // on dismissal.
            My.MasterServer.SerializeAndPost($"api/Battlegrounds/Map/DisbandArmy?armyID={currentArmy}",
                                                                          new EmptyRequest(),
                                                                          (ResponseToHttpTask task) =>
            {
                if(!task.Response.IsSuccessStatusCode)
                    ShowNotification("ERROR", StringLookup.GetString(StringID.ERROR_UNABLE_TO_SCHEDULE_ATTACK), null);
                else
                {
                    var stringDto = JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);
                    if (stringDto.Id == StringID.VALID)
                    {
                        model.DisbandArmy(currentArmy);
                        Close();
                    }
                    else
                    {
                        ShowNotification("ERROR", StringLookup.GetString(stringDto), Close);
                    }
                }
            }, null, false);
        }

        public void Close()
        {
            // The create popup backdrop is left as it is.
            container.Visible = false;
            eventController.Close();
        }

        public void Update(float time)
        {
            // While visible, each frame places the event layout relative to the army position and
            // the info view.
            if (container.Visible)
                eventController.PerformLayout(armyPos, infoView);
        }
    }
}
