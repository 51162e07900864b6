/*
 * Projects a character's points, stats, skills and perks after a pending set of leveling changes,
 * and reports whether that result is affordable and whether anything is pending. The Current
 * objects hold the starting state and the Changeset holds the pending deltas. CalculateNew copies
 * Current into the New objects, zeroes the changeset, and replays the saved deltas through the
 * same public change methods a caller uses. Each change method updates New and the Changeset
 * together, then refreshes Valid and HasChanges. Assigning a Current object or the Changeset, or
 * any property change on the current points, stats or skills, triggers a full recalculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Common.Battlegrounds.Dto;

namespace BelroTo.Common.Battlegrounds.Models
{
    public class CharacterLevelingModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Read-only Properties

        /// <summary>
        /// CalculateNew copies into these same instances rather than replacing them, so listeners
        /// attached to them stay attached.
        /// </summary>
        public CharacterPointsModel NewPoints { get; private set; } = new CharacterPointsModel();

        public CharacterStatsModel NewStats { get; private set; } = new CharacterStatsModel();

        public CharacterSkillsModel NewSkills { get; private set; } = new CharacterSkillsModel();

        /// <summary>
        /// Holds one entry per master-data perk, built once by the constructor. Bought and the
        /// requirement flags on each entry are recomputed on every recalculation.
        /// </summary>
        public List<CharacterLevelingPerkModel> NewPerks { get; private set; } = new List<CharacterLevelingPerkModel>();

        #endregion Read-only Properties

        #region Constructor

        /// <summary>
        /// Only builds the perk list; the New values stay at their defaults until the first
        /// recalculation. A null list makes InitNewPerks throw a NullReferenceException.
        /// </summary>
        public CharacterLevelingModel(List<PerkDto> masterDataPerks)
        {
            _masterDataPerks = masterDataPerks;

            InitNewPerks();
        }

        #endregion Constructor

        #region Current Points, Stats, Skills and Perks

        /// <summary>
        /// The master-data list is kept as passed in; InitNewPerks reads it once.
        /// </summary>
        private List<PerkDto>         _masterDataPerks;
        private CharacterPointsModel  _currentPoints;
        private CharacterStatsModel   _currentStats;
        private CharacterSkillsModel  _currentSkills;
        private List<CharacterPerk>   _currentPerks;
        private CharacterLevelingChangesetModel _changeset;

        /// <summary>
        /// The lazy getter goes through the setter, so the first read subscribes to the fresh
        /// object and runs a full recalculation. Assigning null throws; assigning the same instance
        /// does nothing.
        /// </summary>
        public CharacterPointsModel CurrentPoints
        {
            get { return _currentPoints ?? (CurrentPoints = new CharacterPointsModel()); }
            set
            {
                if(value == null) { throw new ArgumentNullException(nameof(value)); }
                if(ReferenceEquals(_currentPoints, value)) { return; }

                var before = _currentPoints;
                _currentPoints = value;
                OnCurrentPointsChanged(before);
            }
        }

        public CharacterStatsModel CurrentStats
        {
            get { return _currentStats ?? (CurrentStats = new CharacterStatsModel()); }
            set
            {
                if(value == null) { throw new ArgumentNullException(nameof(value)); }
                if(ReferenceEquals(_currentStats, value)) { return; }

                var before = _currentStats;
                _currentStats = value;
                OnCurrentStatsChanged(before);
            }
        }

        public CharacterSkillsModel CurrentSkills
        {
            get { return _currentSkills ?? (CurrentSkills = new CharacterSkillsModel()); }
            set
            {
                if(value == null) { throw new ArgumentNullException(nameof(value)); }
                if(ReferenceEquals(_currentSkills, value)) { return; }

                var before = _currentSkills;
                _currentSkills = value;
                OnCurrentSkillsChanged(before);
            }
        }

        /// <summary>
        /// Unlike the other Current properties, the list raises no change events. Adding or
        /// removing items in place does not recalculate; assign a new list to apply a change.
        /// </summary>
        public List<CharacterPerk> CurrentPerks
        {
            get { return _currentPerks ?? (CurrentPerks = new List<CharacterPerk>()); }
            set
            {
                if(value == null) { throw new ArgumentNullException(nameof(value)); }
                if(ReferenceEquals(_currentPerks, value)) { return; }

                var before = _currentPerks;
                _currentPerks = value;
                OnCurrentPerksChanged(before);
            }
        }

        /// <summary>
        /// The lazy getter fills the field directly, so creating the default changeset does not
        /// recalculate. The setter checks neither null nor sameness: every assignment recalculates,
        /// and a null value is replaced by a fresh empty changeset as soon as the recalculation
        /// reads it.
        /// </summary>
        public CharacterLevelingChangesetModel Changeset
        {
            get { return _changeset ?? (_changeset = new CharacterLevelingChangesetModel()); }
            set
            {
                _changeset = value;
                OnChangesetChanged();
            }
        }

        #endregion Current Points, Stats, Skills and Perks

        #region Read-only Result properties to indicate effects

        private bool _valid;
        private bool _hasChanges;

        /// <summary>
        /// True when none of the four checked New point totals is negative and no bought perk
        /// misses its skill tier; only UpdateValidAndHasChanges sets it.
        /// </summary>
        public bool Valid
        {
            get { return _valid; }
            private set
            {
                if(_valid == value) { return; }

                _valid = value;
                OnValidChanged();
            }
        }

        /// <summary>
        /// Reflects only the Changeset contents, not a comparison of New against Current.
        /// </summary>
        public bool HasChanges
        {
            get { return _hasChanges; }
            private set
            {
                if(_hasChanges == value) { return; }

                _hasChanges = value;
                OnHasChangesChanged();
            }
        }

        #endregion Read-only Result properties to indicate effects

        #region Reset Changeset

        public void ResetChangeset()
        {
            ResetChangeset(true);
        }

        /// <summary>
        /// Passing false lets CalculateNew clear the changeset before replaying it without starting
        /// a nested recalculation.
        /// </summary>
        private void ResetChangeset(bool triggerCalculateNew)
        {
            Changeset.Points.Respec  = 0;
            // Zeroing the balance through its setter clears both conversion sides.
            Changeset.Points.StatToSkillConversionBalance = 0;

            Changeset.Stats.AttackSpeed   = 0;
            Changeset.Stats.Damage        = 0;
            Changeset.Stats.Health        = 0;
            Changeset.Stats.MovementSpeed = 0;

            Changeset.Skills.Armor    = 0;
            Changeset.Skills.Cavalry  = 0;
            Changeset.Skills.Melee    = 0;
            Changeset.Skills.Ranged   = 0;

            Changeset.BoughtPerks.Clear();
            Changeset.SoldPerks.Clear();

            if (triggerCalculateNew)
            {
                CalculateNew();
            }
        }

        #endregion Reset Changeset

        #region Change Stats/Skills

        /// <summary>
        /// Each of the four stat wrappers forwards to ChangeStat, which clamps the delta and prices
        /// it.
        /// </summary>
        public void ChangeHealthStat(int points)
        {
            ChangeStat(points, CharacterStat.Health);
        }

        public void ChangeDamageStat(int points)
        {
            ChangeStat(points, CharacterStat.Damage);
        }

        public void ChangeMovementSpeedStat(int points)
        {
            ChangeStat(points, CharacterStat.MovementSpeed);
        }

        public void ChangeAttackSpeedStat(int points)
        {
            ChangeStat(points, CharacterStat.AttackSpeed);
        }

        /// <summary>
        /// Each of the four skill wrappers forwards to ChangeSkill, which also refreshes the perk
        /// tier flags.
        /// </summary>
        public void ChangeMeleeSkill(int points)
        {
            ChangeSkill(points, CharacterSkill.Melee);
        }

        public void ChangeRangedSkill(int points)
        {
            ChangeSkill(points, CharacterSkill.Ranged);
        }

        public void ChangeCavalrySkill(int points)
        {
            ChangeSkill(points, CharacterSkill.Cavalry);
        }

        public void ChangeArmorSkill(int points)
        {
            ChangeSkill(points, CharacterSkill.Armor);
        }

        #endregion Change Stats/Skills

        #region Perks

        /// <summary>
        /// First throws InvalidOperationException when the perk type has no master-data entry, and
        /// buying a perk already marked Bought does nothing. The cost comes out of NewPoints.Skill.
        /// The tier requirement is not checked here; an unmet tier makes Valid false later.
        /// </summary>
        public void BuyPerk(CharacterPerk perk)
        {
            var newPerk     = NewPerks.First(e => e.MasterData.Type == perk);
            if(newPerk.Bought) { return; }

            NewPoints.Skill -= newPerk.MasterData.Cost;
            newPerk.Bought   = true;
            // Rebuying a perk sold in this changeset cancels the sale instead of recording a
            // purchase, so selling and then buying the same perk leaves no perk entry in the
            // changeset.
            if(Changeset.SoldPerks.Contains(perk))
            {
                Changeset.SoldPerks.Remove(perk);
            } else if(!Changeset.BoughtPerks.Contains(perk))
            {
                Changeset.BoughtPerks.Add(perk);
            }

            UpdateValidAndHasChanges();
        }

        /// <summary>
        /// Mirrors BuyPerk: selling a perk not marked Bought does nothing, and the cost is refunded
        /// to NewPoints.Skill.
        /// </summary>
        public void SellPerk(CharacterPerk perk)
        {
            var newPerk     = NewPerks.First(e => e.MasterData.Type == perk);
            if(!newPerk.Bought) { return; }

            NewPoints.Skill += newPerk.MasterData.Cost;
            newPerk.Bought   = false;
            // Selling a perk bought in this changeset cancels the purchase instead of recording a
            // sale.
            if(Changeset.BoughtPerks.Contains(perk))
            {
                Changeset.BoughtPerks.Remove(perk);
            } else if(!Changeset.SoldPerks.Contains(perk))
            {
                Changeset.SoldPerks.Add(perk);
            }

            UpdateValidAndHasChanges();
        }

        #endregion Perks

        #region Convert Stats and Skills

        /// <summary>
        /// Moves points from Stat to Skill one for one. Each new conversion is charged one
        /// Currency. Pending skill-to-stat conversions are cancelled first, and each one cancelled
        /// refunds one Currency. Negative input throws.
        /// </summary>
        public void ConvertStatToSkill(int points)
        {
            if(points < 0) { throw new ArgumentOutOfRangeException(nameof(points)); }

            var effectivePoints = points;
            var changeBalance   = Changeset.Points.StatToSkillConversionBalance;
            // effectivePoints becomes the part left after cancelling pending opposite conversions,
            // and changeBalance the opposite conversions still pending. Example: balance -3 and
            // points 5 give 2 and 0; balance -5 and points 2 give 0 and -3.
            if(changeBalance < 0)
            {
                effectivePoints += changeBalance;
                if(effectivePoints < 0) { effectivePoints = 0; }

                changeBalance += points;
                if(changeBalance > 0) { changeBalance = 0; }
            }

            var positive             = effectivePoints;
            var negative             = points - effectivePoints;
            // Example: balance -3 and points 5 give 2 - 3 = -1, so Currency rises by 1, and the
            // balance ends at 0 + 2 = 2.
            var maxSkillToStatPoints = positive - negative;

            NewPoints.Stat          -= points;
            NewPoints.Skill         += points;
            NewPoints.Currency      -= maxSkillToStatPoints;

            // When the starting balance is 0 or positive, changeBalance is that balance and the
            // new points add on top of it.
            Changeset.Points.StatToSkillConversionBalance = changeBalance + effectivePoints;

            UpdateValidAndHasChanges();
        }

        /// <summary>
        /// Mirrors ConvertStatToSkill in the skill-to-stat direction, treating the positive side of
        /// the balance as the pending opposite conversions.
        /// </summary>
        public void ConvertSkillToStat(int points)
        {
            if(points < 0) { throw new ArgumentOutOfRangeException(nameof(points)); }

            var newChange         = points;
            var changeBalance     = Changeset.Points.StatToSkillConversionBalance;
            // Example: balance 4 and points 6 give newChange 2 and changeBalance 0; Currency then
            // rises by 4 - 2 = 2, and the balance ends at -2.
            if(changeBalance > 0)
            {
                newChange     -= changeBalance;
                if(newChange < 0) { newChange = 0; }

                changeBalance -= points;
                if(changeBalance < 0) { changeBalance = 0; }
            }

            var positive          = newChange;
            var negative          = points - newChange;
            var maxSkillToStatPoints = positive - negative;

            NewPoints.Stat        += points;
            NewPoints.Skill       -= points;
            NewPoints.Currency    -= maxSkillToStatPoints;

            Changeset.Points.StatToSkillConversionBalance = changeBalance - newChange;

            UpdateValidAndHasChanges();
        }

        #endregion Convert Stats and Skills

        #region Changing Respec

        /// <summary>
        /// Costs one Currency per respec. Going below zero is allowed here and only shows as Valid
        /// false. Negative amounts throw.
        /// </summary>
        public void BuyRespec(int amount)
        {
            if(amount < 0) { throw new ArgumentException(nameof(amount)); }

            NewPoints.Respec   += amount;
            NewPoints.Currency -= amount;

            Changeset.Points.Respec += amount;

            UpdateValidAndHasChanges();
        }

        /// <summary>
        /// Reverses BuyRespec. The changeset count may go below zero, and CalculateNew replays a
        /// negative count through SellRespec.
        /// </summary>
        public void SellRespec(int amount)
        {
            if(amount < 0) { throw new ArgumentException(nameof(amount)); }

            NewPoints.Respec    -= amount;
            NewPoints.Currency  += amount;

            Changeset.Points.Respec -= amount;

            UpdateValidAndHasChanges();
        }

        #endregion Changing Respec

        #region PropertyChanged events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion PropertyChanged events

        #region On-changed handlers

        /// <summary>
        /// Applies a stat delta, clamped so the stat stays within 3 to 30, at one Stat point per
        /// level while tracking respec use. Example: stat 4 and points -3 target 1, so points
        /// shrinks to -1; stat 3 and points -2 shrinks to 0 and returns unchanged.
        /// </summary>
        private void ChangeStat(int points, CharacterStat stat)
        {
            if (points == 0)
            {
                return;
            }

            var newValue = NewStats[stat] + points;
            if (newValue < 3)
            {
                points += 3 - newValue;
                if (points >= 0)
                {
                    return;
                }
            }
            else if (newValue > 30)
            {
                // Example: stat 29 and points 5 target 34, so points drops to 1.
                points -= newValue - 30;
                if (points <= 0)
                {
                    return;
                }
            }

            if (points < 0)
            {
                // Lowering costs one respec point per level, except for levels added earlier in
                // this same changeset, which come off free. Example: changeset +2 and points -3
                // refund 3 Stat points, cost 1 respec point, and leave the changeset at -1.
                var respecItemPoints = points * -1;
                if(Changeset.Stats[stat] > 0)
                {
                    respecItemPoints -= Changeset.Stats[stat];
                    if(respecItemPoints < 0) { respecItemPoints = 0; }
                }

                var statPoints = points * -1;
                NewStats[stat] += points;
                NewPoints.Stat += statPoints;
                NewPoints.Respec -= respecItemPoints;
                Changeset.Stats[stat] += points;
            }
            else
            {
                var respecItemPoints = 0;
                // Raising a level that this changeset lowered gives back its respec point, up to
                // the lowered count. Example: changeset -2 and points 3 refund 2 respec points and
                // cost 3 Stat points.
                if(Changeset.Stats[stat] < 0)
                {
                    respecItemPoints = Math.Min(points, Changeset.Stats[stat] * -1);
                }
                
                var statPoints = points;
                NewStats[stat] += points;
                NewPoints.Stat -= statPoints;
                NewPoints.Respec += respecItemPoints;
                Changeset.Stats[stat] += points;
            }

            UpdateValidAndHasChanges();
        }

        /// <summary>
        /// Uses the same scheme as ChangeStat, but the level range is 1 to 5 and each level costs
        /// or refunds three Skill points; for example, raising by 2 costs 6.
        /// </summary>
        private void ChangeSkill(int points, CharacterSkill skill)
        {
            if (points == 0)
            {
                return;
            }

            var newValue = NewSkills[skill] + points;
            if (newValue < 1)
            {
                points += 1 - newValue;
                if (points >= 0)
                {
                    return;
                }
            }
            else if (newValue > 5)
            {
                points -= newValue - 5;
                if (points <= 0)
                {
                    return;
                }
            }

            if (points < 0)
            {
                var respecItemPoints = points * -1;
                if(Changeset.Skills[skill] > 0)
                {
                    respecItemPoints -= Changeset.Skills[skill];
                    if(respecItemPoints < 0) { respecItemPoints = 0; }
                }

                var skillPoints = points * -1 * 3;
                NewSkills[skill] += points;
                NewPoints.Skill += skillPoints;
                NewPoints.Respec -= respecItemPoints;
                Changeset.Skills[skill] += points;
            }
            else
            {
                var respecItemPoints = 0;
                if(Changeset.Skills[skill] < 0)
                {
                    respecItemPoints = Math.Min(points, Changeset.Skills[skill] * -1);
                }
                
                var skillPoints = points * 3;
                NewSkills[skill] += points;
                NewPoints.Skill -= skillPoints;
                NewPoints.Respec += respecItemPoints;
                Changeset.Skills[skill] += points;
            }

            // Skill levels decide which perks meet their tier, so the flags are refreshed before
            // validity is computed from them.
            UpdatePerkRequirements();
            UpdateValidAndHasChanges();
        }

        #endregion On-changed handlers

        #region On-values changed

        /// <summary>
        /// Moves the subscription from the old points object to the new one, so later in-place
        /// edits to the current points also recalculate, then recalculates once for the swap
        /// itself.
        /// </summary>
        private void OnCurrentPointsChanged(CharacterPointsModel before)
        {
            if(before != null) { before.PropertyChanged -= CurrentPointsPropertyChanged; }
            if(CurrentPoints != null) { CurrentPoints.PropertyChanged += CurrentPointsPropertyChanged; }

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(CurrentPoints)));
            CurrentPointsPropertyChanged(this, null);
        }

        private void OnCurrentStatsChanged(CharacterStatsModel before)
        {
            if(before != null) { before.PropertyChanged -= CurrentStatsPropertyChanged; }
            if(CurrentStats != null) { CurrentStats.PropertyChanged += CurrentStatsPropertyChanged; }

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(CurrentStats)));
            CurrentStatsPropertyChanged(this, null);
        }

        private void OnCurrentSkillsChanged(CharacterSkillsModel before)
        {
            if(before != null) { before.PropertyChanged -= CurrentSkillsPropertyChanged; }
            if(CurrentSkills != null) { CurrentSkills.PropertyChanged += CurrentSkillsPropertyChanged; }

            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(CurrentSkills)));
            CurrentSkillsPropertyChanged(this, null);
        }

        /// <summary>
        /// The perk list has no events to subscribe to, so only the swap itself triggers a
        /// recalculation.
        /// </summary>
        private void OnCurrentPerksChanged(List<CharacterPerk> before)
        {
            CalculateNew();
        }

        private void OnChangesetChanged()
        {
            CalculateNew();
        }

        private void OnValidChanged()
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Valid)));
        }

        private void OnHasChangesChanged()
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(HasChanges)));
        }

        #endregion On-values changed

        #region PropertyChanged event handlers

        /// <summary>
        /// The sender and arguments are ignored; any property change on the current object triggers
        /// a full recalculation.
        /// </summary>
        private void CurrentPointsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CalculateNew();
        }

        private void CurrentStatsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CalculateNew();
        }

        private void CurrentSkillsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            CalculateNew();
        }

        #endregion PropertyChanged event handlers

        #region Initialize Perks

        /// <summary>
        /// Each entry starts with Bought and both requirement flags false until CalculateNew sets
        /// them.
        /// </summary>
        private void InitNewPerks()
        {
            foreach(var masterData in _masterDataPerks)
            {
                var newPerk = new CharacterLevelingPerkModel(masterData);
                NewPerks.Add(newPerk);
            }
        }

        #endregion Initialize Perks

        #region Calculate New stuff

        /// <summary>
        /// Rebuilds every New value from scratch. It copies Current into New and marks perks owned
        /// according to CurrentPerks. It then replays a copy of the changeset through the public
        /// change methods, so clamps, refunds and costs are recomputed against the present base,
        /// and a replayed entry can shrink or vanish.
        /// </summary>
        private void CalculateNew()
        {
            NewPoints.CopyFrom(CurrentPoints);
            NewStats.CopyFrom(CurrentStats);
            NewSkills.CopyFrom(CurrentSkills);
            foreach (var newPerk in NewPerks)
            {
                newPerk.Bought = CurrentPerks.Exists(e => e == newPerk.MasterData.Type);
                // The waiver flag is cleared here, and the tier flags are recomputed after the
                // skills are replayed.
                newPerk.NoSkillTierRequirement = false;
            }

            // The replay reads from localChangeset while the live changeset is zeroed and refilled
            // by the change methods; without the reset, each replayed delta would be added on top
            // of itself.
            var localChangeset = Changeset.Clone();
            ResetChangeset(false);

            if(localChangeset.Points.Respec > 0)
            {
                BuyRespec(localChangeset.Points.Respec);
            } else if(localChangeset.Points.Respec < 0)
            {
                SellRespec(-localChangeset.Points.Respec);
            }

            // The reset zeroed the balance, so each conversion starts with no pending opposite
            // conversions to cancel.
            if(localChangeset.Points.SkillToStat > 0)
            {
                ConvertSkillToStat(localChangeset.Points.SkillToStat);
            }

            if(localChangeset.Points.StatToSkill > 0)
            {
                ConvertStatToSkill(localChangeset.Points.StatToSkill);
            }

            if(localChangeset.Stats.AttackSpeed != 0)
            {
                ChangeAttackSpeedStat(localChangeset.Stats.AttackSpeed);
            }

            if(localChangeset.Stats.Damage != 0)
            {
                ChangeDamageStat(localChangeset.Stats.Damage);
            }

            if(localChangeset.Stats.Health != 0)
            {
                ChangeHealthStat(localChangeset.Stats.Health);
            }

            if(localChangeset.Stats.MovementSpeed != 0)
            {
                ChangeMovementSpeedStat(localChangeset.Stats.MovementSpeed);
            }

            if(localChangeset.Skills.Armor != 0)
            {
                ChangeArmorSkill(localChangeset.Skills.Armor);
            }

            if(localChangeset.Skills.Cavalry != 0)
            {
                ChangeCavalrySkill(localChangeset.Skills.Cavalry);
            }

            if(localChangeset.Skills.Melee != 0)
            {
                ChangeMeleeSkill(localChangeset.Skills.Melee);
            }

            if(localChangeset.Skills.Ranged != 0)
            {
                ChangeRangedSkill(localChangeset.Skills.Ranged);
            }

            // BuyPerk and SellPerk skip perks whose Bought state already matches. A purchase of a
            // perk now in CurrentPerks, or a sale of one no longer there, therefore drops out of
            // the changeset.
            localChangeset.BoughtPerks.ForEach(BuyPerk);
            localChangeset.SoldPerks.ForEach(SellPerk);
            // Runs again here so the tier flags reflect the final skills even when no skill delta
            // was replayed.
            UpdatePerkRequirements();
            UpdateValidAndHasChanges();
        }

        #endregion Calculate New stuff

        #region Update indicators

        /// <summary>
        /// A perk meets its requirement when the waiver flag is set or the projected level of its
        /// skill is at least its tier. Because this reads NewSkills, lowering a skill can
        /// invalidate an owned perk.
        /// </summary>
        private void UpdatePerkRequirements()
        {
            foreach(var perk in NewPerks)
            {
                perk.MeetsSkillTierRequirement = perk.NoSkillTierRequirement || (NewSkills[perk.MasterData.Skill] >= perk.MasterData.Tier);
            }
        }

        /// <summary>
        /// Bought covers both owned perks and new purchases, so every held perk is checked against
        /// its tier.
        /// </summary>
        private void UpdateValidAndHasChanges()
        {
            Valid = NewPoints.Currency >= 0
                && NewPoints.Respec >= 0
                && NewPoints.Skill >= 0
                && NewPoints.Stat >= 0
                && !NewPerks.Exists(e => e.Bought && !e.MeetsSkillTierRequirement);

            // Any nonzero delta or any pending perk purchase or sale counts; entries that cancel
            // back to zero do not.
            HasChanges = Changeset.Points.Respec                      != 0
                      || Changeset.Points.StatToSkillConversionBalance != 0
                      || Changeset.Stats.AttackSpeed                  != 0
                      || Changeset.Stats.Damage                       != 0
                      || Changeset.Stats.Health                       != 0
                      || Changeset.Stats.MovementSpeed                != 0
                      || Changeset.Skills.Armor                       != 0
                      || Changeset.Skills.Cavalry                     != 0
                      || Changeset.Skills.Melee                       != 0
                      || Changeset.Skills.Ranged                      != 0
                      || Changeset.BoughtPerks.Count                  > 0
                      || Changeset.SoldPerks.Count                    > 0;
        }

        #endregion Update indicators
    }
}
