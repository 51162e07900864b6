/*
 * Checks how CharacterLevelingModel turns pending conversions, stat changes and perk purchases
 * into new points, stats and validity, each test starting from set current values.
 */
using System.Collections.Generic;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Battlegrounds.Models;
using Xunit;

namespace BelroTo.Tests.Common
{
	public class CharacterLevelingModelTests
	{
		[Fact]
		public void ConvertingBackRefundsTheUndonePart()
		{
			var model = new CharacterLevelingModel(new List<PerkDto>());
			model.CurrentPoints = new CharacterPointsModel { Stat = 10, Skill = 10, Currency = 10 };

			model.ConvertSkillToStat(3);
			model.ConvertStatToSkill(5);

			// 3 undo the pending conversion (+3 currency), 2 are new (-2).
			Assert.Equal(8, model.NewPoints.Currency);
			// Stat 10 + 3 - 5 = 8 and skill 10 - 3 + 5 = 12: points move in full, while currency
			// is charged only for the net 2.
			Assert.Equal(8, model.NewPoints.Stat);
			Assert.Equal(12, model.NewPoints.Skill);
			Assert.Equal(2, model.Changeset.Points.StatToSkill);
		}

		[Fact]
		public void LoweringBelowCurrentCostsRespecAndIsReplayedOnNewValues()
		{
			var model = new CharacterLevelingModel(new List<PerkDto>());
			model.CurrentStats = new CharacterStatsModel { Health = 10 };
			model.CurrentPoints = new CharacterPointsModel { Stat = 5, Respec = 1 };

			model.ChangeHealthStat(2);
			model.ChangeHealthStat(-3);

			// Undoing the pending +2 is free; the third level costs the one respec token.
			Assert.Equal(9, model.NewStats.Health);
			// Stat 5 - 2 + 2 + 1 = 6: the level below current refunds its point too.
			Assert.Equal(6, model.NewPoints.Stat);
			Assert.Equal(0, model.NewPoints.Respec);
			Assert.True(model.Valid);

			// New values are worked out from the current ones, so with no token the same pending
			// change leaves respec at -1 and the model invalid.
			model.CurrentPoints.Respec = 0;

			Assert.Equal(9, model.NewStats.Health);
			Assert.Equal(-1, model.NewPoints.Respec);
			Assert.False(model.Valid);
			Assert.True(model.HasChanges);
		}

		[Fact]
		public void PerkNeedsItsSkillTier()
		{
			var perk = new PerkDto { Type = CharacterPerk.Parry, Cost = 2, Skill = CharacterSkill.Melee, Tier = 3 };
			var model = new CharacterLevelingModel(new List<PerkDto> { perk });
			model.CurrentSkills = new CharacterSkillsModel { Melee = 2 };
			model.CurrentPoints = new CharacterPointsModel { Skill = 5 };

			model.BuyPerk(CharacterPerk.Parry);
			Assert.False(model.Valid);

			// The perk's 2 and the melee level together use all 5 skill points.
			model.ChangeMeleeSkill(1);
			Assert.True(model.Valid);
			Assert.Equal(0, model.NewPoints.Skill);
		}
	}
}
