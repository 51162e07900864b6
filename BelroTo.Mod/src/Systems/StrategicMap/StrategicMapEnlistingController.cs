/*
 * Drives the modal enlisting dialog for one map objective. Open stores the objective and shows the
 * container, and Refresh fills the view with the armies marching from that objective while the
 * dialog is visible. Data-model status updates and troop changes from the nested troops controller
 * both lead back into Refresh. View callbacks lead either to a disband confirmation that posts to
 * the master server or to the troops controller for creating or changing a regiment.
 * SetShowConfirmation has to be called before any disband click, because OnDisbandClicked invokes
 * that delegate directly.
 */
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Systems.BattleScheduler;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Gui;
using System;
using System.Linq;

namespace BelroTo.Mod.Systems.StrategicMap
{
    class StrategicMapEnlistingController
    {
        private StrategicMapDataModel model;
        private StrategicMapEnlistingView view;
        private ModalContainerView containerView;
        private long objectiveID;
        /// <summary>
        /// Cleared on every Open, so the others-marching notice appears at most once per opening of
        /// the dialog.
        /// </summary>
        private bool hasShownOthersMarching;

        public StrategicMapRegimentTroopsController troopsController;
        public System.Action<int> OnTroopsUpdated;
        public NotificationDelegate OnNotification;

        public delegate void NotificationDelegate(string title, string message, System.Action onClosed = null);

        public StrategicMapEnlistingController(NotificationDelegate onNotification, GuiManager gui, StrategicMapDataModel m, System.Action<int> onTroopsUpdated, ControlMouseEventHandler RecordMouseTime)
        {
            // Wraps the caller's callback so that each troop change also redraws this dialog,
            // after the caller has handled it.
            OnTroopsUpdated = troops =>
            {
                onTroopsUpdated(troops);
                this.Refresh();
            };

            OnNotification = onNotification;

            // The troops controller gets the wrapped callback, not the raw one, so its changes
            // reach Refresh.
            this.troopsController = new StrategicMapRegimentTroopsController(onNotification, gui, m, this.OnTroopsUpdated, RecordMouseTime);
            model = m;
            this.view = new StrategicMapEnlistingView();
            this.view.OnArmyTroopsClicked = this.OnArmyTroopsClicked;
            this.view.OnDisbandClicked = this.OnDisbandClicked;
            this.view.OnRegimentTroopsClicked = this.OnRegimentTroopsClicked;
            this.containerView = new ModalContainerView(this.view, gui, 15);
            m.OnStatusUpdated += OnStatusUpdated;

            // The OK button only hides the container; because Refresh and OnStatusUpdated check
            // visibility, hiding stops further redraws.
            this.view.SetOnOKButtonClicked(c => this.containerView.Visible = false, true);

            this.view.MouseUp += RecordMouseTime;
            this.view.MouseDown += RecordMouseTime;
            this.containerView.MouseUp += RecordMouseTime;
            this.containerView.MouseDown += RecordMouseTime;
        }

        public void Open(MapObjectiveDto objective)
        {
            containerView.Visible = true;
            objectiveID = objective.Id;
            // A MarchedOn objective gets "ATTACKERS ARRIVE", any other gets "MARCH STARTS".
            view.SetTimeTitle(objective.Status.MarchedOn ? "ATTACKERS ARRIVE" : "MARCH STARTS");
            hasShownOthersMarching = false;
            // Runs after the container is made visible above; otherwise Refresh would skip its
            // work.
            Refresh();
        }

        public void Close()
        {
            containerView.Visible = false;
        }

        public bool IsVisible()
        {
            return containerView.Visible;
        }

        private void Refresh()
        {
            if (containerView.Visible)
            {
                // An army with a null Order drops out, because the lifted comparison of null with
                // a long is false. The query is lazy and is evaluated again by SetItems and by
                // FirstOrDefault below.
                var myArmies = model.GetStatus().Armies.Where(a => a.Order?.StartLocation.ObjectiveID == objectiveID && a.Order?.Type == ArmyOrderState.March);
                view.SetItems(myArmies, model);

                if (!hasShownOthersMarching)
                {
                    // Matches an army whose first own-clan regiment belongs to the current player,
                    // that is not a fief defender, and whose target objective is already marched
                    // on.
                    var otherArmy = myArmies.FirstOrDefault(a => a.OurClanRegiments.Count > 0 && a.OurClanRegiments[0].PlayerId == model.GetStatus().PlayerID && !a.FiefDefenders && model.GetObjective(a.Order.TargetLocation.ObjectiveID)?.Status.MarchedOn == true);
                    if (otherArmy != null)
                    {
                        // Falls back to an empty name when the target objective is not found in
                        // the model.
                        OnNotification("INFO", StringLookup.GetString(StringID.BATTLEGROUNDS_MAP_OTHERS_MARCHING, model.GetObjective(otherArmy.Order.TargetLocation.ObjectiveID)?.Name ?? ""), null);
                        hasShownOthersMarching = true;
                    }
                }
            }
        }

        void OnStatusUpdated(RaidStatusDto status)
        {
            if (containerView.Visible)
            {
                Refresh();
            }
        }

        private BattleSchedulerController.ShowConfirmationDelegate ShowConfirmation;

        public void SetShowConfirmation(BattleSchedulerController.ShowConfirmationDelegate onConfirm)
        {
            ShowConfirmation = onConfirm;
        }

        void OnDisbandClicked(MapArmyDto army)
        {
            this.ShowConfirmation("RETREAT ?", StringLookup.GetString(StringID.BATTLEGROUNDS_DISBAND_CONFIRM), delegate
            {
                this.DisbandConfirmed(army);
            }, delegate
            {
            }, "YES", "NO");
        }

        void DisbandConfirmed(MapArmyDto army)
        {
            My.MasterServer.SerializeAndPost("api/Battlegrounds/Map/DisbandArmy?armyID=" + army.Id, new EmptyRequest(), delegate(ResponseToHttpTask task)
            {
                if (!task.Response.IsSuccessStatusCode)
                {
                    OnNotification("ERROR", StringLookup.GetString(StringID.FRONTEND_UNABLE_TO_CONNECT), null);
                    return;
                }
                // Result blocks the callback until the body has been read.
                var stringReply = task.Response.Content.ReadAsStringAsync().Result;
                var res = Newtonsoft.Json.JsonConvert.DeserializeObject<StringDto>(stringReply);
                // Only the success id removes the army locally. For any other id, Refresh is
                // passed as the close action, so the list is redrawn after the error is dismissed.
                if (res.Id == StringID.BATTLEGROUNDS_SUCCESS)
                {
                    model.DisbandArmy(army.Id);
                    Refresh();
                }
                else
                {
                    OnNotification("ERROR", StringLookup.GetString(res), Refresh);
                }
            }, null, false);
        }

        void OnArmyTroopsClicked(MapArmyDto army)
        {
            var numShared = model.GetNumArmiesSharedWith();
            var maxShared = model.GetStatus().MaxShareArmies;
            // With 2 armies shared and a limit of 3, regiment creation opens; at 3 of 3 it is
            // refused with a notice instead.
            if (numShared < maxShared)
            {
                this.troopsController.OpenForCreateRegiment(army, model.GetStatus().PlayerAvailableTroops);
            }
            else
            {
                // An empty highest title selects the message variant that names no title and no
                // limit.
                if (String.IsNullOrEmpty(model.GetStatus().HighestTitle.Text))
                {
                    OnNotification("INFO", StringLookup.GetString(StringID.BATTLEGROUNDS_MAP_SHARE_WITH_NOOB_FAIL), null);
                }
                else
                {
                    OnNotification("INFO", StringLookup.GetString(StringID.BATTLEGROUNDS_MAP_SHARE_WITH_FAIL, model.GetStatus().HighestTitle.Text, maxShared), null);
                }
            }
        }

        void OnRegimentTroopsClicked(RegimentDto regiment)
        {
            // Looks up the regiment's army by its ArmyID, so the troops controller gets both the
            // army and the regiment.
            var army = model.GetArmy(regiment.ArmyID);
            this.troopsController.OpenForModifyRegiment(army, regiment, model.GetStatus().PlayerAvailableTroops);
        }
    }
}
