/*
 * Runs the modal dialog for giving currency to a clan chest. Open binds a chest source, sets a
 * starting amount and shows the dialog, the arrow buttons step the amount by 5, and Contribute
 * posts the amount to the master server. The contribute handler is unbound while a request is in
 * flight and rebound on any failure. On success the dialog closes and the chest source receives
 * the new chest and player totals.
 */
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.Systems.StrategicMap;
using BelroTo.Mod.Utils;
using BelroTo.Sdk.Gui;
using Newtonsoft.Json;
using System;

namespace BelroTo.Mod.Systems.Clan
{
    public class ContributeToChestController
    {
        public delegate void NotificationDelegate(string title, string message, Action onClosed = null);

        StrategicMapContributeToChestView view;
        NotificationDelegate ShowNotification;
        StrategicMapDataModel model;
        private ModalContainerView containerView;
        private IClanChestInterface chest;

        public ContributeToChestController(NotificationDelegate onNotification, GuiManager gui)
        {
            view = new StrategicMapContributeToChestView();
            containerView = new ModalContainerView(view, gui, 15);
            ShowNotification = onNotification;
            view.SetOnAmountPreviousButtonClicked(DecreaseAmount);
            view.SetOnAmountNextButtonClicked(IncreaseAmount);
            view.SetOnCancelButtonClicked((Control c) => { Close(); });
        }

        public StrategicMapContributeToChestView GetView()
        {
            return view;
        }

        /// <summary>
        /// Rebinds Contribute because a previous success leaves it unbound. The starting amount is
        /// min(5, currency), so 20 gives 5, 3 gives 3 and 0 gives 0, and the second value passed is
        /// 1, or 0 when the player has nothing.
        /// </summary>
        public void Open(IClanChestInterface chestInfo)
        {
            view.SetOnContribueButtonClicked(OnContributeClicked);
            chest = chestInfo;
            view.SetDetails(chest);
            int myCurrency = chest.GetPlayerCurrency();
            view.SetAmount(Math.Min(5, myCurrency), Math.Min(1, myCurrency), myCurrency);
            containerView.Visible = true;
        }

        public void Close()
        {
            containerView.Visible = false;
        }

        public bool IsVisible()
        {
            return containerView.Visible;
        }

        /// <summary>
        /// Steps down by 5 from the shown amount, recomputing the other two values from the
        /// player's current currency.
        /// </summary>
        void DecreaseAmount(Control sender)
        {
            int myCurrency = chest.GetPlayerCurrency();
            view.SetAmount(view.GetAmount() - 5, Math.Min(1, myCurrency), myCurrency);
        }

        void IncreaseAmount(Control sender)
        {
            int myCurrency = chest.GetPlayerCurrency();
            view.SetAmount(view.GetAmount() + 5, Math.Min(1, myCurrency), myCurrency);
        }

        /// <summary>
        /// Unbinding first stops a second click from posting again before the reply arrives. On
        /// success the amount is read again for the local totals, e.g. chest 100, player 20 and
        /// amount 5 give 105 and 15. The server replies with a string DTO: only the Success ID
        /// closes the dialog, and any other ID is shown as error text.
        /// </summary>
        void OnContributeClicked(Control sender)
        {
            view.SetOnContribueButtonClicked(null);

            int myCurrencyBefore = chest.GetPlayerCurrency();

            view.SetAmount(view.GetAmount(), Math.Min(1, myCurrencyBefore), myCurrencyBefore); //in case player somehow lost currency
            
            int clanChestBefore = chest.GetChestCurrency();
            My.MasterServer.SerializeAndPost("api/Battlegrounds/Clan/ContributeToChest?clanID=" + chest.GetClanID() + "&amount=" + view.GetAmount(), new EmptyRequest(),
                task =>
                {
                    if (!task.Response.IsSuccessStatusCode)
                    {
                        ShowNotification("ERROR", StringLookup.GetString(StringID.ClanContributeError), null);
                        view.SetOnContribueButtonClicked(OnContributeClicked);
                    }
                    else
                    {
                        StringDto returnDto = JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);
                        if (returnDto.Id == StringID.Success)
                        {
                            containerView.Visible = false;
                            chest.UpdateLocalValues(clanChestBefore + view.GetAmount(), myCurrencyBefore - view.GetAmount());
                        }
                        else
                        {
                            ShowNotification("ERROR", StringLookup.GetString(returnDto), null);
                            view.SetOnContribueButtonClicked(OnContributeClicked);
                        }
                    }
                }, null);
        }
    }
}
