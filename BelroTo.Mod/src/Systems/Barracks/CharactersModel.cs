/*
 * Keeps a local copy of one barracks character and drives its master-server actions. Each action
 * posts to CharacterPath plus the action name and General.Id. On a success status the response
 * leads to BarracksSystem.Instance.LoadPartialData, and the fresh BarrackCharacterDto later comes
 * back through Init. Init refills the nested models and clears Updating. On a failure status
 * OnCommunicationFailed clears Updating and raises CommunicationFailed with a readable message.
 * Leveling conversions are passed to a CharacterLevelingModel, and GeneralModel raises
 * per-property change events for the character's identity and XP values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using BelroTo.Common;
using BelroTo.Common.Battlegrounds;
using BelroTo.Common.Battlegrounds.Dto;
using BelroTo.Common.Battlegrounds.Models;
using BelroTo.Common.Common;
using BelroTo.Sdk;
using BelroTo.Mod.Utils;

namespace BelroTo.Mod.Systems.Barracks
{
    /// <summary>
    /// Client-side copy of the player's barracks character (general data, points, stats, skills,
    /// statistics), kept in step with the master server the way ItemsModel keeps the items. Only
    /// one request runs at a time: Updating is set before each request and cleared when its
    /// response is handled; actions return silently while it is set. A successful action reloads
    /// the barracks data (BarracksSystem.LoadPartialData), which comes back through Init.
    /// Stat/skill conversions and respec tokens are first collected in Changeset, with NewPoints
    /// showing the points after it.
    /// </summary>
    class CharactersModel
    {
        /// <summary>
        /// The trailing slash lets each action append its name, "/" and the id; for example,
        /// ApplyFullRespec with General.Id 42 posts to
        /// "api/Battlegrounds/Barracks/Character/ApplyFullRespec/42". Before the first Init,
        /// General.Id is still 0.
        /// </summary>
        private const string CharacterPath = "api/Battlegrounds/Barracks/Character/";

        // Dependencies
        private readonly MasterServer _masterServer;

        // Events
        public event EventHandler<bool> InitializedChanged;

        public event EventHandler<bool> UpdatingChanged;

        /// <summary>
        /// The string argument is the message built by OnCommunicationFailed.
        /// </summary>
        public event EventHandler<string> CommunicationFailed;

        /// <summary>
        /// Raised only after a successful ApplyLevelingChangeset response, once the reload has been
        /// requested but before its data reaches Init.
        /// </summary>
        public event Action LevelingChangesetApplied;

        /// <summary>
        /// In the shown code this is raised only from Init, with the name "General".
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // State
        private bool _initialized;

        private bool _updating;

        /// <summary>
        /// Holds the pending conversions locally until ApplyLevelingChangeset sends them.
        /// </summary>
        private readonly CharacterLevelingModel _leveling;

        // Constructors
        public CharactersModel(MasterServer masterServer, MasterDataModel masterData)
        {
            _masterServer = masterServer;
            MasterData = masterData;

            // Points, Stats and Skills already exist here, because their property initializers run
            // before the constructor body.
            _leveling = new CharacterLevelingModel(masterData.Perks.ToList());
            _leveling.CurrentPoints = Points;
            _leveling.CurrentStats = Stats;
            _leveling.CurrentSkills = Skills;
        }

        // Properties
        public MasterDataModel MasterData { get; }

        public GeneralModel General { get; } = new GeneralModel();

        public PointsModel Points { get; } = new PointsModel();

        public StatsModel Stats { get; } = new StatsModel();

        public SkillsModel Skills { get; } = new SkillsModel();

        public StatisticsModel Statistics { get; } = new StatisticsModel();

        public CharacterPointsModel CurrentPoints => _leveling.CurrentPoints;

        public CharacterPointsModel NewPoints => _leveling.NewPoints;

        public CharacterLevelingChangesetModel Changeset => _leveling.Changeset;

        // Refreshers
        public void Init(BarrackCharacterDto dto)
        {
            General.Init(dto);
            // A dto that leaves Points, Stats or Skills null leaves that model with its previous
            // values, so a partial dto updates only what it carries.
            if (dto.Points != null)
                Points.FromDto(dto.Points);
            if (dto.Stats != null)
                Stats.FromDto(dto.Stats);
            if (dto.Skills != null)
                Skills.FromDto(dto.Skills);
            Statistics.UpdateWithCharacterDto(dto);

            // What the server sent replaces any conversion still pending.
            _leveling.ResetChangeset();

            // Initialized is set before Updating is cleared. InitializedChanged fires with true on
            // the first Init only, and Updating returning to false ends whichever request led to
            // this reload.
            Initialized = true;
            Updating = false;
            OnPropertyChanged(nameof(General));
        }

        public void SetAwardedItems(List<AwardedItemDto> awardedItems)
        {
            General.AwardedItems = awardedItems;
        }

        // Controllers
        public bool Initialized
        {
            // Only Init assigns this, and only to true, so once set it stays set for the life of
            // the object.
            get { return _initialized; }
            // The event fires only on an actual change.
            private set
            {
                if (_initialized == value)
                    return;

                _initialized = value;
                InitializedChanged?.Invoke(this, _initialized);
            }
        }

        public bool Updating
        {
            get { return _updating; }
            private set
            {
                // Clearing a flag that is already clear, as Init does when no request is pending,
                // raises no UpdatingChanged event.
                if (_updating == value)
                    return;

                _updating = value;
                UpdatingChanged?.Invoke(this, _updating);
            }
        }

        // Leveling, changed locally until applied
        public void ConvertStatToSkill(int points) => _leveling.ConvertStatToSkill(points);

        /// <summary>
        /// These conversions change only the local changeset and send nothing; the server sees them
        /// only through ApplyLevelingChangeset.
        /// </summary>
        public void ConvertSkillToStat(int points) => _leveling.ConvertSkillToStat(points);

        public void BuyRespec(int amount) => _leveling.BuyRespec(amount);

        public void SellRespec(int amount) => _leveling.SellRespec(amount);

        // Server actions
        public void ApplyLevelingChangeset(CharacterLevelingChangesetModel changeset)
        {
            // A call made while another request is running is dropped, not queued.
            if (Updating) return;
            Updating = true;
            // The changeset sent is the argument, serialised with ToDto, not necessarily this
            // model's own Changeset.
            _masterServer.SerializeAndPost(CharacterPath + "ApplyLevelingChangeset/" + General.Id, changeset.ToDto(), task =>
            {
                // On failure the method returns before the event is raised; Updating has already
                // been cleared by OnCommunicationFailed.
                if (!HandledAsSuccess(task))
                    return;
                LevelingChangesetApplied?.Invoke();
            });
        }

        /// <summary>
        /// Gives back every spent stat and skill point; free while FullRespec tokens are left,
        /// otherwise the server takes the currency.
        /// </summary>
        public void ApplyFullRespec()
        {
            Post(CharacterPath + "ApplyFullRespec/" + General.Id);
        }

        public void ApplyRespecItem()
        {
            Post(CharacterPath + "ApplyRespecItem/" + General.Id);
        }

        public void SetMorph(byte[] morphData, List<string> visualFeatures)
        {
            if (Updating) return;
            Updating = true;
            // Only the id, the morph and the visual features are filled in. The morph bytes are
            // Base64 encoded, so bytes 1, 2, 3 are sent as "AQID".
            _masterServer.SerializeAndPost(CharacterPath + "SetAppearance/" + General.Id,
                new BarrackCharacterDto
                {
                    Id = General.Id,
                    CharMorphData = Convert.ToBase64String(morphData),
                    VisualFeatures = visualFeatures.Select(feature => new VisualFeatureDto { Feature = feature }).ToList()
                },
                task => HandledAsSuccess(task));
        }

        public void SetTitle(TitleDto title)
        {
            // A null title returns before the Updating check, so nothing is sent and no state
            // changes.
            if (title == null) return;
            Post(CharacterPath + "SetTitle/" + General.Id + "?titleId=" + title.Id);
        }

        public void Retire(RetirementChoice choice)
        {
            if (Updating) return;
            Updating = true;
            _masterServer.SerializeAndPost(CharacterPath + "Retire/" + General.Id,
                new CharacterRetirementDto { RetirementChoice = choice },
                task => HandledAsSuccess(task));
        }

        /// <summary>
        /// The rewards of the opened chest are shown by the loot chest screen.
        /// </summary>
        public void OpenChest(Rarity rarity)
        {
            if (Updating) return;
            Updating = true;
            // The rarity goes into the query as its integer value, so a rarity whose value is 2 is
            // sent as "?rarity=2".
            _masterServer.Post(CharacterPath + "OpenChest/" + General.Id + "?rarity=" + (int) rarity, "", OpenChest_HandleResponse, null, true, false);
        }

        public void OpenAllChests()
        {
            if (Updating) return;
            Updating = true;
            _masterServer.Post(CharacterPath + "OpenAllChests/" + General.Id, "", OpenChest_HandleResponse, null, true, false);
        }

        /// <summary>
        /// Both chest calls use this handler. A body that deserialises to null skips the rewards
        /// screen, but the barracks data is still reloaded.
        /// </summary>
        private void OpenChest_HandleResponse(MasterServer.ResponseToHttpTask task)
        {
            if (!task.Response.IsSuccessStatusCode)
            {
                OnCommunicationFailed(task);
                return;
            }
            // Result blocks until the whole response body has been read.
            var rewards = JsonConvert.DeserializeObject<ChestRewardsDto>(task.Response.Content.ReadAsStringAsync().Result);
            if (rewards != null)
                BarracksSystem.Instance.OnChestOpenned(rewards);
            Reload();
        }

        public void CompleteQuest(QuestDto quest)
        {
            // quest must not be null, because its QuestId is read to build the query.
            Post(CharacterPath + "CompleteQuest/" + General.Id + "?questId=" + quest.QuestId);
        }

        public void SkipTutorialQuests()
        {
            Post(CharacterPath + "SkipTutorialQuests/" + General.Id);
        }

        /// <summary>
        /// Counts one step of an objective done outside a battle (in the menus).
        /// </summary>
        public void IncrementOfflineObjective(QuestObjective objective)
        {
            // Unlike the other actions, this call neither checks nor sets Updating, so it can run
            // alongside another request. A failure status is ignored, with no CommunicationFailed
            // event. The objective goes into the query through its enum ToString.
            _masterServer.Post(CharacterPath + "IncrementOfflineObjective/" + General.Id + "?objective=" + objective, "", task =>
            {
                if (task.Response.IsSuccessStatusCode)
                    BarracksSystem.Instance.LoadPartialData();
            }, null, true, false);
        }

        private void Post(string path)
        {
            if (Updating) return;
            Updating = true;
            // The bool returned by HandledAsSuccess is not used here; the handler only reports or
            // reloads.
            _masterServer.Post(path, "", task => HandledAsSuccess(task), null, true, false);
        }

        /// <summary>
        /// Reports a failed response, or reloads the barracks data after a successful one.
        /// </summary>
        private bool HandledAsSuccess(MasterServer.ResponseToHttpTask task)
        {
            if (!task.Response.IsSuccessStatusCode)
            {
                OnCommunicationFailed(task);
                return false;
            }
            // Updating is left set on success and is cleared later, when Init receives the
            // reloaded data.
            Reload();
            return true;
        }

        /// <summary>
        /// Updating stays set until the reloaded character data arrives in Init.
        /// </summary>
        private void Reload()
        {
            // Every successful response handled in this class reaches the reload through here.
            BarracksSystem.Instance.LoadPartialData();
        }

        /// <summary>
        /// The message is the response body if there is one, otherwise the status code name,
        /// otherwise "Unknown error". Updating is cleared first, so listeners can retry.
        /// </summary>
        private void OnCommunicationFailed(MasterServer.ResponseToHttpTask task)
        {
            // Cleared before the event is raised, so a handler that starts a new action is not
            // blocked by the guard.
            Updating = false;

            string message = "";
            if (task.Response != null && task.Response.Content != null)
                message = task.Response.Content.ReadAsStringAsync().Result;

            // When the body is empty, the status name is used instead; for example, a 404 with no
            // body gives "NotFound".
            if (string.IsNullOrEmpty(message))
                message = task.Response.StatusCode.ToString();

            if (string.IsNullOrEmpty(message))
                message = "Unknown error";

            CommunicationFailed?.Invoke(this, message);
        }

        /// <summary>
        /// Every shown call passes the name explicitly, so CallerMemberName is not what supplies
        /// it.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        // Nested models
        public class PointsModel : CharacterPointsModel
        {
        }

        public class StatsModel : CharacterStatsModel
        {
        }

        public class SkillsModel : CharacterSkillsModel
        {
        }

        /// <summary>
        /// Who the character is and how far it has levelled. XpNextLevel is the XP total of the
        /// next level, XpNextSuccession the XP beyond the maximum level needed for the next
        /// succession, and LevelUpProgress how far (0 to 1) the character is towards either.
        /// </summary>
        public class GeneralModel : INotifyPropertyChanged
        {
            private long _id;
            private string _name;
            private long _xp;
            private int _level;
            private int _generation;
            /// <summary>
            /// The list fields start as empty lists, so these getters return a list before Init
            /// runs. Init then replaces them with whatever the dto holds.
            /// </summary>
            private List<CharacterPerk> _perks = new List<CharacterPerk>();
            private List<TitleDto> _titles = new List<TitleDto>();
            private TitleDto _selectedTitle;
            private string _morph;
            private List<string> _visualFeatures = new List<string>();
            private string _clanEmblem;
            private Color _clanEmblemColour;
            private List<AwardedItemDto> _awardedItems = new List<AwardedItemDto>();

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// The setters are private, so only Init changes these values, and Set raises
            /// PropertyChanged only when a value actually differs.
            /// </summary>
            public long Id { get => _id; private set => Set(ref _id, value); }
            public string Name { get => _name; private set => Set(ref _name, value); }
            public long Xp { get => _xp; private set => Set(ref _xp, value); }
            public int Level { get => _level; private set => Set(ref _level, value); }
            public int Generation { get => _generation; private set => Set(ref _generation, value); }
            public List<CharacterPerk> Perks { get => _perks; private set => Set(ref _perks, value); }
            public List<TitleDto> Titles { get => _titles; private set => Set(ref _titles, value); }
            public TitleDto SelectedTitle { get => _selectedTitle; private set => Set(ref _selectedTitle, value); }
            public string Morph { get => _morph; private set => Set(ref _morph, value); }
            public List<string> VisualFeatures { get => _visualFeatures; private set => Set(ref _visualFeatures, value); }
            public string ClanEmblem { get => _clanEmblem; private set => Set(ref _clanEmblem, value); }
            public Color ClanEmblemColour { get => _clanEmblemColour; private set => Set(ref _clanEmblemColour, value); }
            /// <summary>
            /// Init never touches AwardedItems, so the value survives reloads until SetAwardedItems
            /// replaces it.
            /// </summary>
            public List<AwardedItemDto> AwardedItems { get => _awardedItems; internal set => Set(ref _awardedItems, value); }

            /// <summary>
            /// The index is capped at the last entry. With a 5-entry table, Level 2 reads index 3,
            /// while Level 4 or higher reads index 4.
            /// </summary>
            public int XpNextLevel => BattlegroundsConstants.Xp.LevelXp[Math.Min(Level + 1, BattlegroundsConstants.Xp.LevelXp.Length - 1)];

            /// <summary>
            /// Generation 1 reads SuccessionXp[0]. Generation 0, a negative value, or a value above
            /// the list count gives 0.
            /// </summary>
            public int XpNextSuccession => Generation >= 1 && Generation <= BattlegroundsConstants.Xp.SuccessionXp.Count
                ? BattlegroundsConstants.Xp.SuccessionXp[Generation - 1]
                : 0;

            public float LevelUpProgress
            {
                get
                {
                    var levels = BattlegroundsConstants.Xp.LevelXp;
                    float progress;
                    // From the last table level on, progress is the XP beyond MaxXp over
                    // XpNextSuccession; for example, 500 over MaxXp with 2000 needed gives 0.25.
                    // When there is no succession target, the bar shows as full.
                    if (Level >= levels.Length - 1)
                    {
                        progress = XpNextSuccession > 0 ? (float) (Xp - BattlegroundsConstants.Xp.MaxXp) / XpNextSuccession : 1f;
                    }
                    else
                    {
                        // Inside the table, progress runs between the current and next level
                        // totals; for example, totals 1000 and 1500 with Xp 1200 give 200 / 500 =
                        // 0.4. Equal or falling totals count as full.
                        int from = levels[Math.Max(Level, 0)];
                        int to = levels[Level + 1];
                        progress = to > from ? (float) (Xp - from) / (to - from) : 1f;
                    }
                    // The result is clamped to 0..1, so XP below the current level's total shows 0
                    // rather than a negative value.
                    return Math.Max(0f, Math.Min(1f, progress));
                }
            }

            internal void Init(BarrackCharacterDto dto)
            {
                Id = dto.Id;
                Name = dto.Name;
                Generation = dto.Generation;
                Level = dto.Level;
                Xp = dto.Xp;
                Perks = dto.Perks;
                Titles = dto.Titles;
                SelectedTitle = dto.SelectedTitle;
                Morph = dto.CharMorphData;
                // Only the feature strings are kept; the dto wrappers are dropped.
                VisualFeatures = dto.VisualFeatures.Select(feature => feature.Feature).ToList();
                ClanEmblem = dto.ClanEmblem;
                ClanEmblemColour = new Color(dto.ClanEmblemColour);

                // The derived values follow Level, Xp and Generation.
                OnPropertyChanged(nameof(XpNextLevel));
                OnPropertyChanged(nameof(XpNextSuccession));
                OnPropertyChanged(nameof(LevelUpProgress));
            }

            private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
            {
                // Lists and other reference types that do not override Equals compare by
                // reference, so a new list with the same contents still raises the event.
                if (EqualityComparer<T>.Default.Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(name);
            }

            private void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
