/*
 * Drives the bottom-left player status widget for the local player, showing health, shield, level
 * progress and currency. On any non-dedicated server the constructor builds the widget, runs
 * UpdateHealthBar each battle frame and detaches barracks listeners when the battle ends. The XP
 * and currency totals are seeded either from the barracks data or from a master server reply.
 * After that, reward network events add to them, and barracks property changes overwrite them.
 */
using System;
using System.ComponentModel;
using BelroTo.Common;
using BelroTo.Mod.Battlegrounds.Logic.Battlegrounds;
using BelroTo.Mod.Gui1.Controls.Hud;
using BelroTo.Mod.Systems.Barracks;
using static BelroTo.Mod.Utils.MasterServer;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Gui;


// ReSharper disable All

namespace BelroTo.Mod{
	class Healthbar{
		private PlayerStatus _playerStatus = null;
		public bool Disabled = false;
		/// <summary>
		/// -1 means the XP total is unknown, and UpdateHealthBar then shows level -1 with zero
		/// progress; _cp uses the same starting value.
		/// </summary>
		private int _xp = -1;

		private int _cp = -1;
		private int _previousLevel = -1;

		/// <summary>
		/// _previousLevel starts at -1, so any level would look like a level-up on the first frame;
		/// this flag suppresses that notification.
		/// </summary>
		private bool _firstUpdate = true;

		public Healthbar(){
			if(!Game.IsDedicatedServer){
				CreateWidget();

				BattleEvent.BattleFrameStarted( UpdateHealthBar );
				BattleEvent.BattleEnded( DetachBarracksDataSource );

				if(BarracksSystem.HasInstance){
					_xp = (int) My.Barracks.Characters.General.Xp;
					_cp = My.Barracks.Characters.Points.Currency;
					BattlegroundsNetworkMessages.OnXpReceived += OnXpReceived;
					BattlegroundsNetworkMessages.OnCpReceived += OnCpReceived;
					AttachBarracksDataSource();
				} else {
					// The reply is expected as "xp|cp", two integers split on '|'. Reward handlers
					// are subscribed only after a successful, non-empty reply, so until then _xp
					// stays -1 and rewards are not counted.
					My.MasterServer.Get( "api/Players/Xp", typeof ( string ), task => {
						if (task.Response.IsSuccessStatusCode) {
							string data = task.Data as string;

							if (!String.IsNullOrEmpty(data)) {
								string[] split = data.Split('|');
								_xp = Int32.Parse(split[0]);
								_cp = Int32.Parse(split[1]);
						
								BattlegroundsNetworkMessages.OnXpReceived += OnXpReceived;
								BattlegroundsNetworkMessages.OnCpReceived += OnCpReceived;
								AttachBarracksDataSource();
							}
						}
					} );
				}
			}
		}

		public void Disable(){
			Disabled = true;
		}

		void OnXpReceived(object sender, Tuple<int, Battlegrounds.Logic.Battlegrounds.XpRewards> tuple){
			// Rewards arrive as deltas and are added to the running total, unlike the barracks
			// handlers, which replace it.
			_xp += tuple.Item1;
		}

		void OnCpReceived(object sender, Tuple<int, CpRewards> e){
			_cp += e.Item1;
		}

		void CreateWidget(){
			_playerStatus = new PlayerStatus();
			_playerStatus.Anchor = AnchorStyle.Bottom | AnchorStyle.Left;
			_playerStatus.Position = new Point(20f,20f);
			_playerStatus.Visible = false;
			My.Gamemode.NewGui.Add( _playerStatus );
		}

		void UpdateHealthBar( float time ){
			Agent player = PlayerControl.MyAgent;

			// Checked every frame, so the widget hides at once when the agent dies or becomes
			// invalid and reappears when a live agent returns.
			if(player == null || !player.Valid || player.IsDead || Disabled){
				_playerStatus.Visible = false;
				
				return;
			}

			_playerStatus.Visible = true;

			// Clamped to the range 0 to 1 so overheal or negative health cannot overflow the bar.
			_playerStatus.Health = Mathf.Clamp( player.Get<HumanAgentData>().Health / (float) player.Get<HumanAgentData>().MaxHealth, 0, 1 );
			if(player.Get<HumanAgentData>().Inventory.ShieldEquipped != null){
				_playerStatus.Shield = player.Get<HumanAgentData>().Inventory.ShieldEquipped.Hp / (float) player.Get<HumanAgentData>().Inventory.ShieldEquipped.MaxHp;
			} else {
				_playerStatus.Shield = 0;
			}

			//set xp
			if ( _xp > -1 ) {
				int level = BattlegroundsConstants.Xp.GetLevelForXp( _xp );

				_playerStatus.Level = level;
				// Level 50 is treated as the top, so LevelXp[level + 1] is never read there.
				// Otherwise the progress is a fraction within the level: with curr 1000, next 1500
				// and _xp 1250, the progress is 250 / 500 = 0.5.
				if ( level == 50 ) {
					_playerStatus.LevelProgress = 1f;
				} else {
					int curr = BattlegroundsConstants.Xp.LevelXp[level];
					int next = BattlegroundsConstants.Xp.LevelXp[level + 1];

					_playerStatus.LevelProgress = (_xp - curr) / (float) (next - curr);
				}

				if ( !_firstUpdate && level > _previousLevel ) {
					_playerStatus.NotifyLevelUp();
				}

				_previousLevel = level;
			} else {
				_playerStatus.Level = -1;
				_playerStatus.LevelProgress = 0f;
			}

			//set cp
			_playerStatus.Currency = _cp;

			_firstUpdate = false;
		}

        #region Data Source Event Handling
        /// <summary>
        /// Without a barracks instance there is nothing to listen to, and the totals change only
        /// through reward events.
        /// </summary>
        void AttachBarracksDataSource() {
            if (!BarracksSystem.HasInstance) {
                return;
            }

            My.Barracks.Characters.General.PropertyChanged += BarracksCharacterGeneralPropertyChanged;
            My.Barracks.Characters.Points.PropertyChanged += BarracksCharacterPointsPropertyChanged;
        }

        void DetachBarracksDataSource() {
            if (!BarracksSystem.HasInstance) {
                return;
            }

            My.Barracks.Characters.General.PropertyChanged -= BarracksCharacterGeneralPropertyChanged;
            My.Barracks.Characters.Points.PropertyChanged -= BarracksCharacterPointsPropertyChanged;
        }

        void BarracksCharacterGeneralPropertyChanged( object sender, PropertyChangedEventArgs e ) {
            if ( e.PropertyName == "Xp" ) {
                _xp = (int) My.Barracks.Characters.General.Xp;
            }
        }

        void BarracksCharacterPointsPropertyChanged( object sender, PropertyChangedEventArgs e ) {
            if ( e.PropertyName == "Currency" ) {
                _cp = My.Barracks.Characters.Points.Currency;
            }
        }
        #endregion
    }
}
