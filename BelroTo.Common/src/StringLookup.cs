/*
 * Turns message ids into the English text shown to players, using one static table of templates.
 * Callers either get a template exactly as stored, or have its numbered placeholders filled
 * through string.Format, from a StringDto's parameters or from arguments passed directly. Every
 * overload falls back to the id's enum name when the table has no entry for it. An unmapped id
 * therefore still yields readable text instead of an exception, and that fallback text is never
 * formatted.
 */
using System.Collections.Generic;
using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Common
{
	public static class StringLookup
	{
		/// <summary>
		/// Built once, when the class is first used, and shared by every call. The collection
		/// initializer adds entries one at a time, so a repeated StringID key would throw
		/// ArgumentException during type initialization, and every later use of StringLookup would
		/// then fail with TypeInitializationException. The values are composite format strings:
		/// most have no placeholder, many use {0}, some such as ClanAlreadyExists and
		/// ConfirmRemovePlayer use {0} and {1}, and TreasuryNeedsGoldForUpkeep uses {0} through
		/// {2}. A literal brace added to any text must be doubled, or the formatting overloads
		/// throw FormatException on it.
		/// </summary>
		private static Dictionary<StringID, string> stringLookups = new Dictionary<StringID, string>()
		{
			{StringID.None, "" },
			{StringID.Success, "Success" },

			{StringID.AlreadyMember, "Already a member of a clan" },
			{StringID.NameTooShort, "Name too short" },
			{StringID.TagTooShort, "Tag too short" },
			{StringID.EmblemComboTaken, "Emblem + background combination already taken" },
			{StringID.ClanAlreadyExists, "Clan {0} already exists with tag {1}" },
			{StringID.ClanNotFound, "Clan Not Found" },
			{StringID.CannotJoinPrivateClan, "This is a private clan, an invitiation is needed" },
			{StringID.RequestedToJoinClan, "You have requested to join this clan" },
			{StringID.AlreadyRequestedToJoinThisClan, "You have already requested to join this clan, your request is waiting for approval" },
			{StringID.RequestedToJoinAnotherClan, "You have requested to join another clan" },
			{StringID.AlreadyRequestedToJoinAnotherClan, "You have already requested to join another clan" },
			{StringID.JoinRequestRejected, "Your request to join was rejected" },
			{StringID.JoinRequestedAlreadyRejected, "Your request to join this clan was already rejected" },
			{StringID.EvictedFromClan, "You were evicted from this clan" },
			{StringID.AlreadyHaveInvite, "You already have an invitation to join this clan that is waiting for you to accept" },
			{StringID.JoinRequestExpired, "Your previous request to join did not get a response" },
			{StringID.AreAMember, "You are a member of this clan" },
			{StringID.YouAreInvitedToJoin, "You have been invited to join this clan" },
			{StringID.NoDetailsFromServer, "Failed to get details from server" },
			{StringID.ServerErrorJoining, "Server error trying to join clan" },
			{StringID.JoinRequestSent, "Request to join has been sent, you will need to wait for approval" },
			{StringID.ServerErrorCancellingJoin, "Server error trying to cancel join request" },
			{StringID.JoinRequestCancelled, "Request to join clan has been cancelled" },
			{StringID.ErrorCreatingClan, "Server error creating clan" },
			{StringID.NotRetiredEnoughToCreate, "You must retire your character at least once to create a clan" },
			{StringID.NotRetiredEnoughToCreateTitle, "NOT RETIRED YET" },
			{StringID.ErrorUpdatingClan, "Server error updating clan" },
			{StringID.ErrorUpdatingClanMember, "Server error updating clan member" },
			{StringID.InvalidPlayer, "Player not found" },
			{StringID.AlreadyAccepted, "Player has already been accepted to clan" },
			{StringID.ErrorInviting, "Server error inviting members to clan" },
			{StringID.InviteSomeInClans, "The following player(s) are already in a clan: {0}" },
			{StringID.SomeInviteesNotPlayers, "Some of the invitees have not previously installed or played the game" },
			{StringID.InviteNotFound, "Could not find invitation to this clan" },
			{StringID.ServerErrorLeavingClan, "Server error leaving clan" },
			{StringID.NotAMember, "You are not a member of this clan" },
			{StringID.InvitedToJoinNotification, "You were invited to join clan \"{0}\"" },
			{StringID.RequestToJoinAcceptedNotification, "Your request to join clan \"{0}\" was accepted" },
			{StringID.RequestToJoinRejectedNotification, "Your request to join clan \"{0}\" was rejected" },
			{StringID.EvictedNotification, "You were evicted from clan \"{0}\"" },
			{StringID.NewRequestToJoinNotification, "There is a new request to join your clan" },
			{StringID.ErrorDisbandingClan, "There was a server error disbanding the clan" },
			{StringID.ErrorGettingFriends, "There was a server error checking the friends list" },
			{StringID.AllFriendsInvited, "All remaining friends are either members of a clan or have not yet played BelroTo" },
			{StringID.ConfirmDisbandClan, "All members, including you, will be removed.  Are you sure you want to disband your clan? " },
			{StringID.ConfirmRemovePlayer, "They will not be able to join another clan or be re-invited for {0} days. Are you sure you want to remove {1} from your clan?" },

			{StringID.SlotAlreadyBooked, "That timeslot is already booked" },
			{StringID.FailedDetermineClanMembership, "Failed to determine clan membership" },
			{StringID.NeedToAllowHoursBetweenSlots, "You have booked another battle: until that has finished, you cannot book another within {0} hours of it" },
			{StringID.ErrorGettingBattleSchedule, "An error occured contacting the server to fetch the list of battles" },
			{StringID.ErrorRequestingSlot, "An error occured whilst booking the timeslot" },
			{StringID.ErrorFetchingAvailableSlots, "An error occured contacting the server to fetch the available timeslots" },
			{StringID.WaitingForPlayers, "Waiting for more players to join" },
			{StringID.TooLateToJoinBattle, "Joining server timed out, it is now too late to join this battle" },
			{StringID.ConfirmTransferLeadership, "Are you sure you want to transfer leadership of your clan to {0} ?" },
			{StringID.PleaseChooseClanMember, "Please select a (fully joined) clan member from the members list" },
			{StringID.ErrorTransferringLeadership, "Server error whilst transferring leadership" },
			{StringID.ConfirmTitle, "CONFIRM" },

			{StringID.ConfirmDiscordNotification, "We highly recommend our Discord bot sends you a notification when a battle starts. Would you like to enable this now?" },
			{StringID.GoToBrowser, "Please go to your browser, follow the instructions, and click OK here once done..." },
			{StringID.DiscordNotJoinedServer, "Our bot knows about your Discord user, but still needs to verify if you have joined our Discord server.  Would you like to do this now?" },
			{StringID.RetryDiscordAuthorize, "It seems you didn't authorize our Discord bot yet, would you like to try again?" },

			{StringID.NeedClanForRaid, "Become a member of a clan to conquer fiefs!" },
			{StringID.ServerErrorGettingObjectives, "Error contacting server to obtain objectives" },
			{StringID.RaidAlreadyScheduled, "You have already started a raid, please wait for it to complete before starting a new one" },
			{StringID.NotPrimeTime, "This is not a prime time slot for your region" },
			{StringID.BelowTravelTime, "That time slot is earlier than the travel time needed for the objective" },
			{StringID.NotEnoughTroopsTitle, "LOW TROOPS" },
			{StringID.NotEnoughTroops, "It's suicide to attack with so few troops!" },
			{StringID.ErrorAcceptingPlayerForBattle, "Server error whilst trying to accept player for battle" },
			{StringID.ErrorDecliningPlayerForBattle, "Server error whilst trying to accept player for battle" },
			{StringID.InsufficientApprovalRightsForPlayerInTeam, "You do not have privileges to accept/decline players on this team" },

			{StringID.AttackTeamHasTooManyPlayersOnJoin, "Teams unbalanced, Defend team needs at least {0} before more attackers can join" },
			{StringID.DefendTeamHasTooManyPlayersOnJoin, "Teams unbalanced, Attack team needs at least {0} before more defenders can join" },
			{StringID.AttackTeamHasTooManyPlayersOnApprove, "Teams unbalanced, Defend team needs at least {0} before more attackers can be approved" },
			{StringID.DefendTeamHasTooManyPlayersOnApprove, "Teams unbalanced, Attack team needs at least {0} before more defenders can be approved" },

			{StringID.ServerErrorSigningUpEvent, "Server error signing up to event" },
			{StringID.ServerErrorLeavingEvent, "Server error leaving event" },
			{StringID.NotAllTroopsDeployed, "All the troops you assigned won't be available or deducted until your team is full" },
			{StringID.TeamFull, "The team is full" },
			{StringID.TooLateSignUpToBattle, "It is too late to sign up for this battle" },
			{StringID.AlreadySignedUpForBattle, "You are already signed up for this battle" },
			{StringID.NoSubsequentBattleFound, "No battle was found immediately after this one" },
			{StringID.NoSubsequentBattleFoundTooLateForNew, "No battle was found immediately after this one, and it's too late for a new one to be created" },
			{StringID.AutoJoinNext, "You have been automatically signed up to join the next {0} after this battle ends" },
			{StringID.AlreadySignedUpNext, "You are signed up to join the next {0} after this battle ends" },
			{StringID.SignedUpOtherEvent, "You are already signing up for another event at the same time" },
			{StringID.RaidIntroduction, "This is where you plan your raids. The commander of an attack can accept players after they sign up for a battle. To ensure balanced and enjoyable battles each team can have up to 4 more players than their opponents." },
			{StringID.TroopsToolTip, "Troops represent the size of your army. Troops are used to start raids, they are the number of spawns available to your team. You can get more troops by receiving loot chests." },
			{StringID.RequestedSignUpApprovalRequired, "Request sent, you will need to be approved before you can join the battle" },

			{StringID.ApprovedForAttack, "You are on the attacking team" },
			{StringID.ApprovedForDefend, "You are on the defending team" },
			{StringID.RequestedAttack, "Waiting for approval to join attackers" },
			{StringID.RequestedDefend, "Waiting for approval to join defenders" },
			{StringID.DeclinedAttack, "Request to join attackers was declined" },
			{StringID.DeclinedDefend, "Request to join defenders was declined" },

			{StringID.AttackAlreadyScheduled, "This fief is already under attack!" },
			{StringID.MustCaptureInner, "Capture your inner fiefs first!" },
			{StringID.MustCaptureOuter, "Capture your outer fiefs first!" },
			{StringID.CanInitiateAttack, "ATTACK !" },
			{StringID.AlreadyInArmy, "Your troops are already leading an army!" },
			{StringID.CannotAttackStronghold, "Strongholds are too fortified to attack!" },
			{StringID.CannotAttackFief, "Cannot attack this fief!" },
			{StringID.CannotAttackOwn, "Your clan holds this fief!" },
			{StringID.OtherClanNeedsToCaptureInner, "Protected for {0} until clan takes inner fiefs!"},
			{StringID.CannotAttackOtherInnerFiefs, "Too close to their stronghold!" },
			{StringID.StrategicMapIntroTitle, "Welcome to De Re Militari for {0}" },
			{StringID.StrategicMapIntroNeedClan, "Join a clan to launch your own attacks. In the meantime you can join other battles, look for the red crossed swords." },
			{StringID.StrategicMapIntroNeedMoreClanMembers, "Once your clan has {0} members it will build a stronghold and can launch attacks. In the meantime you can join other battles, look for the red crossed swords." },
			{StringID.StrategicMapIntroDifferentRegion, "This is not the region your clan normally plays in, so you won't see your stronghold here. You can join other battles in this region, just beware of higher ping times." },
			{StringID.StrategicMapIntroFUpkeepOverdue, "One or more of your clan members have not paid their full upkeep for {0} days.  Make sure they pay or you will lose your stronghold in {1}." },
			{StringID.StrategicMapIntroFallenStronghold, "Your stronghold has fallen as your members did not pay their upkeep. You can still join other battles on the map" },

			{StringID.StrategicMapTimeUntilStronghold, "Your stronghold cannot be created for another {0}" },
			{StringID.ConfirmClanDataCenterChange, "If you change your clan's region, any current stronghold and fiefs you have in Militari will be lost.  Are you sure?" },
			{StringID.OtherPlayerCannotJoinClanYet, "That player cannot join a clan for the next {0}" },
			{StringID.YouCannotJoinClanYet, "You cannot join a clan for the next {0}" },
			{StringID.YouCannotJoinWarning, "Warning: if you leave you cannot join a clan for the next {0}. Are you sure?" },
			{StringID.SomePlayersCannotJoinClanYet, "The following players cannot join a clan right now: {0}" },
			{StringID.ConfirmClanCreationGold, "Creating a clan costs {0} gold, are you sure?" },
			{StringID.NeedGoldForClanCreation, "You need {0} gold to create a clan" },
			{StringID.TeamFullTryLater, "Team full ... but please check back after the battle starts in case not everyone can make it" },
			{StringID.TryJoinBattle, "You can now try to join the battle" },
			{StringID.BattleNotFound, "Battle not found" },
			{StringID.RememberToJoinAt, "The battle will start {0}, don't forget to join from the battle list!\n\nYour battle attendance stats are recorded." },
			{StringID.ClientOutOfDate, "Your game is out of date, please update from Steam" },
			{StringID.SignUpSuccessTeamMessage, "{0}" },
			{StringID.TeamMessageHeading, "TEAM MESSAGE" },
			{StringID.ServerErrorSavingMessage, "Server error saving message for battle" },
			{StringID.UnsavedMessageChanges, "You have unsaved message changes, are you sure you want to lose them?" },
			{StringID.RequestedSignUpTeamFull, "Team is full, waiting for the commander to approve you." },
			{StringID.RequestedSignUpUnbalanced, "Teams are unbalanced, waiting for the commander to approve you." },
			{StringID.ImmediateBattleMoreNeeded, "Players may sign up to your battle immediately!   {0} more players are needed before it will start." },
			{StringID.BattleSchedulerIntroTitle, "Welcome to the battle scheduler!" },
			{StringID.BattleSchedulerIntro, "When you click BATTLES in the top bar, you will see a list of fights you can sign up for.\n\nYou can create your own by\nclicking NEW BATTLE." },

			{StringID.NotEnoughGold, "You do not have enough gold" },
			{StringID.ServerErrorContributingToTreasury, "An error occured talking to server whilst contributing to clan treasury" },
			{StringID.TreasuryNeedsGoldForUpkeep, "Your clan needs to pay an upkeep of {0}c on {1} morning, but only has {2}c in the treasury.   Would you to contribute ?" },
			{StringID.CannotScheduleUpkeepNotPaid, "Because your clan's upkeep was not paid, you cannot stage new attacks until {0}" },
			{StringID.StrategicMapIntroUpkeepNotPaid, "Your clan's upkeep was not paid - you cannot stage new Militari attacks and will not earn anything from your fiefs until {0}" },

			{StringID.ArmyCreatedSuccess, "Your army will start marching {0}. Clan members can add regiments of troops at your stronghold.\n\nRemember {1} minimum troops are needed." },
			{StringID.ArmyFull, "This army is full, no more troops can be added to attack that fief." },
			{StringID.ServerErrorUpdatingRegiment, "Error communicating with server to update your regiment" },
			{StringID.AlreadyCommittedTroops, "Your already have troops committed to an army." },
			{StringID.RegimentNotFound, "Cannot find your regiment, was army disbanded perhaps?" },
			{StringID.CannotEnlistToOtherClanArmy, "You cannot enlist your regiment to another clan's army."},
			{StringID.NotEnoughTroopsAvailable, "You only have {0} troops still available."},
			{StringID.ArmyNotEnlisting, "This army is no longer enlisting troops" },
			{StringID.CannotReduceTroops, "You cannot reduce the number of troops committed to an army" },
			{StringID.CannotFindAttackArmy, "You do not have an army eligible to attack that objective yet (maybe someone else is attacking?)" },
			{StringID.ClanAlreadyTargetting, "Your clan already targetting" },
			{StringID.OnlyAllowedToShareOneArmy, "Until your retire, you are only allowed to share your troops with 1 army" },
			{StringID.OnlyAllowedToShareTroopsLimitTitle, "As a {0} you are only allowed to share your troops with {1} armies" },
			{StringID.BelowScheduledMinTime, "You cannot schedule a raid that soon" },
			{StringID.NotAuthorizedToSchedule, "You are not authorized to schedule the attack for this army" },
			{StringID.CannotCreateArmyUpkeepNotPaid, "Because your clan's upkeep was not paid, you cannot create armies/regiments until {0}"},

			{StringID.IntroCannotDecreaseTroops, "Use this box to increase the troops in your regiment, but you may not reduce troops already committed." },
			{StringID.OthersAlreadyTargettingConfirmEnlist, "Another clan is going to attack this fief, you may have to queue when you reach it, do you still want to create an army?" },
			{StringID.OthersAlreadyTargettingWarning, "Another clan is targetting {0}, you may choose to either disband (return troops) or let the march happen anyway" },
			{StringID.ConfirmRetreat, "Are you sure you want to retreat and disband this army?" },
			{StringID.CannotDisband, "You are not allowed to disband the army at this time" },
			{StringID.CannotAmbush, "You are not currently allowed to ambush that army " },
			{StringID.MinimumTroopsNeeded, "At least {0} troops are needed to create this army, and more may be needed before marching" },
			{StringID.NotEnoughPrimeTimeBeforeBattle, "There need to be at least {0} hours in prime time before the battle starts" },

			{StringID.NoAvailableTimeslots, "No timeslots are available to schedule this battle.   Either the servers for your region are fully booked during prime time, or it is too short notice to schedule." },
			{StringID.CanInitiateAmbush, "AMBUSH !" },
			{StringID.CannotAmbushDefault, "Cannot Ambush" },
			{StringID.InsufficientAmbushNotice, "Not enough time to organise ambush" },
			{StringID.NoAmbushOutsidePrimeTime, "Your army would be too tired!" },
			{StringID.CannotAmbushInTime, "Cannot ambush in time" },
			{StringID.AmbushTooCloseToStronghold, "Ambush would be too close to stronghold" },
			{StringID.AlreadyAmbushed, "Already being ambushed" },
			{StringID.CannotAmbushOwnClan, "Cannot ambush your own clan" },
			{StringID.CanOnlyAmbushMarching, "Can only ambush marching clans" },
			{StringID.NeedClanForAmbush, "Become a member of a clan to ambush" }
		};

		/// <summary>
		/// Returns the stored template without formatting, so placeholders stay in the text. For
		/// StringID.NotEnoughTroopsAvailable the result is literally "You only have {0} troops
		/// still available." This overload suits ids whose text has no placeholder, or callers that
		/// format the text themselves afterwards.
		/// </summary>
		public static string GetString(StringID id)
		{
			// ContainsKey guards the indexer below, which would otherwise throw
			// KeyNotFoundException for an enum member that has no entry in the table.
			if (!stringLookups.ContainsKey(id))
			{
				// Enum ToString gives the member name, such as ClanNotFound, so missing text shows
				// up on screen as that name.
				return id.ToString();
			}
			return stringLookups[id];
		}

		/// <summary>
		/// Reads the id and its arguments from one StringDto. A null stringWithParams throws
		/// NullReferenceException when its Id is read.
		/// </summary>
		public static string GetString(StringDto stringWithParams)
		{
			if (!stringLookups.ContainsKey(stringWithParams.Id))
			{
				// As in the other overloads, the fallback ignores the parameters and returns only
				// the enum name.
				return stringWithParams.Id.ToString();
			}
			// A null Params falls back to an empty string array. Array covariance passes that
			// array to string.Format as the whole argument list, not as a single argument. With no
			// arguments, a template containing {0} throws FormatException, while a template with
			// no placeholder comes back unchanged. Arguments beyond the highest placeholder are
			// ignored.
			return string.Format(stringLookups[stringWithParams.Id], stringWithParams.Params?.ToArray() ?? new string[] { });
		}


		/// <summary>
		/// Formats the template with arguments passed directly.
		/// GetString(StringID.NotEnoughTroopsAvailable, 12) returns "You only have 12 troops still
		/// available." ConfirmRemovePlayer expects the day count first and the player second, to
		/// match {0} and {1}.
		/// </summary>
		public static string GetString(StringID id, params object[] p)
		{
			if (!stringLookups.ContainsKey(id))
			{
				// This fallback skips string.Format, so the arguments are dropped and the caller
				// sees only the enum name.
				return id.ToString();
			}
			// string.Format turns the arguments into text using the current culture, so the same
			// number can print with different separators on different systems. Passing fewer
			// arguments than the highest placeholder needs throws FormatException.
			return string.Format(stringLookups[id], p);
		}
	}
}
