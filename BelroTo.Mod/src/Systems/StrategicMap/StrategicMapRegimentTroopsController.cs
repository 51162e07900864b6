/*
 * A modal dialog controller lets the player choose a troop count and then create an army at an
 * objective, add a regiment to an army, change a regiment's troops, or pass the count to a
 * callback for an ambush. Each Open method first checks that the player's troops or the army's
 * room allow the action. If not, it shows an error and returns without showing anything. Otherwise
 * it sets the mode and the troop range, blocks map camera movement and shows the modal. The arrow
 * buttons step the count by 10 within that range. OK either calls the action callback directly for
 * an ambush or posts a request to the master server, whose reply updates the local model and
 * raises a notification. Close lets the camera move again and hides the modal.
 */
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Gui;
using System;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;

namespace BelroTo.Mod.Systems.StrategicMap
{
    class StrategicMapRegimentTroopsController
    {
        /// <summary>
        /// Records which flow opened the dialog, so OnOKClicked and the server reply handler know
        /// which request to send and how to apply the result.
        /// </summary>
        public enum EditMode
        {
            CreateAmbushArmy,
            CreateArmy,
            CreateRegiment,
            ModifyRegiment
        }

        /// <summary>
        /// Set only by the Open methods. The reply lambda reads this field when the reply arrives,
        /// not when the request was sent.
        /// </summary>
        EditMode mode;
        StrategicMapRegimentTroopsView view;
        ModalContainerView containerView;

        /// <summary>
        /// The troop range that each Open method computes and passes to the view with every
        /// SetTroops call.
        /// </summary>
        int minimumTroops;
        int maximumTroops;

        /// <summary>
        /// Used only by the create-army request. The ambush flow sets both fields to -1.
        /// </summary>
        long objectiveIDForCreate;
        int defendAgainstClanID;
        /// <summary>
        /// Identifies the army that the create-regiment and modify-regiment requests refer to.
        /// </summary>
        int armyID;
        int regimentPlayerID;

        StrategicMapEnlistingController.NotificationDelegate OnNotification;
        Action<int> OnActionPerformed;
        StrategicMapDataModel model;

        /// <summary>
        /// Wires OK to OnOKClicked, cancel to Close and the previous and next buttons to the
        /// 10-troop steps. It wraps the view in a modal container and hooks RecordMouseTime to
        /// mouse up and down on both the view and the container.
        /// </summary>
        public StrategicMapRegimentTroopsController(
            StrategicMapEnlistingController.NotificationDelegate onNotification,
            GuiManager gui,
            StrategicMapDataModel m,
            Action<int> onActionPerformed,
            ControlMouseEventHandler RecordMouseTime)
        {
            this.model = m;
            this.view = new StrategicMapRegimentTroopsView();
            this.view.SetButtonCallbacks(this.OnOKClicked, (c) => this.Close());
            this.view.SetOnTroopsPreviousButtonClicked(this.DecreaseTroops, true);
            this.view.SetOnTroopsNextButtonClicked(this.IncreaseTroops, true);
            this.OnNotification = onNotification;
            this.containerView = new ModalContainerView(view, gui, 20);
            this.OnActionPerformed = onActionPerformed;
           
            this.view.MouseUp += RecordMouseTime;
            this.view.MouseDown += RecordMouseTime;
            containerView.MouseUp += RecordMouseTime;
            containerView.MouseDown += RecordMouseTime;
        }

        /// <summary>
        /// The minimum comes from the objective. The maximum is the smaller of the player's troops
        /// and the objective's capacity including occupancy. For example, with 250 player troops
        /// and a capacity of 180, the range runs from the minimum to 180, starting the view at 100.
        /// </summary>
        public void OpenForCreateArmy(MapObjectiveDto targetObjective, int playerTroops, ClanMapStatusDto defendAgainstClan)
        {
            this.objectiveIDForCreate = targetObjective.Id;
            // A missing clan becomes -1, so OnOKClicked leaves the defendAgainstClan parameter out
            // of the request.
            this.defendAgainstClanID = (defendAgainstClan?.Id ?? -1);
            this.minimumTroops = targetObjective.CalcMinimumCreateArmyTroops();

            if (playerTroops < minimumTroops)
            {
                this.OnNotification("ERROR", StringLookup.GetString(StringID.StrategicMap_NotEnoughTroopsToJoin, minimumTroops));
                return;
            }

            OverviewMapCamera.SetAllowMovement(false);
            this.maximumTroops = Math.Min(playerTroops, targetObjective.CalcMaximumTroopsIncludingOccupancy());
            this.mode = EditMode.CreateArmy;

            view.SetTroops(100, this.minimumTroops, this.maximumTroops);
            view.SetTitle("CREATE ARMY");
            view.SetOKButtonText("CREATE");
            view.SetObjective(targetObjective);

            this.containerView.Visible = true;
        }

        /// <summary>
        /// The minimum is 20% of the target army's troops, with the fraction dropped: 137 troops
        /// gives 27.4, which becomes 27. The maximum is the smaller of the player's troops and the
        /// target army's total.
        /// </summary>
        public void OpenForCreateAmbush(MapArmyDto targetArmy, int playerTroops)
        {
            this.objectiveIDForCreate = -1;
            this.defendAgainstClanID = -1;
            this.minimumTroops = (int)(targetArmy.TroopTotal * 0.2f);

            if (playerTroops < minimumTroops)
            {
                this.OnNotification("ERROR", StringLookup.GetString(StringID.StrategicMap_NotEnoughTroopsToJoin, minimumTroops));
                return;
            }

            OverviewMapCamera.SetAllowMovement(false);
            this.maximumTroops = Math.Min(playerTroops, targetArmy.TroopTotal);
            this.mode = EditMode.CreateAmbushArmy;

            view.SetTroops(100, this.minimumTroops, this.maximumTroops);
            view.SetTitle("CREATE AMBUSH");
            view.SetOKButtonText("SCHEDULE ...");
            // Shows the name of the clan that started the target army. The name is null if the
            // model has no such clan.
            view.SetAmbushTarget(model.GetClan(targetArmy.InitiatingClanID)?.Name);

            this.containerView.Visible = true;
        }

        /// <summary>
        /// The minimum is 10, or all of the player's troops if they have fewer.
        /// </summary>
        public void OpenForCreateRegiment(MapArmyDto a, int playerTroops)
        {
            MapObjectiveDto targetObjective = model.GetObjective(a.Order.TargetLocation.ObjectiveID);
            this.armyID = a.Id;
            this.minimumTroops = Math.Min(playerTroops, 10);
            // The cap comes from the first of three values that exists: the target objective's
            // capacity, then the opposing army's total, then this army's own total. This army's
            // total is then subtracted. If the capacity is 500 and the army has 420, then 80 more
            // troops are allowed. With neither an objective nor an opposing army the result is 0,
            // which counts as a full army.
            int maximumTroopsAllowed = (targetObjective?.CalcMaximumTroopsIncludingOccupancy() ?? (model.GetArmy(a.Order.OpposingArmyID)?.TroopTotal ?? a.TroopTotal)) - a.TroopTotal;

            if (maximumTroopsAllowed <= 0)
            {
                this.OnNotification("ERROR", StringLookup.GetString(StringID.StrategicMap_YourArmyIsFull));
                return;
            }

            OverviewMapCamera.SetAllowMovement(false);
            // With 120 player troops and 80 allowed, the maximum is 80.
            this.maximumTroops = Math.Min(playerTroops, maximumTroopsAllowed);
            this.mode = EditMode.CreateRegiment;

            view.SetTroops(100, this.minimumTroops, this.maximumTroops);
            view.SetTitle("CREATE REGIMENT");
            view.SetOKButtonText("CREATE");

            if (targetObjective != null)
                view.SetObjective(targetObjective);
            else
                view.SetAmbushTarget((model.GetClan(model.GetArmy(a.Order.OpposingArmyID)?.InitiatingClanID ?? -1))?.Name ?? "");

            this.containerView.Visible = true;
        }

        /// <summary>
        /// The minimum is the regiment's current troops, so the count can only stay the same or
        /// grow.
        /// </summary>
        public void OpenForModifyRegiment(MapArmyDto a, RegimentDto r, int playerTroops)
        {
            MapObjectiveDto targetObjective = model.GetObjective(a.Order.TargetLocation.ObjectiveID);
            this.armyID = a.Id;
            this.regimentPlayerID = r.PlayerId;
            this.minimumTroops = r.Troops;
            int maximumTroopsAllowed = (targetObjective?.CalcMaximumTroopsIncludingOccupancy() ?? (model.GetArmy(a.Order.OpposingArmyID)?.TroopTotal ?? a.TroopTotal)) - a.TroopTotal;

            if (maximumTroopsAllowed <= 0)
            {
                this.OnNotification("ERROR", StringLookup.GetString(StringID.StrategicMap_YourArmyIsFull));
                return;
            }

            OverviewMapCamera.SetAllowMovement(false);

            // Shows the cannot-reduce notice once. The flag is saved to the config, so later
            // openings skip it.
            if (!ManualConfig.MyConfig.CannotReduceTroopsShown)
            {
                OnNotification("INFO", StringLookup.GetString(StringID.StrategicMap_CannotReduceTroopsInfo));
                ManualConfig.MyConfig.CannotReduceTroopsShown = true;
                ManualConfig.SaveConfig();
            }

            // The regiment's current troops are added to both limits. With a capacity of 500, an
            // army of 420, a regiment of 50 and 100 spare player troops, the maximum is min(150,
            // 130) = 130.
            this.maximumTroops = Math.Min(playerTroops + r.Troops, maximumTroopsAllowed + r.Troops);
            this.mode = EditMode.ModifyRegiment;

            view.SetTroops(r.Troops, this.minimumTroops, this.maximumTroops);
            view.SetTitle("UPDATE REGIMENT");
            view.SetOKButtonText("UPDATE");

            if (targetObjective != null)
                view.SetObjective(targetObjective);
            else
                view.SetAmbushTarget((model.GetClan(model.GetArmy(a.Order.OpposingArmyID)?.InitiatingClanID ?? -1))?.Name ?? "");

            this.containerView.Visible = true;
        }

        public void Close()
        {
            // Reverses the camera block that every successful Open call sets.
            OverviewMapCamera.SetAllowMovement(true);
            this.containerView.Visible = false;
        }

        public bool IsVisible()
        {
            return this.containerView.Visible;
        }

        /// <summary>
        /// Calls SetTroops again with the current value and range before reading the count. The
        /// count is stored in troops for the reply handler to use.
        /// </summary>
        public void OnOKClicked(Control sender)
        {
            view.SetTroops(view.GetTroops(), this.minimumTroops, this.maximumTroops);
            int troops = view.GetTroops();
            string apiCall = "";
            switch (mode)
            {
                case EditMode.CreateAmbushArmy:
                    OnActionPerformed(troops);
                    // Close lets the camera move again, so the next line blocks it again after the
                    // dialog hides.
                    Close();
                    OverviewMapCamera.SetAllowMovement(false);
                    return;
                case EditMode.CreateArmy:
                    apiCall = "CreateArmy?troops=" + view.GetTroops() + "&objectiveID=" + objectiveIDForCreate;
                    if (this.defendAgainstClanID > 0)
                        apiCall += "&defendAgainstClan=" + defendAgainstClanID;
                    break;
                case EditMode.CreateRegiment:
                    apiCall = "CreateRegiment?troops=" + view.GetTroops() + "&armyID=" + this.armyID;
                    break;
                case EditMode.ModifyRegiment:
                    apiCall = "ModifyRegiment?troops=" + view.GetTroops() + "&armyID=" + this.armyID;
                    break;
            }

            // All three server modes post an empty body to the map API. The troop count and IDs
            // travel in the query string.
            My.MasterServer.SerializeAndPost(
                "api/Battlegrounds/Map/" + apiCall,
                new EmptyRequest(),
                (task) => 
                {
                    // On an HTTP failure only an error is shown. No Close callback is passed, so
                    // the dialog stays open.
                    if (!task.Response.IsSuccessStatusCode)
                    {
                        OnNotification("ERROR", StringLookup.GetString(StringID.StrategicMap_FailedToCommunicateWithServer));
                        return;
                    }

                    // Reads the response body by blocking on .Result and expects a StringDto,
                    // whose Id and Params decide the outcome.
                    StringDto message = JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);
                    // This string ID marks success. Any other ID is treated as a server error
                    // message.
                    if (message.Id == StringID.StrategicMap_JoinedOrCancelBattle)
                    {
                        switch (mode)
                        {
                            case EditMode.CreateArmy:
                                // Params[0] and Params[1] are parsed as integers for the model's
                                // new army. Params[2] is a UTC time in "yyyy-MM-dd HH:mm" form,
                                // which is converted to local time for the message.
                                model.CreateArmy(this.objectiveIDForCreate, Convert.ToInt32(message.Params[0]), Convert.ToInt32(message.Params[1]), troops, true);
                                DateTime fightTime = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(DateTime.ParseExact(message.Params[2], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), DateTimeKind.Utc), TimeZoneInfo.Local);
                                // Close is passed to the notification here instead of being called
                                // directly, as the regiment branches do.
                                OnNotification("INFO", StringLookup.GetString(StringID.StrategicMap_OnTheCommandOfYourLordYouGatherAtFor,
                                    fightTime.ToString("d MMMM HH:mm"), model.GetObjective(this.objectiveIDForCreate)?.CalcMinimumTroopsIncludingOccupancy()), Close);
                                this.OnActionPerformed(troops);
                                break;
                            case EditMode.CreateRegiment:
                                // The regiment is recorded under the current player ID from the
                                // model status.
                                model.CreateOrModifyRegiment(this.armyID, model.GetStatus().PlayerID, troops);
                                this.OnActionPerformed(troops);
                                Close();
                                break;
                            case EditMode.ModifyRegiment:
                                model.CreateOrModifyRegiment(this.armyID, model.GetStatus().PlayerID, troops);
                                this.OnActionPerformed(troops);
                                Close();
                                break;
                        }
                    }
                    else
                    {
                        // For this error, the UTC time in Params[0] is converted to local time and
                        // rewritten with the weekday before the message is looked up.
                        if (message.Id == StringID.StrategicMap_AmbushTimeMustBeAtleast15minsFromNow)
                        {
                            DateTime schedule = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(DateTime.ParseExact(message.Params[0], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), DateTimeKind.Utc), TimeZoneInfo.Local);
                            message.Params[0] = schedule.ToString("ddd d MMMM HH:mm");
                        }

                        // Builds the localised text from the message's own ID and parameters.
                        OnNotification("ERROR", StringLookup.GetString(message), Close);
                    }                    
                }, null, false);
        }

        /// <summary>
        /// Steps down by 10 and passes the range along, so the view receives the new value together
        /// with its limits.
        /// </summary>
        void DecreaseTroops(Control sender)
        {
            int currentTroops = view.GetTroops();
            currentTroops -= 10;
            view.SetTroops(currentTroops, minimumTroops, maximumTroops);
        }

        /// <summary>
        /// Steps up by 10 and passes the range along, as DecreaseTroops does.
        /// </summary>
        void IncreaseTroops(Control sender)
        {
            int currentTroops = view.GetTroops();
            currentTroops += 10;
            view.SetTroops(currentTroops, minimumTroops, maximumTroops);
        }
    }
}
