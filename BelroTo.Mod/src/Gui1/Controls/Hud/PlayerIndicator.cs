/*
 * Draws a HUD marker for a player in one of three roles: the local player, a squad leader or a
 * squad mate. Setting Role, Name or Distance only invalidates the control. The drawing happens in
 * Refresh, which runs on create and on every update and dispatches on Role. Each role branch sets
 * the control size, adds a material part to ControlContainer and shows or hides the two child
 * labels. Squad markers switch between a distance label and a name label at SHOW_DISTANCE_RADIUS.
 */
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;

// ReSharper disable CompareOfFloatsByEqualityOperator
namespace BelroTo.Mod.Gui1.Controls.Hud
{
    internal class PlayerIndicator : Control
    {
        public enum IndicatorRole { YourPlayer, SquadLeader, SquadMate }
        
        private const float SQUADLEADER_WIDTH = 52f;
        private const float SQUADLEADER_HEIGHT = 69f;
        private const float SQUADMATE_WIDTH = 19f;
        private const float SQUADMATE_HEIGHT = 19f;
        /// <summary>
        /// At or beyond this distance, squad markers show the distance label. Below it, they show
        /// the name label.
        /// </summary>
        private const float SHOW_DISTANCE_RADIUS = 50f;
        private const float YOURPLAYER_WIDTH = 36f;
        private const float YOURPLAYER_HEIGHT = 60f;

        /// <summary>
        /// Loaded once and shared by every indicator instance.
        /// </summary>
        private static Material _materialSquadLeader = Assets.Get<Material>("/mod/ui/hud/indicators/players/squad_leader");
        private static Material _materialSquadMate = Assets.Get<Material>("/mod/ui/hud/indicators/players/squad_mate");
        private static Material _materialYourPlayer = Assets.Get<Material>("/mod/ui/hud/indicators/players/player_indicator");
        

        private Label _labelName;
        private Label _labelDistance;
        
        /// <summary>
        /// Both labels get fixed sizes here. Their text, colour, position and visibility are set on
        /// each refresh according to the role.
        /// </summary>
        public PlayerIndicator()
        {
            _labelName = new Label
            {
                Size = new Size(30, 16),
                Anchor = AnchorStyle.None,
                Font = DefaultAppearances.FontType.Regular(16f),
                TextAlign = Alignment.MiddleRight
            };
            _labelDistance = new Label
            {
                Size = new Size(30, 10),
                Anchor = AnchorStyle.None,
                Font = DefaultAppearances.FontType.Regular(13f),
                ForeColor = Color.White,
                TextAlign = Alignment.Center
            };

            Children.Add(_labelName, _labelDistance);
        }

        /// <summary>
        /// Degrees added to the look angle, converted to radians in Refresh_YourPlayer.
        /// </summary>
        private static float _playerIndicatorAdditionalRotation = -90.0f;
        
        #region Fields

        private IndicatorRole _role;
        private string _name;
        private float _distance;

        #endregion

        #region Properties

        public IndicatorRole Role
        {
            get { return _role; }
            set
            {
                // Skipping unchanged values avoids invalidating the control for no reason.
                if (_role == value) return;
                _role = value;
                OnRoleChanged();
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                OnNameChanged();
            }
        }

        public float Distance
        {
            get { return _distance; }
            set
            {
                // Exact float comparison, so any change at all, however small, invalidates.
                if (_distance == value) return;
                _distance = value;
                OnDistanceChanged();
            }
        }

        #endregion
        #region Virtual methods

        protected virtual void OnRoleChanged()
        {
            Invalidate();
        }

        protected virtual void OnNameChanged()
        {
            Invalidate();
        }

        protected virtual void OnDistanceChanged()
        {
            Invalidate();
        }

        #endregion

        #region Overrides

        protected override void OnCreate()
        {
            base.OnCreate();
            Refresh();
        }

        protected override void OnUpdate()
        {
            base.OnUpdate();
            Refresh();
        }

        #endregion

        #region Internals

        private void Refresh()
        {
            switch (Role)
            {
                case IndicatorRole.SquadLeader:
                    {
                        Refresh_SquadLeader();
                        break;
                    }
                case IndicatorRole.SquadMate:
                    {
                        Refresh_SquadMate();
                        break;
                    }
                case IndicatorRole.YourPlayer:
                    {
                        Refresh_YourPlayer();
                        break;
                    }
                // Reached only for values outside the three defined roles, and then nothing is
                // drawn.
                default: return;
            }
        }

        private void Refresh_YourPlayer()
        {
            Size = new Size(18f, 30f);

			// With no agent, nothing is drawn and the labels keep whatever visibility they had
			// before.
			var player = global::BelroTo.Sdk.Internals.Network.Network.MyPlayer.Agent;
			if (player == null)
				return;

			var lookdir = player.LookDir;
			
			// Atan2 gives the look heading in radians, shifted by -90 degrees. For example, a look
			// direction of (0, 1) gives π/2 − π/2 = 0, so the arrow is drawn unrotated.
			float rotation = Mathf.Atan2(lookdir.Y, lookdir.X) + Mathf.Radians(_playerIndicatorAdditionalRotation); 

			ControlContainer.AddPart(_materialYourPlayer, Color.White, 0, 0, 18f, 30f, rotation);

            _labelName.Visible = false;
            _labelDistance.Visible = false;
        }
        private void Refresh_SquadLeader()
        {
            // A distant leader gets the full-size icon with the distance beneath it. A near one
            // gets a half-size icon with the name beside it.
            if (Distance >= SHOW_DISTANCE_RADIUS)
            {
                Size = new Size (SQUADLEADER_WIDTH, SQUADLEADER_HEIGHT);
				ControlContainer.AddPart (_materialSquadLeader, Color.White, 0, 0, 
                                          SQUADLEADER_WIDTH, SQUADLEADER_HEIGHT);

                // "{0:0}" rounds to whole metres, so 123.6 shows as "124m".
                _labelDistance.Text = string.Format ("{0:0}m", Distance);
                _labelDistance.ForeColor = Colors.SquadLeader;
                // Centres the 30-wide label under the 52-wide icon: x = (52 − 30) / 2 = 11. A y of
                // 74 puts it just below the 69-high icon.
                _labelDistance.Position = new Point ((SQUADLEADER_WIDTH - _labelDistance.Size.Width) / 2f, 74f);
                _labelDistance.Visible = true;

                _labelName.Visible = false;
            } 
            else
            {
				// Half size is 26 by 34.5.
				Size = new Size (SQUADLEADER_WIDTH/2, SQUADLEADER_HEIGHT/2);
                ControlContainer.AddPart(_materialSquadLeader, Color.White, 0, 0, SQUADLEADER_WIDTH/2, SQUADLEADER_HEIGHT/2);

                _labelName.Text = Name;
                _labelName.ForeColor = Colors.SquadLeader;
                // The label's right edge ends 5 units left of the icon, and its bottom lines up
                // with the icon's bottom: x = −5 − 30 = −35, y = 34.5 − 16 = 18.5.
                _labelName.Position = new Point(-5f - _labelName.Size.Width, SQUADLEADER_HEIGHT/2 - _labelName.Size.Height);
                _labelName.Visible = true;

                _labelDistance.Visible = false;
            }
        }
        private void Refresh_SquadMate()
        {
            // Squad mates always get the full-size icon. Only the label changes with distance.
            Size = new Size (SQUADMATE_WIDTH, SQUADMATE_HEIGHT);
            ControlContainer.AddPart(_materialSquadMate, Color.White, 0, 0, SQUADMATE_WIDTH, SQUADMATE_HEIGHT);

            if (Distance >= SHOW_DISTANCE_RADIUS)
            {
                _labelDistance.Text = string.Format("{0:0}m", Distance);
                _labelDistance.ForeColor = Colors.SquadMate;
                // The 30-wide label is wider than the 19-wide icon, so x = (19 − 30) / 2 = −5.5
                // lets it overhang both sides equally. A y of 24 puts it below the icon.
                _labelDistance.Position = new Point((SQUADMATE_WIDTH - _labelDistance.Size.Width) / 2f, 24f);
                _labelDistance.Visible = true;

                _labelName.Visible = false;
            }
            else
            {
                _labelName.Text = Name;
                _labelName.ForeColor = Colors.SquadMate;
                // x = −35 puts the name left of the icon, and y = 19 − 16 = 3 aligns its bottom
                // with the icon's bottom.
                _labelName.Position = new Point(-5f - _labelName.Size.Width, SQUADMATE_HEIGHT - _labelName.Size.Height);
                _labelName.Visible = true;

                _labelDistance.Visible = false;
            }
        }

        #endregion
    }
}
