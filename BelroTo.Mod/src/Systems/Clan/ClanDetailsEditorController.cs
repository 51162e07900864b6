/*
 * Drives a clan create-or-edit screen. Open records the mode and the existing details, then
 * fetches creation info from the master server once and caches it. SetupWithCreationInfo builds
 * the colour and emblem lists and picks a region, after which the views are shown. Arrow handlers
 * cycle through those lists, and OnActionClicked posts the form as a create or an update, asking
 * for confirmation where needed. Each response handler restores the action button, shows the
 * server's message and calls My.Barracks.LoadPartialData in barracks mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Mod.GameModes.Barracks;
using BelroTo.Mod.Systems.Clan;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Gui;
using Color = BelroTo.Sdk.Color;

namespace BelroTo.Mod.Systems.Clan
{
	public class ClanDetailsEditorController
	{
		protected ClanDetailsEditorView view;
		protected ClanEmblemEditorView emblemView;

		/// <summary>
		/// Colours and their names are indexed together by currentBackgroundIndex, and emblems with
		/// emblemNames by currentEmblemIndex, so each pair is expected to stay the same length.
		/// </summary>
		protected List<Color> backgroundColours;
		protected List<string> backgroundNames;
		protected List<Style> emblems;
		protected List<string> emblemNames;

		private int currentBackgroundIndex;
		private int currentEmblemIndex;
		/// <summary>
		/// Stays null until the creation info is fetched, and is set back to null when the minimum
		/// generation isn't reached, so the next Open fetches it again.
		/// </summary>
		ClanCreationInfoDto clanCreationInfo;
		private ClanViewController parentController;
		private bool isInCreateMode;

		private ClanDetailsDto existingDetails;
		/// <summary>
		/// The region the clan had when Open was called in edit mode, kept so a region change can
		/// be spotted and confirmed.
		/// </summary>
		private string dcOnOpen;
		/// <summary>
		/// A value of -1 means no region was passed in, so SetupWithCreationInfo falls back to the
		/// config setting or ping times.
		/// </summary>
		private int dataCenterID = -1;

		public ClanDetailsEditorController(ClanViewController vc, ClanDetailsEditorView v, ClanEmblemEditorView emblemEditor, int dataCenter)
		{
			dataCenterID = dataCenter;
			parentController = vc;
			emblemView = emblemEditor;
			emblemView.Visible = false;
			view = v;
			view.SetErrorMessage("");
			view.SetOnActionButtonClicked(OnActionClicked, true);
			view.SetOnDisbandButtonClicked(OnDisbandClicked, true);
			view.SetTextLimits();
		}

		void OnActionClicked(Control sender)
		{
			// A blank button also means the action is disabled: with no creation info, or the
			// minimum not reached, clicks do nothing.
			if(clanCreationInfo?.MinGenerationReached != true)
			{
				return;
            }
			view.SetErrorMessage("");
			view.SetActionButtonText(""); // So players don't spam it, will set it back once changes made
			if (existingDetails == null)
				existingDetails = new ClanDetailsDto();
			// The form fills the fields first, then the emblem and colour are taken from the
			// selector indices, overriding whatever the details held.
			view.PopulateDetails(existingDetails);
			existingDetails.Emblem = emblemNames[currentEmblemIndex];
			existingDetails.BackgroundColour = backgroundColours[currentBackgroundIndex].Value;
			if (string.IsNullOrEmpty(existingDetails.PreferredDataCenter))
			{
				// Shouldn't ever happen, but just in case
				parentController.notification.ShowNotification("ERROR", "Region not set");
				return;
            }
			if (isInCreateMode)
			{
				// On cancel the button text is restored here; on confirm it is restored by
				// HandleCreateDone.
				parentController.ShowConfirmation("CONFIRM", StringLookup.GetString(StringID.UI_CLAN_DETAILS_CONFIRM, 20), delegate
				{
					My.MasterServer.SerializeAndPost("api/Battlegrounds/Clan/Create", existingDetails, HandleCreateDone);
                }, delegate
				{
					SetActionButtonText();
                });
			}
			else
			{
				// Only moving the clan to another region needs confirmation, and OnClanChanged
				// fires right after the post is sent, not when it completes.
				if(dcOnOpen != existingDetails.PreferredDataCenter)
				{
					parentController.ShowConfirmation("CONFIRM", StringLookup.GetString(StringID.UI_CLAN_DETAILS_NEWREGION_CONFIRM), delegate
					{
						My.MasterServer.SerializeAndPost("api/Battlegrounds/Clan/UpdateDetails", existingDetails, HandleUpdateDetailsDone);
						parentController.OnClanChanged?.Invoke();
                    }, delegate
					{
						SetActionButtonText();
                    });
				}
				else
				{
					My.MasterServer.SerializeAndPost("api/Battlegrounds/Clan/UpdateDetails", existingDetails, HandleUpdateDetailsDone);
                }
            }
        }

		void OnDisbandClicked(Control sender)
		{
			if(!isInCreateMode)
			{
				parentController.ShowConfirmation("CONFIRM", StringLookup.GetString(StringID.UI_CLAN_DISBAND_CONFIRM), delegate
				{
					Disband();
				});
            }
        }

		void Disband()
		{
			if(!isInCreateMode)
			{
				// DISBAND
				My.MasterServer.SerializeAndPost("api/Battlegrounds/Clan/Disband?clanID=" + existingDetails.Id, new EmptyRequest(), (task) =>
				{
					if (!task.Response.IsSuccessStatusCode)
					{
						parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.SV_BG_ERR_DISBAND));
						view.SetErrorMessage(StringLookup.GetString(StringID.SV_BG_ERR_DISBAND));
					}
					else
					{
						// The response body is read synchronously through Result.
						var result = Newtonsoft.Json.JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);
						// Success
						if (result.Id == StringID.SV_BG_SUCC_CREATE)
						{
							view.Visible = false;
							parentController.RefreshMembershipStatus();
						}
						else
						{
							parentController.notification.ShowNotification("ERROR", StringLookup.GetString(result));
							view.SetErrorMessage(StringLookup.GetString(result));
                        }

						if (My.Gamemode is BarracksGameMode)
							My.Barracks.LoadPartialData();
					}
                }); 
			}
        }

        public void Open(bool createMode, ClanDetailsDto existing = null)
		{
			view.SetErrorMessage("");
			isInCreateMode = createMode;
			existingDetails = existing;
			// Create mode has no starting region, so any region chosen will not trigger the change
			// confirmation.
			if(!createMode)
				dcOnOpen = existing?.PreferredDataCenter;
			else
				dcOnOpen = null;
            // On the first open the views are shown by ClanCreationInfo_HandleResponse after the
            // fetch; later opens reuse the cached info straight away.
            if (clanCreationInfo == null)
			{
				My.MasterServer.Get("api/Battlegrounds/Clan/ClanCreationInfo", ClanCreationInfo_HandleResponse);
			}
			else
			{
				parentController.HideAllChildViews();
				emblemView.Visible = true;
				view.Visible = true;
				SetActionButtonText();
				view.SetFromDetails(existingDetails);
				UpdateEmblemFromDetails();
				view.SetCreateMode(isInCreateMode);
				// Disband is offered only when editing a clan with fewer than 8 members; null
				// details make the comparison false, so the button is hidden.
				view.ShowDisband(!isInCreateMode && existingDetails?.MemberCount < 8);
			}
        }

		void SetActionButtonText()
		{
			if(clanCreationInfo?.MinGenerationReached != true)
			{
				view.SetActionButtonText("");
				return;
            }
			view.SetActionButtonText(isInCreateMode ? "CREATE CLAN" : "SAVE CHANGES");
			
        }

		/// <summary>
		/// The button text is restored first, so the player can retry even after a failure.
		/// </summary>
		void HandleCreateDone(ResponseToHttpTask task)
		{
			SetActionButtonText();
			if (!task.Response.IsSuccessStatusCode)
			{
				parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.SV_BG_ERR_CREATE));
				view.SetErrorMessage(StringLookup.GetString(StringID.SV_BG_ERR_CREATE));
				return;
			}
			else
			{
				var result = Newtonsoft.Json.JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);
				if (result.Id == StringID.SV_BG_SUCC_CREATE)
				{
					view.SetErrorMessage("");
					parentController.RefreshMembershipStatus();
				}
				else
				{
					view.SetErrorMessage(StringLookup.GetString(result));
				}
			}

			// The reload is skipped on an HTTP failure, because of the early return, but still
			// runs when the server returns a non-success message.
			if (My.Gamemode is BarracksGameMode)
				My.Barracks.LoadPartialData();
		}

		void HandleUpdateDetailsDone(ResponseToHttpTask task)
		{
            SetActionButtonText();
            if (!task.Response.IsSuccessStatusCode)
			{
				parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.SV_BG_ERR_UPDATE));
				view.SetErrorMessage(StringLookup.GetString(StringID.SV_BG_ERR_UPDATE));
				return;
			}
			else
			{
				var result = Newtonsoft.Json.JsonConvert.DeserializeObject<StringDto>(task.Response.Content.ReadAsStringAsync().Result);
				// The server's string is put in the message label whether or not it reports
				// success.
				view.SetErrorMessage(StringLookup.GetString(result));
			}

			if (My.Gamemode is BarracksGameMode)
				My.Barracks.LoadPartialData();
		}

		void ClanCreationInfo_HandleResponse(ResponseToHttpTask task)
		{
	
			if (!task.Response.IsSuccessStatusCode)
			{
				parentController.notification.ShowNotification("ERROR", StringLookup.GetString(StringID.UI_CLAN_DETAILS_CREATIONINFO_FAILED));
				return;
			}

			clanCreationInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ClanCreationInfoDto>(task.Response.Content.ReadAsStringAsync().Result);
			if (clanCreationInfo != null)
			{
				SetupWithCreationInfo();
				// Checked again because SetupWithCreationInfo nulls the info when the minimum
				// generation isn't reached, which keeps the views hidden.
				if (clanCreationInfo != null) 
				{
					view.SetCreateMode(isInCreateMode);
					view.ShowDisband(!isInCreateMode && existingDetails?.MemberCount < 8);
					parentController.HideAllChildViews();
					emblemView.Visible = true;
					view.Visible = true;
					SetActionButtonText();
					view.SetFromDetails(existingDetails);
					UpdateEmblemFromDetails();
				}
			}
        }

		void SetupWithCreationInfo()
		{
			if(!clanCreationInfo.MinGenerationReached)
			{
				parentController.notification.ShowNotification(StringLookup.GetString(StringID.UI_CLAN_DETAILS_OFFLINE), StringLookup.GetString(StringID.UI_CLAN_DETAILS_NOTENOUGHMEMBERS));
				clanCreationInfo = null;
				emblemView.SetEmblem(null);
				return;
            }

			// Null lists from the server become empty lists.
			backgroundColours = clanCreationInfo.BackgroundColours?.Select(c => new Color(c)).ToList() ?? new List<Color>();
			backgroundNames = clanCreationInfo.BackgroundColourNames ?? new List<string>();
			currentBackgroundIndex = 0;
			emblemView.SetOnBackgroundPreviousButtonClicked(OnBackgroundPreviousClicked, true);
			emblemView.SetOnBackgroundNextButtonClicked(OnBackgroundNextClicked, true);

			emblemView.SetOnEmblemPreviousButtonClicked(OnEmblemPreviousClicked, true);
			emblemView.SetOnEmblemNextButtonClicked(OnEmblemNextClicked, true);
			emblemNames = clanCreationInfo.Emblems ?? new List<string>();
			emblems = new List<Style>();
			currentEmblemIndex = 0;
			foreach (var emblem in clanCreationInfo.Emblems)
			{
				// Each emblem name becomes a skin path under /mod/ui/heraldry/.
				emblems.Add(new Style() { Skin = Skin.CreateSimple("/mod/ui/heraldry/" + emblem) });
			}

			view.SetServers(clanCreationInfo.DataCenters?.Select(d => My.MasterServer.GetRegionNameForDisplay(d.Name)).ToList() ?? new List<string>());
			// The region is chosen in this order: the data center passed to the constructor if the
			// server offers it, then the configured RegionPreference unless it is "Default", then
			// the closest server by ping.
			if(this.dataCenterID != -1 && clanCreationInfo.DataCenters?.Any(d => d.Id == this.dataCenterID) == true)
			{
				view.SetServer(My.MasterServer.GetRegionNameForDisplay(clanCreationInfo.DataCenters.FirstOrDefault(d => d.Id == this.dataCenterID).Name));
			}
			else
			{
				// No pref or a bunch of them, NOW check what we want
				if(!string.IsNullOrEmpty(ManualConfig.MyConfig.RegionPreference) && ManualConfig.MyConfig.RegionPreference != "Default" && clanCreationInfo.DataCenters?.Any(d => string.Equals(d.Name, ManualConfig.MyConfig.RegionPreference, StringComparison.InvariantCultureIgnoreCase)) == true)
				{
					view.SetServer(My.MasterServer.GetRegionNameForDisplay(ManualConfig.MyConfig.RegionPreference));
				}
				else
				{
					if (MatchmakingPinger._dataCentersInfo != null && MatchmakingPinger._serverPingLocations != null && MatchmakingPinger._serverPingLocations.Count > 0)
					{
						// Sorting by ping picks the smallest: with pings {1: 80, 2: 35} the key is
						// 2.
						var closestServerId = MatchmakingPinger._serverPingLocations.OrderBy(d => d.Value).FirstOrDefault().Key;
						var dataCenterName = MatchmakingPinger._dataCentersInfo.FirstOrDefault(d => d.Id == closestServerId)?.Name;

						// Unlike the config check, this name match is case-sensitive; if nothing
						// matches, no server is set.
						if (dataCenterName != null && clanCreationInfo.DataCenters?.Any(dc => dc.Name == dataCenterName) == true)
							view.SetServer(My.MasterServer.GetRegionNameForDisplay(dataCenterName));
					}
				}
			}

			// The selectors start at index 0 for both lists.
			emblemView.SetColour(backgroundColours[currentBackgroundIndex], backgroundNames[currentBackgroundIndex]);
			emblemView.SetEmblem(emblems[currentEmblemIndex]);
			view.SetOpenChecked();
		}

		void UpdateEmblemFromDetails()
		{
			if(existingDetails != null)
			{
				// An emblem the server no longer offers is appended, so the clan's current emblem
				// can still be shown and kept.
				if(!emblemNames.Contains(existingDetails.Emblem, StringComparer.InvariantCultureIgnoreCase))
				{
					emblemNames.Add(existingDetails.Emblem);
					emblems.Add(new Style() { Skin = Skin.CreateSimple("/mod/ui/heraldry/" + existingDetails.Emblem) });
				}

				currentEmblemIndex = emblemNames.FindIndex(n => string.Equals(n, existingDetails.Emblem, StringComparison.InvariantCultureIgnoreCase));
				// A colour not in the list falls back to the first entry.
				currentBackgroundIndex = backgroundColours.FindIndex(c => c.Value == existingDetails.BackgroundColour);
				if (currentBackgroundIndex == -1) currentBackgroundIndex = 0;
				emblemView.SetColour(backgroundColours[currentBackgroundIndex], backgroundNames[currentBackgroundIndex]);
				emblemView.SetEmblem(emblems[currentEmblemIndex]);
			}
		}

		void OnBackgroundPreviousClicked(Control sender)
		{
			// Wraps to the end: with 3 colours, stepping back from 0 gives 2.
			currentBackgroundIndex--;
			if (currentBackgroundIndex < 0)
			{
				currentBackgroundIndex = backgroundColours.Count - 1;
			}
			emblemView.SetColour(backgroundColours[currentBackgroundIndex], backgroundNames[currentBackgroundIndex]);
		}

		void OnBackgroundNextClicked(Control sender)
		{
			currentBackgroundIndex++;
			// Wraps to the start: with 3 colours, stepping forward from 2 gives 0.
			if (currentBackgroundIndex >= backgroundColours.Count)
			{
				currentBackgroundIndex = 0;
			}
			emblemView.SetColour(backgroundColours[currentBackgroundIndex], backgroundNames[currentBackgroundIndex]);
		}

		void OnEmblemPreviousClicked(Control sender)
		{
			currentEmblemIndex--;
			if (currentEmblemIndex < 0)
			{
				// Same wrap as for colours, using the emblem list length.
				currentEmblemIndex = emblems.Count - 1;
			}
			emblemView.SetEmblem(emblems[currentEmblemIndex]);
		}

		void OnEmblemNextClicked(Control sender)
		{
			currentEmblemIndex++;
			// Stepping past the last emblem returns to index 0.
			if (currentEmblemIndex >= emblems.Count)
			{
				currentEmblemIndex = 0;
			}
			emblemView.SetEmblem(emblems[currentEmblemIndex]);
		}
	} 
} 
