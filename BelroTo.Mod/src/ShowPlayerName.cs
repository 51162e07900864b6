/*
 * Draws an indicator icon over each qualifying nearby agent and a name tag under the one nearest
 * the centre of view. A per-frame handler, registered by the constructor and Enable and removed by
 * Disable, filters agents around the camera. It creates or updates one icon per agent id, removes
 * icons for agents that no longer qualify, then shows, moves or removes the single name tag.
 * Caller-supplied delegates decide who is shown and which colours are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelroTo.Sdk;
using BelroTo.Sdk.Gui;
using BelroTo.Sdk.Internals;
using BelroTo.Sdk.Internals.Network;
using Font = BelroTo.Sdk.Internals.Font;


namespace BelroTo.Mod
{

class ShowPlayerName
{
	private GuiObject _playerNameDisplay;
	/// <summary>
	/// Icons keyed by agent id, so each agent keeps its GUI object across frames.
	/// </summary>
	private Dictionary<int, GuiObject> _playerHudIcon;
	private Vector2 _iconOffset2d = new Vector2(-0.01f, 0.01f);

	private Label _label;
	private Func<Agent, bool> _showPredicate;
	private Func<Agent, uint> _colorFunc;
	private Func<Agent, uint> _highlightedColorFunc;
	private Func<Agent, uint> _nameColorFunc;

	private List<float> _average = new List<float>();

	private readonly Material _hudMaterial = AssetsHelper.Material("/mod/ui/hud/indicators/players/team_mate");
	
	public ShowPlayerName(Func<Agent, bool> showPredicate, Func<Agent, uint> highlightedColorFunc, Func<Agent, uint> colorFunc = null, Func<Agent, uint> nameColorFunc = null)
	{
		_label = new Label();
		_label.Font = DefaultAppearances.FontType.Regular(13f);

		_playerHudIcon = new Dictionary<int, GuiObject>();

		_showPredicate = showPredicate;
		_highlightedColorFunc = highlightedColorFunc;
		_colorFunc = colorFunc;
		_nameColorFunc = nameColorFunc;
			
		BattleEvent.BattleFrameStarted(CheckAgentLineOfSight);
		
	}

	public void Enable()
	{
		BattleEvent.BattleFrameStarted(CheckAgentLineOfSight);
	}

	public void Disable()
	{
		BattleEvent.BattleFrameStarted(CheckAgentLineOfSight, false);
		RemoveLeftoverLabel();
	}

	private void CheckAgentLineOfSight(float time)
	{
		PlayerData myPlayerData = Network.MyPlayer.Get<PlayerData>();
		if (myPlayerData == null)
		{
			return;
		}

		Vector3 startPos = Camera.ViewerPosition.Translation;
		Vector3 dir = Camera.ViewerPosition.Forward;
		
		Agent myAgent = Network.MyPlayer.Agent;
		double closestAngle = Math.PI;
		Agent closestAgent = null;
		float closestDistance = 0f;

		// Starts with every existing icon id. Ids of agents seen this frame are removed, so
		// whatever is left over gets deleted after the loop.
		HashSet<int> unusedLabels = new HashSet<int>(_playerHudIcon.Keys);
		foreach (Agent agent in TransformHelper.GetAgentInRange(startPos, 350).Where(
			(agent) => agent.UserData is HumanAgentData && agent.GetPlayerData<PlayerData>() != null && 
					   _showPredicate(agent)
			))
		{
			if (agent == myAgent || !agent.IsAlive) continue;

            // Angle between the camera forward and the direction to the agent. An agent straight
            // ahead gives a dot product of -1, so acos is PI and the result is 0.
            double angle = Math.Abs(MathHelper.SafeAcos(dir.Dot((startPos- (agent.Position.Translation)).Normalize())) - Math.PI);
            // Agents at 90 degrees or more from forward, that is beside or behind the camera, get
            // no icon.
            if (angle >= MathHelper.Rad90Degrees) continue;
            float distance = (agent.Position.Translation - startPos).Length();
						
			// The name-tag candidate is the agent with the smallest angle within 50 units.
			if (angle < closestAngle && distance <= 50)
			{
				closestAngle = angle;
				closestAgent = agent;
				closestDistance = distance;
			}

			unusedLabels.Remove(agent.Id);
			GuiObject label;
			if (!_playerHudIcon.TryGetValue(agent.Id, out label))
			{
				label = BelroTo.Game.ClientEntity.Gui.Add("");
				label.Display();
				label.widget.SetBackgroundMaterial(_hudMaterial);
				// Sizes are given in pixels and divided by one percent of the screen, which turns
				// them into percentages of the screen.
				label.WidgetSize = new Vector2(33/(UI.Size.X / 100), 33/ (UI.Size.Y / 100));
				_playerHudIcon[agent.Id] = label;
				label.UpdateWidget();
			}

			float scale = BelroTo.Game.NewGui.ScaleFactor;
			float distanceScale = 1f;
			if (distance <= 50)
			{
				// Scale falls linearly from 1 at distance 0 to 0.3 at 50. At distance 25 it is 0.3
				// + 25 × 0.014 = 0.65.
				distanceScale = 0.3f + (50 - distance) * ((1f - 0.3f) / 50f);
			}
			else
			{
				distanceScale = 0.3f;
			}

			label.WidgetSize = new Vector2(33 * scale * distanceScale / (UI.Size.X / 100), 33 * scale * distanceScale / (UI.Size.Y / 100));
			// Without a colour delegate the icon is white with alpha 0xCC scaled by distance. At
			// scale 0.65 that gives alpha 132.
			label.UpdateBackgroundColor(_colorFunc?.Invoke(agent) ?? Color.White.Alpha((byte)(0xCC * distanceScale)).Value);

			var bonePos = agent.GetBonePosition((int)Common.Common.Bones.Neck);
			// Projects a point 0.2 units in front of the neck bone. Multiplying by 100 then puts
			// it in the same percentage units as the sizes.
			var projected = World.View.Project(bonePos.Translation + (bonePos.Forward * 0.2f)).XY + _iconOffset2d * distanceScale;
			Vector2 pos = projected * 100;
			label.WidgetPosition = pos;
			label.UpdatePosition();
			label.UpdateSize();
		}

		foreach (int id in unusedLabels)
		{
			BelroTo.Game.ClientEntity.Gui.Remove(_playerHudIcon[id]);
			_playerHudIcon.Remove(id);
		}

		// A tag is shown only if the closest agent lies within PI/6, that is 30 degrees, of the
		// view direction.
		if (closestAgent != null && closestAgent.Valid && closestAngle < Math.PI / 6)
		{
			PlayerData playerData = closestAgent.GetPlayerData<PlayerData>();
			
			var name = playerData.GetName(_nameColorFunc != null ? new Color(_nameColorFunc(closestAgent)) : Color.White, false);
			
			float scale = BelroTo.Game.NewGui.ScaleFactor;
			float distanceScale = 1f;
			if (closestDistance <= 50)
			{
				distanceScale = 0.3f + (50 - closestDistance) * ((1f - 0.3f) / 50f);
			}
			else
			{
				distanceScale = 0.3f;
			}

			if (_playerNameDisplay == null)
			{
				_playerNameDisplay = BelroTo.Game.ClientEntity.Gui.Add(name);
				_playerNameDisplay.Display();
				_playerNameDisplay.widget.TextFont = Assets.Get<Font>("/core/fonts/Consolas");
				_playerNameDisplay.widget.BackgroundTint = Color.Black.Alpha(75).Value;
				_playerNameDisplay.TextSize = new Vector2(10 * scale / (UI.Size.Y / 100));
				_playerNameDisplay.WidgetSize =
					new Vector2(200 * scale / (UI.Size.X / 100), 14*scale / (UI.Size.Y / 100));
				_playerNameDisplay.WidgetTextHorizontal = Sdk.Internals.TextHorizontalAlignment.Center;
			}
			// The entry must exist, because the closest agent went through the loop, which adds
			// its icon.
			var labelRef = _playerHudIcon[closestAgent.Id];
			// Centres the tag horizontally under the icon and moves it down by a gap that shrinks
			// with distance.
			_playerNameDisplay.WidgetPosition = labelRef.WidgetPosition + new Vector2(labelRef.WidgetSize.X / 2, labelRef.WidgetSize.Y) +
				new Vector2(_playerNameDisplay.WidgetSize.X / - 2, 20*distanceScale / (UI.Size.Y / 100));
			_playerNameDisplay.Content = name;
			_playerNameDisplay.TextColor = _nameColorFunc?.Invoke(closestAgent) ?? Color.White.Value;
			// The highlighted colour replaces the icon's normal colour. This delegate is required,
			// unlike the optional colour delegates.
			_playerHudIcon[closestAgent.Id].UpdateBackgroundColor(_highlightedColorFunc(closestAgent));
			_playerNameDisplay.UpdateWidget();
		}
		else
		{
			if (_playerNameDisplay != null)
			{
				BelroTo.Game.ClientEntity.Gui.Remove(_playerNameDisplay);
				_playerNameDisplay = null;
			}
		}
	}

	/// <summary>
	/// Removes the name tag and every icon from the GUI and clears the map, so the next frame
	/// rebuilds the icons from scratch.
	/// </summary>
	public void RemoveLeftoverLabel()
	{
		if (_playerNameDisplay != null)
		{
			BelroTo.Game.ClientEntity.Gui.Remove(_playerNameDisplay);
			_playerNameDisplay = null;
		}

		foreach (KeyValuePair<int, GuiObject> keyValuePair in _playerHudIcon)
		{
			BelroTo.Game.ClientEntity.Gui.Remove(keyValuePair.Value);
		}
		_playerHudIcon.Clear();
	}
}
}
