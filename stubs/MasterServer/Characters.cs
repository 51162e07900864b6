// Stands in for the master server's character actions (BelroTo.Mod's CharactersModel): leveling
// changesets checked with BelroTo.Common's own leveling model, respec tokens, appearance, title,
// retirement, loot chests and quest claims. The answer is an empty 200 (the client then reloads the barracks data).
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Battlegrounds.Models;
using BelroTo.Common.Common;
using static MasterServer.Server;

namespace MasterServer
{
	static class Characters
	{
		const string P = "api/Battlegrounds/Barracks/Character/";

		public static void Register()
		{
			Act("ApplyLevelingChangeset", (r, c) =>
			{
				var m = Leveling(c, r.BodyAs<CharacterLevelingChangesetDto>() ?? new CharacterLevelingChangesetDto(), c.Points);
				if (!m.Valid)
					return "Invalid changeset";
				Keep(c, m, m.NewPoints.ToDto());
				return null;
			});
			// a full respec token or a Masterwort root is used up; what it gives back is the real backend's
			// rule (the stand-in keeps none): the character stays as it is
			Act("ApplyFullRespec", (r, c) =>
			{
				if (c.Points.FullRespec <= 0)
					return "No full respec left";
				c.Points.FullRespec--;
				return null;
			});
			Act("ApplyRespecItem", (r, c) =>
			{
				if (c.Points.RespecItems <= 0)
					return "No respec item left";
				c.Points.RespecItems--;
				return null;
			});
			Act("SetAppearance", (r, c) =>
			{
				var dto = r.BodyAs<BarrackCharacterDto>() ?? new BarrackCharacterDto();
				c.CharMorphData = dto.CharMorphData;
				c.VisualFeatures = dto.VisualFeatures ?? new List<VisualFeatureDto>();
				return null;
			});
			Act("SetTitle", (r, c) =>
			{
				var title = c.Titles.FirstOrDefault(t => t.Id == r.QL("titleId"));
				c.SelectedTitle = title ?? c.SelectedTitle;
				return title == null ? "Unknown title" : null;
			});
			// the character starts its next generation; what the choice gives is the real backend's rule
			Act("Retire", (r, c) =>
			{
				c.Generation++;
				return null;
			});

			// a chest's contents are the real backend's to choose: the stand-in opens it empty
			On("POST", P + "OpenChest/{id}", r => Chests(r, new[] { (Rarity)(int)r.QL("rarity", 0) }, false));
			On("POST", P + "OpenAllChests/{id}", r => Chests(r, new[] { Rarity.Common, Rarity.Uncommon, Rarity.Rare, Rarity.Royal }, true));

			Act("CompleteQuest", (r, c) =>
			{
				var quest = r.Player.Quests.FirstOrDefault(q => q.QuestId == r.QL("questId"));
				if (quest == null || quest.RewardsClaimed || !QuestConstants.QuestIsComplete(quest))
					return "Quest not complete";
				quest.RewardsClaimed = true;
				return null;
			});
			Act("SkipTutorialQuests", (r, c) =>
			{
				r.Player.Quests.RemoveAll(q => QuestConstants.OnBoarding.OnboardingQuests.Contains(q.QuestType));
				return null;
			});
			Act("IncrementOfflineObjective", (r, c) =>
			{
				Barracks.Increment(r.Player, (QuestObjective)Enum.Parse(typeof(QuestObjective), r.Q("objective")), 1);
				return null;
			});
		}

		static CharacterLevelingModel Leveling(BarrackCharacterDto c, CharacterLevelingChangesetDto dto, CharacterPointsDto points)
		{
			var changeset = new CharacterLevelingChangesetModel();
			changeset.FromDto(dto);
			return new CharacterLevelingModel(Store.Template.MasterData.Perks)
			{
				CurrentPoints = new CharacterPointsModel(points),
				CurrentStats = new CharacterStatsModel(c.Stats),
				CurrentSkills = new CharacterSkillsModel(c.Skills),
				CurrentPerks = new List<CharacterPerk>(c.Perks),
				Changeset = changeset
			};
		}

		static void Keep(BarrackCharacterDto c, CharacterLevelingModel m, CharacterPointsDto points)
		{
			c.Points = points;
			c.Stats = m.NewStats.ToDto();
			c.Skills = m.NewSkills.ToDto();
			c.Perks = m.NewPerks.Where(x => x.Bought).Select(x => x.MasterData.Type).ToList();
		}

		/// <summary>POST .../{action}/{characterId} on the caller's character; a returned text is a 400.</summary>
		static void Act(string action, Func<Req, BarrackCharacterDto, string> apply)
		{
			On("POST", P + action + "/{id}", r =>
			{
				if (r.Id != r.Player.Character.Id.ToString())
					return Fail(403, "Not your character");
				var error = apply(r, r.Player.Character);
				return error == null ? Text("") : Fail(400, error);
			});
		}

		static object Chests(Req r, Rarity[] rarities, bool all)
		{
			var points = r.Player.Character.Points;
			var opened = rarities.Where(x => ChestCount(points, x) > 0).ToList();
			if (r.Id != r.Player.Character.Id.ToString() || opened.Count == 0)
				return Fail(400, "No chest to open");
			foreach (var x in opened)
				GameServers.AddChests(points, x, all ? -ChestCount(points, x) : -1);
			return new ChestRewardsDto { Rarity = (int)opened.Max() };
		}

		static int ChestCount(CharacterPointsDto p, Rarity x) =>
			x == Rarity.Common ? p.CommonChests : x == Rarity.Uncommon ? p.UncommonChests : x == Rarity.Rare ? p.RareChests : p.RoyalChests;
	}
}
